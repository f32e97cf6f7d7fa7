/*
 * Finds and removes unreachable statements in the XML statement tree before it is written as C#,
 * and holds helpers that tally translation problems, resolve imports and namespaces, and set up
 * output. ProcessUnreachableCode starts the analysis on a declaration. CommentUnreachableCode
 * walks a StatementCollection and asks CommentUnreachableStatement, which hands off to the If, Try
 * and Select handlers, whether each statement can fall through. That answer flows back up as
 * hasAnyPathNotReturns. Once a statement cannot fall through, the lines after it are removed and a
 * single warning line is left in their place. The tree is edited in place, so any later visit of
 * these nodes sees the shortened version.
 */
namespace VBTranslator
{
	using System;

	/// <summary>
	/// XMLToCS converts the .NET XML source code tree to C# source code files.
	/// Methods and properties use Pascal casing.
	/// Parameters and and statement blocks use Camel casing.
	/// </summary>
		public partial class XMLToCS : XMLVisitor
	{
		private void UpdateProblems(string textString,string strToFound)
		{
			// Nothing is scanned unless IsProfessional is set and tmpString holds at least two
			// characters.
			if (IsProfessional && tmpString != null && tmpString.Length > 1)
			{
				int beginPoint = 0;
				int endPoint = 0;
				int searchStarPt = 0;

				do
				{
					beginPoint=searchStarPt;
					// Each pass resumes just past the previous label, so every occurrence is
					// reported once. The loop ends when IndexOf returns -1 or the position reaches
					// the end of tmpString.
					endPoint=tmpString.IndexOf(strToFound,endPoint);
					if (endPoint > -1)
					{
						endPoint=endPoint+strToFound.Length;					
						beginPoint=endPoint;
						textString = tmpString.Substring(beginPoint,tmpString.Length-beginPoint);

						searchStarPt = tmpString.IndexOf("*/",endPoint);
						if (searchStarPt > -1)
						{
							if (strToFound=="TRANSERROR:")
							{
								AddErrors(tmpString.Substring(beginPoint,searchStarPt-beginPoint));
							}
							else 
							{
								AddWarning(tmpString.Substring(beginPoint,searchStarPt-beginPoint));
							}
							if (tmpString.IndexOf(strToFound,searchStarPt) <= searchStarPt)
							{
								tmpString = "";
							}
						}
						else
						{
							if (strToFound=="TRANSERROR:")
							{
								AddErrors(textString);
							}
							else 
							{
								AddWarning(textString);
							}

						}

					}
				}while(endPoint > -1 && endPoint < tmpString.Length);

				// After a warning scan tmpString is always emptied, so a later call finds nothing
				// to scan. An error scan keeps the text unless the loop already cleared it.
				if (strToFound=="TRANSWARNING:")
				{
					tmpString = "";
				}
			}
		}

		/// <summary>
		/// Adds this text's label counts to the running totals in result and copies those totals
		/// into totalTransErrors and totalTransWarnings, so repeated calls accumulate.
		/// </summary>
		private void UpdateTransProblemCounts(string text)
		{
			result.TransWarningCount += CountStrings(text, WarningLabel);
			result.TransErrorCount += CountStrings(text, ErrorLabel);
			totalTransErrors = result.TransErrorCount;
			totalTransWarnings = result.TransWarningCount;
		}

		/// <summary>
		/// Counts non-overlapping occurrences by stepping past each match by the label's length:
		/// "aaaa" holds "aa" twice, not three times. Null or empty text or label gives 0.
		/// </summary>
		private int CountStrings(string text, string strToFind)
		{
			int count = 0;
			if (text != null && text.Length > 0 && strToFind!=null && strToFind.Length > 0)
			{
				int endPoint = 0;
				do
				{
					endPoint=text.IndexOf(strToFind,endPoint);
					if (endPoint > -1)
					{
						count++;
						endPoint=endPoint+strToFind.Length;
					}

				}while(endPoint > -1  && endPoint < text.Length);
			}

			return count;
		}

		private void CommentNotUsedBody()
		{
			// && binds tighter than ||, so isNotSupported alone is enough, while isDead also needs
			// IsProfessional.
			if (isDead && IsProfessional || isNotSupported)
			{
				// Indentation is set to zero while the "//" is written so the marker starts at
				// column 0, then restored so later lines keep the current indent.
				int indent = itw.Indent;
				itw.Indent = 0;
				indentFlag = true;
				this.Write("//");
				itw.Indent = indent;
			}
		}

		/// <summary>
		/// True only when the type inherits from System.Windows.Forms.Form as resolved in the
		/// type's own symbol tree; a null type, or a Form name that cannot be resolved, gives
		/// false.
		/// </summary>
		private bool IsWindowsApplication(TypeSymbol typeSymbol)
		{
			bool isWindowsApplication = false;

			if (typeSymbol != null)
			{
				SymbolTree symbolTree = typeSymbol.GetRoot();
				TypeSymbol typeFormSymbol = symbolTree.ResolveFullyQualifiedName("System.Windows.Forms.Form") as TypeSymbol;
				if (typeFormSymbol != null)
				{
					isWindowsApplication = typeSymbol.InheritsFrom(typeFormSymbol);
				}
			}

			return isWindowsApplication;
		}

		/// <summary>
		/// Builds the list once and caches it in imports, so Import nodes added to doc after the
		/// first call are never seen. Import nodes whose symbol cannot be resolved are left out.
		/// </summary>
		private System.Collections.ArrayList GetImports()
		{
			if (imports == null)
			{
				imports = new System.Collections.ArrayList();

				//They'll generally be at global scope.
				System.Xml.XmlNodeList nodes = doc.SelectNodes("SourceFile/descendant::Import");
				for (int i = 0; i < nodes.Count; i++)
				{
					Symbol symbol = GetSymbolForNode(nodes[i]);
					if (symbol != null)
					{
						imports.Add(symbol);
					}
				}
			}
					
			return imports;
		}

		private bool IsTypeSymbolInImportList(Symbol symbol)
		{
			if (symbol != null)
			{
				System.Collections.ArrayList importItems = GetImports();

				for (int i = 0; i < importItems.Count; i++)
				{
					// Only TypeSymbol entries count, compared by FullName, so an import of a
					// namespace with the same name does not match.
					if (importItems[i] is TypeSymbol && ((Symbol) importItems[i]).FullName == symbol.FullName)
					{
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Any import symbol can match by FullName; failing that, the name is looked up in
		/// globalImports. A null name is never found.
		/// </summary>
		private bool IsInImportList(string name)
		{
			if (name != null)
			{
				System.Collections.ArrayList importItems = GetImports();

				for (int i = 0; i < importItems.Count; i++)
				{
					if (((Symbol) importItems[i]).FullName == name)
					{
						return true;
					}
				}
				return globalImports.Contains(name);
			}

			return false;
		}

		/// <summary>
		/// Walks the Parent chain starting at the type itself and returns the first
		/// NamespaceSymbol, which is the nearest enclosing namespace; returns null when the chain
		/// has none.
		/// </summary>
		private NamespaceSymbol GetNamespace(TypeSymbol symbol)
		{
			if (symbol != null)
			{
				Symbol namespaceSymbol = symbol;

				while (namespaceSymbol != null)
				{
					if (namespaceSymbol is NamespaceSymbol)
					{
						return (NamespaceSymbol) namespaceSymbol;
					}
					namespaceSymbol = namespaceSymbol.Parent;
				}
			}

			return null;
		}

		protected override bool WriteData(System.IO.TextWriter textWriter) 
		{
			try
			{
				// These counters are reset for each file that is written.
				this.lineCount = 0;
				this.transErrorCount = 0;
				this.transWarningCount = 0;
	
				//need to get the fileName from outputFile ******************
				string[] pathParts = outputFile.Split('\\');
				// fileName starts as the last backslash-separated segment of outputFile.
				fileName = pathParts[pathParts.Length-1];

				// Makes the conversionIssues key unique by prefixing parent folders until a free
				// key is found. Example: for C:\a\b\Form1.cs, a taken Form1.cs becomes b\Form1.cs
				// and then a\b\Form1.cs; the first segment is never used. With two or fewer
				// segments, or when every candidate is taken, no entry is added.
				for (int i = 2; pathParts.Length>i ;i++)
				{
					if (!conversionIssues.ContainsKey(fileName))
					{
						conversionIssues.Add(fileName,new Common.ErrorResult());
						break;
					}
					else
					{
						fileName = pathParts[pathParts.Length-i] + "\\" + fileName;
					}
				}

				//To check whether option strict is on
				if (this.AddExplicitCasts)
				{
					// Option Strict On already forbids implicit narrowing in the VB source, so
					// AddExplicitCasts is turned off; the option's value is read from the element
					// that follows the Option name.
					foreach(System.Xml.XmlElement element in doc.SelectNodes("SourceFile/OptionDirectiveCollection/OptionDirective/Option"))
					{
						if ((element.InnerText.ToLower()) == "strict")
						{
							OptionStrict = element.NextSibling.InnerText;
						}
					}

					if ((OptionStrict.ToLower()) == "on")
					{
						AddExplicitCasts = false;
					}

				}

				// A writer that already is an IndentedTextWriter is used as it is, not wrapped a
				// second time.
				itw = textWriter as System.CodeDom.Compiler.IndentedTextWriter;
				if (itw == null)
				{
					itw = new System.CodeDom.Compiler.IndentedTextWriter(textWriter);
				}
			}
			catch (Exception errorException)
			{
				// Failures during setup are only logged, and only when result exists; the document
				// is still visited afterwards.
				if (result != null)
				{
					string errorMessage = " WriteData Error ( XML To C# ) \r\n" + errorException.Message + "\r\n" + errorException.StackTrace;
					result.AddLogEntry(Common.LevelEnum.Error, errorMessage);
				}
			}
			// Visiting the root writes the whole file, and its result becomes this method's
			// result.
			return Visit(doc.DocumentElement);
		}

		/// <summary>
		/// Writes nothing and always reports success.
		/// </summary>
		private bool WriteDataViaXSLT(System.IO.TextWriter textWriter)
		{
			return true;
		}

		/// <summary>
		/// Accepts a directive condition only when every binary operator in it is Equal, NotEqual,
		/// AndAlso or OrElse. For VS2003 output it must also contain no literal value and no string
		/// literal. A condition with no binary operator passes the operator test.
		/// </summary>
		private bool IsValidPreProcessorExpression(System.Xml.XmlNode node)
		{
			System.Xml.XmlNodeList nodes = node.SelectNodes("descendant::BinaryOperatorExpression");
			bool isValid = true;
			for (int i = 0; i < nodes.Count; i++)
			{
				string operatorValue = GetOperator(nodes[i]);
				if (operatorValue != "Equal" && operatorValue != "NotEqual" && operatorValue != "AndAlso" && operatorValue != "OrElse")
				{
					isValid = false;
					break;
				}
			}

			if (isValid && IsVS2003)
			{
				isValid = (node.SelectSingleNode("descendant::LiteralValue|descendant::StringLiteral") == null);
			}

			return isValid;
		}

		/// <summary>
		/// Runs the analysis only when the node has a Return child or a return, throw, exit or
		/// condition descendant, since these are the only things that can cut a path short or make
		/// a block constant.
		/// </summary>
		private void ProcessUnreachableCode(System.Xml.XmlElement typeDeclarationNode)
		{
			if (typeDeclarationNode != null)
			{
				if (typeDeclarationNode.SelectSingleNode("Return") != null
					|| typeDeclarationNode.SelectSingleNode("descendant::ReturnStatement") != null
					|| typeDeclarationNode.SelectSingleNode("descendant::ThrowExceptionStatement") != null
					|| typeDeclarationNode.SelectSingleNode("descendant::ExitFunctionStatement") != null
					|| typeDeclarationNode.SelectSingleNode("descendant::ExitSubStatement") != null
					|| typeDeclarationNode.SelectSingleNode("descendant::ExitPropertyStatement") != null
					|| typeDeclarationNode.SelectSingleNode("descendant::Condition") != null)
				{
                    // Declarations whose first return-like statement sits after a colon-separated
                    // line are skipped. The attribute is set when some path can reach the end of
                    // the body; statements may already have been removed in either case.
                    if (!IsColonSeperatedStatements(typeDeclarationNode) && CommentUnreachableCode(typeDeclarationNode))
                    {
                        typeDeclarationNode.SetAttribute("HasAnyPathNotReturns", "true");
                    }
				}
			}
		}

        private bool IsColonSeperatedStatements(System.Xml.XmlElement typeDeclarationNode)
        {
            if (typeDeclarationNode != null)
            {
                if (IsColonSeperatedStatements(typeDeclarationNode, "descendant::ReturnStatement")
                    || IsColonSeperatedStatements(typeDeclarationNode, "descendant::ThrowExceptionStatement")
                    || IsColonSeperatedStatements(typeDeclarationNode, "descendant::ExitFunctionStatement")
                    || IsColonSeperatedStatements(typeDeclarationNode, "descendant::ExitSubStatement")
                    || IsColonSeperatedStatements(typeDeclarationNode, "descendant::ExitPropertyStatement"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks only at the first match of nodeName. It counts as colon-separated when the line
        /// before its parent StatementLine ends with a ColonSeperated node.
        /// </summary>
        private bool IsColonSeperatedStatements(System.Xml.XmlElement typeDeclarationNode, string nodeName)
        {
            if (typeDeclarationNode.SelectSingleNode(nodeName) != null
                && typeDeclarationNode.SelectSingleNode(nodeName).ParentNode != null
                && typeDeclarationNode.SelectSingleNode(nodeName).ParentNode.PreviousSibling != null
                && typeDeclarationNode.SelectSingleNode(nodeName).ParentNode.PreviousSibling.LastChild != null
                && typeDeclarationNode.SelectSingleNode(nodeName).ParentNode.PreviousSibling.LastChild.Name.Equals("ColonSeperated"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when control can run past the end of the node's own StatementCollection
        /// child, and false when every path returns, throws or exits first; a node without that
        /// child gives false. Example: [Return, Print] gives false and Print is removed. In a loop
        /// body, [Exit For, Print] also removes Print but leaves the result true.
        /// </summary>
        private bool CommentUnreachableCode(System.Xml.XmlNode blockStmtNode)
		{
			System.Xml.XmlNode parentNode = blockStmtNode["StatementCollection"];
			bool hasAnyPathNotReturns = false;

			if (parentNode != null)
			{
				hasAnyPathNotReturns = true;

				System.Xml.XmlNodeList statements = parentNode.ChildNodes;

				for (int i = 0; i < statements.Count; i++)
				{
					bool isLocalScope;
					bool hasAnyPathNotReturnedCurr = CommentUnreachableStatement(statements[i], out isLocalScope);

					// A statement that only leaves a local loop scope doesn't change the result of the enclosing block.
					hasAnyPathNotReturns = (!isLocalScope ? hasAnyPathNotReturnedCurr : hasAnyPathNotReturns);

					// IF the statement have not any path that don't return THEN
					// the rest of the code in this scope will be removed as unreachable code.
					if (!hasAnyPathNotReturnedCurr || (!hasAnyPathNotReturnedCurr && isLocalScope != false))
					{
						// The test reduces to !hasAnyPathNotReturnedCurr, so any statement with no
						// fall-through path, local exits included, cuts the rest of the
						// collection. Breaking right away is needed because the removal shrinks
						// the live list.
						CommentStatements(statements, i + 1);
						break;						
					} 
				}				
			}

			return hasAnyPathNotReturns;
		}

		/// <summary>
		/// Copies the nodes from startIndex into a separate list first, because ChildNodes is live
		/// and would shift as nodes are removed. The parent is taken from the first collected node.
		/// </summary>
		private void  CommentStatements(System.Xml.XmlNodeList nodes, int startIndex)
		{
			System.Collections.ArrayList nodesToComment = new System.Collections.ArrayList();
			System.Xml.XmlNode parent = null;

			for (int i = startIndex; i < nodes.Count; i++)
			{
				nodesToComment.Add(nodes[i]);
				parent = (parent == null ? nodes[i].ParentNode : parent);
			}

			CommentStatements(nodesToComment, parent);
		}

		/// <summary>
		/// Only one warning line is inserted, before the first removed node, so a run of removed
		/// lines leaves a single marker.
		/// </summary>
		private void CommentStatements(System.Collections.ArrayList nodes, System.Xml.XmlNode parent)
		{
			bool isWarningAdded = false;

			for (int i = 0; i < nodes.Count; i++)
			{
				// StatementLine nodes are removed, and so are VerbatimLine nodes whose text does
				// not start with "//"; blank lines and comment lines stay. && binds tighter than
				// ||, so the text checks apply to VerbatimLine only.
				System.Xml.XmlNode node = (System.Xml.XmlNode) nodes[i];

				// Remove all the statement lines
				if (node.Name == "StatementLine" || node.Name == "VerbatimLine" && node.InnerText != null && !node.InnerText.StartsWith("//"))
				{
					// Removal stops at the first line that starts with a Label, since a GoTo can
					// reach it; that line and all lines after it stay in place.
					if(node.FirstChild != null && node.FirstChild.Name == "Label")
					{
						return;
					}
					if (!isWarningAdded)
					{
						System.Xml.XmlNode warningCommentNode = this.NewXmlElement("VerbatimLineWarning", "Unreachable code detected and removed");
						parent.InsertBefore(warningCommentNode, node);
						isWarningAdded = true;
					}
					parent.RemoveChild(node);
				}
			}
		}

		/// <summary>
		/// Collects startNode and all of its following siblings, then removes them under
		/// startNode's parent; a null start does nothing.
		/// </summary>
		private void  CommentStatements(System.Xml.XmlNode startNode)
		{
			if (startNode != null)
			{
				System.Collections.ArrayList nodesToComment = new System.Collections.ArrayList();

				for (System.Xml.XmlNode node = startNode; node != null; node = node.NextSibling)
				{			
					nodesToComment.Add(node);
				}

				CommentStatements(nodesToComment,  startNode.ParentNode);
			}
		}

		/// <summary>
		/// Removes ElseIf and Else clauses from startIndex on. The warning goes after the enclosing
		/// StatementLine rather than among the clauses, and only when at least one clause is
		/// removed.
		/// </summary>
		private void CommentClauses(System.Xml.XmlNodeList nodes, int startIndex)
		{
			System.Collections.ArrayList nodesToComment = new System.Collections.ArrayList();
			System.Xml.XmlNode parent = null;

			for (int i = startIndex; i < nodes.Count; i++)
			{
				nodesToComment.Add(nodes[i]);
				parent = (parent == null ? nodes[i].ParentNode : parent);
			}

            if (nodesToComment.Count > 0)            
            {
            	System.Xml.XmlNode statementLine = this.GetParentNode(parent, "StatementLine");
          
                System.Xml.XmlNode warningCommentNode = this.NewXmlElement("VerbatimLineWarning", "Unreachable code detected and removed");
                statementLine.ParentNode.InsertAfter(warningCommentNode, statementLine);
            }
			for (int i = 0; i < nodesToComment.Count; i++)
			{
				parent.RemoveChild((System.Xml.XmlNode) nodesToComment[i]);					
			}
		}

		/// <summary>
		/// Returns true when control can continue after the statement. isLocalScope is set for Exit
		/// Select, Do, For and While, which leave only the enclosing construct, so the caller keeps
		/// its current result while still cutting the lines after them.
		/// </summary>
		private bool CommentUnreachableStatement(System.Xml.XmlNode statement, out bool isLocalScope)
		{			
			bool hasAnyPathNotReturns = true;
			isLocalScope = false;

			switch (statement.Name)
			{
				case "ReturnStatement":
				case "ThrowExceptionStatement":
				case "ExitFunctionStatement":
				case "ExitSubStatement":
				case "ExitPropertyStatement":
					hasAnyPathNotReturns = false;					
					break;
				case "ExitSelectStatement":
				case "ExitDoStatement":
				case "ExitForStatement":
				case "ExitWhileStatement":
					hasAnyPathNotReturns = false;					
					isLocalScope = true;
					break;
				case "StatementLine":					
					// A StatementLine takes the answer of its inner statement, including
					// isLocalScope. An empty line can fall through, and so can a return-like line
					// that follows a colon-separated line.
					if (statement.FirstChild == null || CommentUnreachableStatement(statement.FirstChild, out isLocalScope))
					{												
						break;
					}
					else if (IsColonSeperatedLine(statement))
					{
						break;
					}
					hasAnyPathNotReturns = false;					
					break;
				case "IfBlockStatement":
					hasAnyPathNotReturns = CommentIfStmtUnreachableCode(statement);
					break;
				case "IfLineStatement":
					hasAnyPathNotReturns = CommentIfStmtUnreachableCode(statement);
					break;
				case "TryCatchFinallyStatement":
					hasAnyPathNotReturns = CommentTryStmtUnreachableCode(statement);
					break;
				case "SelectStatement":					
					hasAnyPathNotReturns = CommentSelectStmtUnreachableCode(statement);
					break;
				default:
					// For loops and other blocks, the condition is looked up directly, then under
					// Until, then under While, which covers both forms of a Do loop.
					bool conditionValue = true;
					bool isConstant = false;
					
					System.Xml.XmlNode condition = statement["Condition"];
					if (condition == null)
					{
						condition = statement.SelectSingleNode("Until/Condition");
					}
					if (condition == null)
					{
						condition = statement.SelectSingleNode("While/Condition");
					}

					System.Xml.XmlNode statementCollection = statement["StatementCollection"];
					if (condition != null)
					{
						isConstant = IsConstantCondition(condition, out conditionValue);
						//If we don't find any constant, means any variable or so, in the condition: iterate the statements anyways
						if (isConstant && !conditionValue && statementCollection != null && statement.Name != "DoLoopEvaluateLastStatement")
						{
							// A constant-false condition removes the whole body, except in a
							// DoLoopEvaluateLastStatement.
							CommentStatements(statementCollection.ChildNodes, 0);
						}
					}

					// The body is still analysed after any removal; its result only decides
					// whether code after a constant-true loop is cut.
					bool bodyHasAnyPathNotReturns = CommentUnreachableCode(statement);

					if (isConstant)
					{
						if (conditionValue)
						{
							// Only in the Do Loop statement, the extra code after a loop is unreachable.
							if(!bodyHasAnyPathNotReturns || !HasAnyLoopExitStatement(statementCollection))
							{
								// With a constant-true condition the loop can be left without
								// returning only through an Exit Do, For or While. So when the
								// body has no such exit, or never falls through, every line after
								// this statement's StatementLine is removed. Example: Do While
								// True with no Exit inside removes the following lines. This case
								// still returns true to the caller.
								CommentStatements(statement.ParentNode.NextSibling);
							}	
						}
					}					

					// Comment any unreachable statement in the rest of the children statements of the path statement.
					// Example: print statement after a while statement
					foreach (System.Xml.XmlNode child in statement.ChildNodes)
					{
						// Child elements that carry their own StatementCollection are analysed as
						// well, so unreachable code inside them is removed too.
						CommentUnreachableCode(child);
					}
					break;
			}

			return hasAnyPathNotReturns;
		}

        /// <summary>
        /// True when the line before this StatementLine ends with a ColonSeperated node.
        /// </summary>
        private bool IsColonSeperatedLine(System.Xml.XmlNode statement)
        {
            if (statement != null
                && statement.PreviousSibling != null
                && statement.PreviousSibling.LastChild != null
                && statement.PreviousSibling.LastChild.Name.Equals("ColonSeperated"))
            {
                return true;
            }

            return false;
        }

		/// <summary>
		/// Searches all descendants, so an Exit inside a nested loop also counts.
		/// </summary>
		private bool HasAnyLoopExitStatement(System.Xml.XmlNode node)
		{
			if (node != null)
			{
				System.Xml.XmlNode exitDoStatement = node.SelectSingleNode("descendant::ExitDoStatement");
				System.Xml.XmlNode exitForStatement = node.SelectSingleNode("descendant::ExitForStatement");
				System.Xml.XmlNode exitWhileStatement = node.SelectSingleNode("descendant::ExitWhileStatement");

				return (exitDoStatement != null || exitForStatement != null || exitWhileStatement != null);
			}

			return false;
		}

		/// <summary>
		/// Recognises only a bare Boolean literal, or Not applied directly to one; anything else
		/// returns false and leaves value true. Inside an Until the value is inverted, because the
		/// loop runs while the condition is false: Until False yields true.
		/// </summary>
		private bool IsConstantCondition(System.Xml.XmlNode conditionNode, out bool value)
		{
			bool isConstant = false;
			value = true;

			if (conditionNode != null && conditionNode.FirstChild != null)
			{
				if (conditionNode.FirstChild.Name == "BooleanLiteral")
				{
					// Convert.ToBoolean accepts True or False in any letter case.
					value = Convert.ToBoolean(conditionNode.FirstChild.InnerText);
					isConstant = true;
				}
				else if (conditionNode.FirstChild.Name == "UnaryOperatorExpression" 
					&& conditionNode.FirstChild.FirstChild.Name == "BooleanLiteral"
					&& GetOperator(conditionNode.FirstChild) == "Not")
				{
					value = !Convert.ToBoolean(conditionNode.FirstChild.FirstChild.InnerText);
					isConstant = true;
				}

				if (isConstant && conditionNode.ParentNode.Name == "Until") 
				{
					value = !value;
				}
			}			

			return isConstant;
		}

		/// <summary>
		/// Returns true when some path through the If can reach the statement after it. Example: If
		/// x Then Return 1 Else Return 2 gives false, so the caller removes the lines after the If.
		/// </summary>
		private bool CommentIfStmtUnreachableCode(System.Xml.XmlNode ifStatement)
		{
			bool conditionValue;
			bool isConstant = IsConstantCondition(ifStatement["Condition"], out conditionValue);

			bool hasAnyPathNotReturns = false;

			// A constant-false If loses its Then body, and that body then adds no path.
			if (isConstant && !conditionValue)
			{
				System.Xml.XmlNode statementCollection = ifStatement["StatementCollection"];
				CommentStatements(statementCollection.ChildNodes, 0);
			}
			else
			{
				hasAnyPathNotReturns = CommentUnreachableCode(ifStatement);
			}

			// A constant-true If whose body never falls through makes every ElseIf and Else
			// unreachable, so they are removed.
			if (isConstant && conditionValue != false && !hasAnyPathNotReturns)
			{
				CommentClauses(ifStatement.SelectNodes("ElseIfClause|ElseClause"), 0);
			}
			else
			{
				bool foundValidCondition = false;
				bool hasAnyPathNotReturnsElseIfClause = true;

				System.Xml.XmlNodeList elseIfClauses = ifStatement.SelectNodes("ElseIfClause");
				for (int i = 0; i < elseIfClauses.Count; i++)
				{
					isConstant = IsConstantCondition(elseIfClauses[i]["Condition"], out conditionValue);

					if (isConstant && !conditionValue)
					{
						System.Xml.XmlNode statementCollection = elseIfClauses[i]["StatementCollection"];
						CommentStatements(statementCollection.ChildNodes, 0);
					}
					else if ((hasAnyPathNotReturnsElseIfClause = CommentUnreachableCode(elseIfClauses[i])) != false)
					{
						hasAnyPathNotReturns = true;
					}

					if (isConstant)
					{
						// A constant-true ElseIf whose body never falls through removes all
						// clauses after it and counts as a final branch below.
						if (conditionValue && !hasAnyPathNotReturnsElseIfClause)
						{
							CommentClauses(ifStatement.SelectNodes("ElseIfClause|ElseClause"), i + 1);

							foundValidCondition = true;
						}
					}
				}

				// An Else that can fall through makes the If able to fall through. Without an
				// Else, and without such a constant-true ElseIf, control can skip every branch, so
				// the result is true.
				if (ifStatement["ElseClause"] != null)
				{
					if (CommentUnreachableCode(ifStatement["ElseClause"]))
					{
						hasAnyPathNotReturns = true;
					}
				}
				else if (!foundValidCondition)
				{
					hasAnyPathNotReturns = true;
				}
			}			

			return hasAnyPathNotReturns;
		}

		/// <summary>
		/// Only the Try body and the Catch clauses decide the result; a Finally clause is not
		/// examined. Example: a Try body that returns, with a Catch that does not, gives true.
		/// </summary>
		private bool CommentTryStmtUnreachableCode(System.Xml.XmlNode tryStatement)
		{
			bool hasAnyPathNotReturns = CommentUnreachableCode(tryStatement["TryClause"]);

			System.Xml.XmlNodeList catchClauses = tryStatement.SelectNodes("CatchClause");
			foreach (System.Xml.XmlNode catchClause in catchClauses)
			{
				if (CommentUnreachableCode(catchClause))
				{
					hasAnyPathNotReturns = true;
				}
			}

			return hasAnyPathNotReturns;
		}

		/// <summary>
		/// True when any Case can fall through, or when there is no Case Else, since then no case
		/// may match.
		/// </summary>
		private bool CommentSelectStmtUnreachableCode(System.Xml.XmlNode selectStatement)
		{
			bool hasAnyPathNotReturns = false;

			System.Xml.XmlNodeList caseClauses = selectStatement.SelectNodes("CaseClause");

			foreach (System.Xml.XmlNode caseClause in caseClauses)
			{
				if (CommentUnreachableCode(caseClause))
				{
					hasAnyPathNotReturns = true;
				}
			}

			if (selectStatement["CaseElseClause"] != null)
			{
				if (CommentUnreachableCode(selectStatement["CaseElseClause"]))
				{
					hasAnyPathNotReturns = true;
				}				
			}
			else
			{
				hasAnyPathNotReturns = true;
			}

			return hasAnyPathNotReturns;
		}

		/// <summary>
		/// Checks only the last StatementLine of the direct StatementCollection, and only for a
		/// return-like statement sitting directly in it; one nested inside an If on that line does
		/// not count.
		/// </summary>
		private bool IsLastStatementReturn(System.Xml.XmlNode node)
		{
			System.Xml.XmlNode returnStatement = node.SelectSingleNode("StatementCollection/StatementLine[position()=last()]/ReturnStatement");
			System.Xml.XmlNode throwExceptionStatement = node.SelectSingleNode("StatementCollection/StatementLine[position()=last()]/ThrowExceptionStatement");
			System.Xml.XmlNode exitFunctionStatement = node.SelectSingleNode("StatementCollection/StatementLine[position()=last()]/ExitFunctionStatement");
			System.Xml.XmlNode exitSubStatement = node.SelectSingleNode("StatementCollection/StatementLine[position()=last()]/ExitSubStatement");
			System.Xml.XmlNode exitPropertyStatement = node.SelectSingleNode("StatementCollection/StatementLine[position()=last()]/ExitPropertyStatement");

			return ((returnStatement != null || throwExceptionStatement != null || exitFunctionStatement != null || exitSubStatement != null || exitPropertyStatement != null));
		}

		/// <summary>
		/// Unlike IsLastStatementReturn, this searches all descendants at any depth.
		/// </summary>
		private bool HasAnyReturnStatement(System.Xml.XmlNode node)
		{
			return (node.SelectNodes("descendant::ReturnStatement").Count > 0
				|| node.SelectNodes("descendant::ThrowExceptionStatement").Count > 0 
				|| node.SelectNodes("descendant::ExitFunctionStatement").Count > 0 
				|| node.SelectNodes("descendant::ExitSubStatement").Count > 0 
				|| node.SelectNodes("descendant::ExitPropertyStatement").Count > 0);
		}

		/// <summary>
		/// Checks that if a break is needed for keyword switch or not.
		/// </summary>
		/// <returns>if true break is needed  and if false break is not needed</returns>
		private bool IsBreakNeededForCase(System.Xml.XmlNode caseNode)		
		{
			bool isNeeded = !IsLastStatementReturn(caseNode);
			if (isNeeded )
			{
				// A trailing Exit Select also makes the break unneeded.
				System.Xml.XmlNode exitSelectStmt = caseNode.SelectSingleNode("StatementCollection/StatementLine[position()=last()]/ExitSelectStatement");
				isNeeded = (exitSelectStmt == null);
			}

			return isNeeded;
		}

		/// <summary>
		/// Marks the declaration with ISPartial when it carries a Partial modifier, and removes
		/// that modifier node. Otherwise it marks the declaration when its Name is a value in
		/// PartialClassHash and className is a key there; in that case the modifiers are kept.
		/// </summary>
		private void AddAttributeForPartail(System.Xml.XmlElement node)
		{
			//Check "Partial" in the modifiers list or not.
			bool foundPartial=false;
			System.Xml.XmlNodeList nodeList = node.SelectNodes("OtherModifier");
			foreach(System.Xml.XmlElement modifier in nodeList)
			{
				if(modifier.InnerText=="Partial")
				{
					node.SetAttribute("ISPartial","true");
					// Breaking right after RemoveChild stops the enumeration as soon as the
					// modifier list has changed.
					node.RemoveChild(modifier);
					foundPartial=true;
					break;
				}
			}
			
			if(!foundPartial)
			{
				if(node["Name"]!=null && NodeResolvers.TypeDeclarationResolver.PartialClassHash.ContainsValue(node["Name"].InnerText))
				{
					if(NodeResolvers.TypeDeclarationResolver.PartialClassHash.ContainsKey(className))
					{
						node.SetAttribute("ISPartial","true");
					}
				}
			}
		}

	} // End of XMLToCS Class

} // End of namespace VBTranslator
