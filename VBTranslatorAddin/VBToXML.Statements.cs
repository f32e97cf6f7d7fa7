/*
 * Turns Visual Basic statements into XmlElements. AddStatements walks a statement list and writes
 * the lines between statements from their leading trivia. It wraps each Statement result in a
 * StatementLine and attaches the trailing comment and a colon marker. Statement switches on the
 * kind: simple statements map to one element, and expressions go through Expr. Block statements
 * call Body with the node that opens the block and the node that closes it (the next clause or the
 * End statement), so each line lands in the right body. Select and Try have their own builders,
 * and unhandled kinds go to Unsupported.
 */
using System;
using System.Xml;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace VBTranslatorAddin
{
	/// <summary>
	/// VBToXML: statements.
	/// </summary>
	public partial class VBToXML
	{
		#region Statement lines

		/// <summary>
		/// Appends one StatementLine per statement, with the comment, blank and directive lines between them; end gives the lines before the block's end.
		/// </summary>
		private void AddStatements(XmlElement body, SyntaxList<StatementSyntax> statements, SyntaxNode end)
		{
			// Leading trivia is written before the statement, so comments and blank lines above it
			// come before its StatementLine.
			foreach (StatementSyntax statement in statements)
			{
				AddLines(body, statement.GetLeadingTrivia());
				// An empty statement keeps only the lines above it.
				if (statement.IsKind(SyntaxKind.EmptyStatement))
				{
					continue;
				}
				XmlElement line = Lined(E("StatementLine", Statement(statement)), statement);
				// a single-line If holds its own end-of-line comment and colons; With takes its ClosingComment
				bool ownsLineEnd = statement.IsKind(SyntaxKind.SingleLineIfStatement);
				if (!ownsLineEnd && !statement.IsKind(SyntaxKind.WithBlock))
				{
					AddTrailingComment(body, line, statement);
				}
				// At most one ColonSeperated marker is added per line, however many colons follow
				// the statement.
				foreach (SyntaxTrivia item in statement.GetTrailingTrivia())
				{
					if (item.IsKind(SyntaxKind.ColonTrivia) && !ownsLineEnd)
					{
						line.AppendChild(E("ColonSeperated"));
						break;
					}
				}
				body.AppendChild(line);
			}
			// Comment and blank lines just before the End, Next or next clause belong to this
			// body. A single-line If body passes null here.
			if (end != null)
			{
				AddLines(body, end.GetLeadingTrivia());
			}
		}

		/// <summary>
		/// A nested body whose lines run up to the next clause (or the end) of its block.
		/// </summary>
		private XmlElement Clause(string name, SyntaxNode start, SyntaxList<StatementSyntax> statements, SyntaxNode end, params object[] children)
		{
			// The given children (Condition, Exception and so on) come before the nested body.
			XmlElement clause = E(name, children);
			clause.AppendChild(Body(start, statements, end));
			return clause;
		}

		#endregion

		#region Statements

		/// <summary>
		/// The statement element for one statement.
		/// </summary>
		private XmlElement Statement(StatementSyntax statement)
		{
			switch (statement.Kind())
			{
				case SyntaxKind.LocalDeclarationStatement:
					LocalDeclarationStatementSyntax local = (LocalDeclarationStatementSyntax)statement;
					XmlElement declaration = E("LocalDeclarationStatement");
					// Dim is the default. If both Const and Static were present, the last one in
					// source order would win; the Dim keyword itself is ignored.
					string marker = "Dim";
					foreach (SyntaxToken modifier in local.Modifiers)
					{
						if (modifier.IsKind(SyntaxKind.ConstKeyword))
						{
							marker = "Constant";
						}
						else if (modifier.IsKind(SyntaxKind.StaticKeyword))
						{
							marker = "Static";
						}
					}
					declaration.AppendChild(E(marker));
					foreach (VariableDeclaratorSyntax declarator in local.Declarators)
					{
						// A declarator may hold several names; AddDeclarators receives the whole
						// declarator.
						AddDeclarators(declaration, declarator);
					}
					return declaration;

				case SyntaxKind.ExpressionStatement:
				case SyntaxKind.CallStatement:
					// The Call keyword form is unwrapped, so `Call Foo()` and `Foo()` give the
					// same element.
					ExpressionSyntax call = statement is CallStatementSyntax ? ((CallStatementSyntax)statement).Invocation : ((ExpressionStatementSyntax)statement).Expression;
					// Constructor chaining is checked first. Any other call becomes an
					// InvocationStatement.
					return ForwardConstructor(call) ?? E("InvocationStatement", Expr(call));

				case SyntaxKind.SingleLineIfStatement:
					SingleLineIfStatementSyntax lineIf = (SingleLineIfStatementSyntax)statement;
					// A single-line If has no separate lines, so its bodies get no start or end
					// node.
					XmlElement ifLine = E("IfLineStatement", E("Condition", Expr(lineIf.Condition)), Body(null, lineIf.Statements, null));
					if (lineIf.ElseClause != null)
					{
						ifLine.AppendChild(E("ElseLineClause", Body(null, lineIf.ElseClause.Statements, null)));
					}
					return ifLine;

				case SyntaxKind.MultiLineIfBlock:
					MultiLineIfBlockSyntax ifBlock = (MultiLineIfBlockSyntax)statement;
					XmlElement ifElement = E("IfBlockStatement", E("Condition", Expr(ifBlock.IfStatement.Condition)));
					// The If body ends at the first ElseIf if there is one, else at Else, else at
					// End If. For If/ElseIf/Else/End If, the bodies end at ElseIf, Else and End If
					// in turn.
					SyntaxNode next = ifBlock.ElseIfBlocks.Count > 0 ? ifBlock.ElseIfBlocks[0].ElseIfStatement
						: ifBlock.ElseBlock != null ? (SyntaxNode)ifBlock.ElseBlock.ElseStatement : ifBlock.EndIfStatement;
					ifElement.AppendChild(Body(ifBlock.IfStatement, ifBlock.Statements, next));
					for (int i = 0; i < ifBlock.ElseIfBlocks.Count; i++)
					{
						ElseIfBlockSyntax elseIf = ifBlock.ElseIfBlocks[i];
						// The same rule applies to each ElseIf body: the next ElseIf, else Else,
						// else End If.
						next = i + 1 < ifBlock.ElseIfBlocks.Count ? ifBlock.ElseIfBlocks[i + 1].ElseIfStatement
							: ifBlock.ElseBlock != null ? (SyntaxNode)ifBlock.ElseBlock.ElseStatement : ifBlock.EndIfStatement;
						ifElement.AppendChild(Clause("ElseIfClause", elseIf.ElseIfStatement, elseIf.Statements, next, E("Condition", Expr(elseIf.ElseIfStatement.Condition))));
					}
					if (ifBlock.ElseBlock != null)
					{
						ifElement.AppendChild(Clause("ElseClause", ifBlock.ElseBlock.ElseStatement, ifBlock.ElseBlock.Statements, ifBlock.EndIfStatement));
					}
					return ifElement;

				case SyntaxKind.SelectBlock:
					return Select((SelectBlockSyntax)statement);

				case SyntaxKind.ForBlock:
					ForBlockSyntax forBlock = (ForBlockSyntax)statement;
					ForStatementSyntax forStatement = forBlock.ForStatement;
					XmlElement forElement = E("ForStatement", E("Counter", LoopVariable(forStatement.ControlVariable)),
						E("InitialValue", Expr(forStatement.FromValue)), E("FinalValue", Expr(forStatement.ToValue)));
					// IncrementValue is present only when the source has a Step clause.
					if (forStatement.StepClause != null)
					{
						forElement.AppendChild(E("IncrementValue", Expr(forStatement.StepClause.StepValue)));
					}
					forElement.AppendChild(Body(forStatement, forBlock.Statements, forBlock.NextStatement));
					return forElement;

				case SyntaxKind.ForEachBlock:
					ForEachBlockSyntax forEach = (ForEachBlockSyntax)statement;
					return E("ForEachStatement", E("LoadInto", LoopVariable(forEach.ForEachStatement.ControlVariable)),
						E("ReadFrom", Expr(forEach.ForEachStatement.Expression)), Body(forEach.ForEachStatement, forEach.Statements, forEach.NextStatement));

				case SyntaxKind.SimpleDoLoopBlock:
				case SyntaxKind.DoWhileLoopBlock:
				case SyntaxKind.DoUntilLoopBlock:
				case SyntaxKind.DoLoopWhileBlock:
				case SyntaxKind.DoLoopUntilBlock:
					DoLoopBlockSyntax doLoop = (DoLoopBlockSyntax)statement;
					// The body is built once. The element is chosen by where the While or Until
					// sits: `Do While x` tests first, `Loop Until x` tests last, and neither means
					// an infinite loop.
					XmlElement doBody = Body(doLoop.DoStatement, doLoop.Statements, doLoop.LoopStatement);
					if (doLoop.DoStatement.WhileOrUntilClause != null)
					{
						return E("DoLoopEvaluateFirstStatement", LoopTest(doLoop.DoStatement.WhileOrUntilClause), doBody);
					}
					if (doLoop.LoopStatement.WhileOrUntilClause != null)
					{
						return E("DoLoopEvaluateLastStatement", doBody, LoopTest(doLoop.LoopStatement.WhileOrUntilClause));
					}
					return E("DoLoopInfiniteStatement", doBody);

				case SyntaxKind.WhileBlock:
					WhileBlockSyntax whileBlock = (WhileBlockSyntax)statement;
					return E("WhileLoopStatement", E("Condition", Expr(whileBlock.WhileStatement.Condition)),
						Body(whileBlock.WhileStatement, whileBlock.Statements, whileBlock.EndWhileStatement));

				case SyntaxKind.ExitDoStatement:
				case SyntaxKind.ExitForStatement:
				case SyntaxKind.ExitWhileStatement:
				case SyntaxKind.ExitSelectStatement:
				case SyntaxKind.ExitSubStatement:
				case SyntaxKind.ExitFunctionStatement:
				case SyntaxKind.ExitPropertyStatement:
				case SyntaxKind.ExitTryStatement:
				case SyntaxKind.ContinueDoStatement:
				case SyntaxKind.ContinueForStatement:
				case SyntaxKind.ContinueWhileStatement:
				case SyntaxKind.StopStatement:
				case SyntaxKind.EndStatement:
				case SyntaxKind.OnErrorResumeNextStatement:
				case SyntaxKind.ResumeNextStatement:
					// The element is named after the kind, for example ExitForStatement or
					// OnErrorResumeNextStatement.
					return E(statement.Kind().ToString());

				case SyntaxKind.ReturnStatement:
					ReturnStatementSyntax returnStatement = (ReturnStatementSyntax)statement;
					// A bare Return or Throw gets no child.
					return E("ReturnStatement", returnStatement.Expression == null ? null : Expr(returnStatement.Expression));

				case SyntaxKind.ThrowStatement:
					ThrowStatementSyntax throwStatement = (ThrowStatementSyntax)statement;
					return E("ThrowExceptionStatement", throwStatement.Expression == null ? null : Expr(throwStatement.Expression));

				case SyntaxKind.TryBlock:
					return Try((TryBlockSyntax)statement);

				case SyntaxKind.WithBlock:
					WithBlockSyntax with = (WithBlockSyntax)statement;
					// The With body has no start node. Its comments come from the With line
					// (OpeningComment) and from the whole block (ClosingComment), which is why
					// AddStatements skips the trailing comment for WithBlock.
					return E("WithStatement", E("Prefix", Expr(with.WithStatement.Expression)), TrailingComment("OpeningComment", with.WithStatement),
						Body(null, with.Statements, with.EndWithStatement), TrailingComment("ClosingComment", with));

				case SyntaxKind.UsingBlock:
					UsingBlockSyntax usingBlock = (UsingBlockSyntax)statement;
					// Only the declaration form of Using is translated.
					if (usingBlock.UsingStatement.Expression != null)
					{
						return Unsupported("Using with an expression", usingBlock.UsingStatement);
					}
					XmlElement usingElement = E("UsingStatementBlock");
					foreach (VariableDeclaratorSyntax declarator in usingBlock.UsingStatement.Variables)
					{
						// Each name gets its own Declarator sharing the declarator's As clause and
						// initializer. For example, `Using a, b As New T` gives two Declarators,
						// both with As New T.
						foreach (ModifiedIdentifierSyntax name in declarator.Names)
						{
							usingElement.AppendChild(Declarator("Declarator", name, declarator.AsClause, declarator.Initializer));
						}
					}
					usingElement.AppendChild(Body(usingBlock.UsingStatement, usingBlock.Statements, usingBlock.EndUsingStatement));
					return usingElement;

				case SyntaxKind.SyncLockBlock:
					SyncLockBlockSyntax syncLock = (SyncLockBlockSyntax)statement;
					return E("SynchronizationStatement", E("LockObject", Expr(syncLock.SyncLockStatement.Expression)),
						Body(syncLock.SyncLockStatement, syncLock.Statements, syncLock.EndSyncLockStatement));

				case SyntaxKind.ReDimStatement:
				case SyntaxKind.ReDimPreserveStatement:
					XmlElement redim = E(statement.Kind().ToString());
					foreach (RedimClauseSyntax clause in ((ReDimStatementSyntax)statement).Clauses)
					{
						// Bounds go through Arguments, so `ReDim a(10, 20)` gives two Arguments
						// after the Expression.
						redim.AppendChild(E("RedimClause", E("Expression", Expr(clause.Expression)), Arguments(clause.ArrayBounds)));
					}
					return redim;

				case SyntaxKind.EraseStatement:
					XmlElement erase = E("EraseStatement");
					foreach (ExpressionSyntax array in ((EraseStatementSyntax)statement).Expressions)
					{
						erase.AppendChild(Expr(array));
					}
					return erase;

				case SyntaxKind.RaiseEventStatement:
					RaiseEventStatementSyntax raise = (RaiseEventStatementSyntax)statement;
					// The event is written only as a Child name, with no Parent.
					return E("RaiseEventStatement", E("Event", E("Child", Id(raise.Name.Identifier))), Arguments(raise.ArgumentList));

				case SyntaxKind.AddHandlerStatement:
				case SyntaxKind.RemoveHandlerStatement:
					AddRemoveHandlerStatementSyntax handler = (AddRemoveHandlerStatementSyntax)statement;
					return E(statement.IsKind(SyntaxKind.AddHandlerStatement) ? "AttachDelegateStatement" : "DetachDelegateStatement",
						EventExpression(handler.EventExpression), E("EventHandler", Expr(handler.DelegateExpression)));

				case SyntaxKind.GoToStatement:
					return E("GoToStatement", E("Name", ((GoToStatementSyntax)statement).Label.LabelToken.Text));

				case SyntaxKind.LabelStatement:
					return E("Label", E("Name", ((LabelStatementSyntax)statement).LabelToken.Text));

				case SyntaxKind.OnErrorGoToLabelStatement:
				case SyntaxKind.OnErrorGoToZeroStatement:
				case SyntaxKind.OnErrorGoToMinusOneStatement:
					OnErrorGoToStatementSyntax onError = (OnErrorGoToStatementSyntax)statement;
					// Minus carries the "-" of `On Error GoTo -1`, so Name reads -1, 0 or the
					// label text.
					return E("OnErrorGoToStatement", E("Name", onError.Minus.Text + onError.Label.LabelToken.Text));

				case SyntaxKind.ResumeStatement:
				case SyntaxKind.ResumeLabelStatement:
					ResumeStatementSyntax resume = (ResumeStatementSyntax)statement;
					// `Resume` alone has no label and gets no Name. `Resume Next` is handled by
					// the bare-kind case above.
					return E("ResumeStatement", resume.Label == null ? null : E("Name", resume.Label.LabelToken.Text));

				case SyntaxKind.ErrorStatement:
					return E("ErrorStatement", Expr(((ErrorStatementSyntax)statement).ErrorNumber));

				case SyntaxKind.SimpleAssignmentStatement:
				case SyntaxKind.MidAssignmentStatement:
				case SyntaxKind.AddAssignmentStatement:
				case SyntaxKind.SubtractAssignmentStatement:
				case SyntaxKind.MultiplyAssignmentStatement:
				case SyntaxKind.DivideAssignmentStatement:
				case SyntaxKind.IntegerDivideAssignmentStatement:
				case SyntaxKind.ExponentiateAssignmentStatement:
				case SyntaxKind.LeftShiftAssignmentStatement:
				case SyntaxKind.RightShiftAssignmentStatement:
				case SyntaxKind.ConcatenateAssignmentStatement:
					AssignmentStatementSyntax assignment = (AssignmentStatementSyntax)statement;
					// op is null for `=` and for a Mid assignment, so those have no
					// AssignOperator. The Mid target goes through Expr's MidExpression case.
					string op = AssignOperator(statement.Kind());
					return E("AssignmentStatement", E("AssignTo", Expr(assignment.Left)), op == null ? null : E("AssignOperator", op), E("AssignFrom", Expr(assignment.Right)));
			}
			return Unsupported("statement", statement);
		}

		/// <summary>
		/// The operator name of a compound assignment (the BinaryOperatorExpression vocabulary), null for `=`.
		/// </summary>
		private static string AssignOperator(SyntaxKind kind)
		{
			// These names match BinaryOperator's, so a compound assignment reads like the binary
			// operation it stands for.
			switch (kind)
			{
				case SyntaxKind.AddAssignmentStatement: return "Add";
				case SyntaxKind.SubtractAssignmentStatement: return "Subtract";
				case SyntaxKind.MultiplyAssignmentStatement: return "Multiply";
				case SyntaxKind.DivideAssignmentStatement: return "Divide";
				case SyntaxKind.IntegerDivideAssignmentStatement: return "IntegerDivide";
				case SyntaxKind.ExponentiateAssignmentStatement: return "Exponent";
				case SyntaxKind.LeftShiftAssignmentStatement: return "ShiftLeft";
				case SyntaxKind.RightShiftAssignmentStatement: return "ShiftRight";
				case SyntaxKind.ConcatenateAssignmentStatement: return "StringConcatenation";
			}
			return null;
		}

		/// <summary>
		/// `MyBase.New(…)`, `Me.New(…)`, `MyClass.New(…)` as a statement: ForwardConstructor; null for any other call.
		/// </summary>
		private XmlElement ForwardConstructor(ExpressionSyntax call)
		{
			InvocationExpressionSyntax invocation = call as InvocationExpressionSyntax;
			MemberAccessExpressionSyntax access = invocation == null ? null : invocation.Expression as MemberAccessExpressionSyntax;
			// The comparison ignores case, so `MyBase.new(...)` also matches. A call of New on any
			// other object returns null and stays an ordinary call.
			if (access == null || access.Expression == null || access.Name.Identifier.ValueText.ToLower() != "new")
			{
				return null;
			}
			string self = access.Expression.IsKind(SyntaxKind.MyBaseExpression) ? "MyBase" : access.Expression.IsKind(SyntaxKind.MyClassExpression) ? "MyClass"
				: access.Expression.IsKind(SyntaxKind.MeExpression) ? "MeExpression" : null;
			// With no argument list, ForwardConstructor has no ArgumentCollection at all, unlike
			// Arguments(null), which would give an empty one.
			return self == null ? null : E("ForwardConstructor", E(self), invocation.ArgumentList == null ? null : Arguments(invocation.ArgumentList));
		}

		/// <summary>
		/// The control variable of For / For Each: a LoopDeclarator for `x As T`, else the expression.
		/// </summary>
		private XmlElement LoopVariable(VisualBasicSyntaxNode variable)
		{
			// `For i = ...` reuses an existing variable and goes through Expr. `For i As Integer =
			// ...` is a declarator, and only its first name is used.
			VariableDeclaratorSyntax declarator = variable as VariableDeclaratorSyntax;
			if (declarator == null)
			{
				return Expr((ExpressionSyntax)variable);
			}
			return Declarator("LoopDeclarator", declarator.Names[0], declarator.AsClause, null);
		}

		/// <summary>
		/// Writes a While or Until element holding the Condition; used for a test on either the Do
		/// line or the Loop line.
		/// </summary>
		private XmlElement LoopTest(WhileOrUntilClauseSyntax clause)
		{
			return E(clause.IsKind(SyntaxKind.WhileClause) ? "While" : "Until", E("Condition", Expr(clause.Condition)));
		}

		/// <summary>
		/// The event of AddHandler / RemoveHandler: EventExpression with Parent and Child as a member access.
		/// </summary>
		private XmlElement EventExpression(ExpressionSyntax expression)
		{
			XmlElement target = Expr(expression);
			// Only a name or member access is accepted as an event. Any other expression is
			// Unsupported.
			if (target.Name != "InvocationTargetExpression")
			{
				return Unsupported("event", expression);
			}
			XmlElement eventExpression = E("EventExpression");
			// AppendChild moves each node out of target, so FirstChild advances on every pass. For
			// example, `btn.Click` ends up as EventExpression with Parent btn and Child Click.
			while (target.HasChildNodes)
			{
				eventExpression.AppendChild(target.FirstChild);
			}
			return eventExpression;
		}

		/// <summary>
		/// Writes a SelectStatement with one CaseClause or CaseElseClause per Case block; each body
		/// runs to the next Case or to End Select.
		/// </summary>
		private XmlElement Select(SelectBlockSyntax block)
		{
			XmlElement select = E("SelectStatement", E("Condition", Expr(block.SelectStatement.Expression)));
			for (int i = 0; i < block.CaseBlocks.Count; i++)
			{
				CaseBlockSyntax caseBlock = block.CaseBlocks[i];
				SyntaxNode next = i + 1 < block.CaseBlocks.Count ? (SyntaxNode)block.CaseBlocks[i + 1].CaseStatement : block.EndSelectStatement;
				XmlElement clause = E(caseBlock.IsKind(SyntaxKind.CaseElseBlock) ? "CaseElseClause" : "CaseClause");
				// For example, `Case 1, 3 To 5, Is > 10` gives a CaseExpression, a
				// CaseExpressionRange with Min 3 and Max 5, and a CaseExpressionCompare with
				// Operator GreaterThan.
				foreach (CaseClauseSyntax item in caseBlock.CaseStatement.Cases)
				{
					if (item is SimpleCaseClauseSyntax)
					{
						clause.AppendChild(E("CaseExpression", Expr(((SimpleCaseClauseSyntax)item).Value)));
					}
					else if (item is RangeCaseClauseSyntax)
					{
						RangeCaseClauseSyntax range = (RangeCaseClauseSyntax)item;
						clause.AppendChild(E("CaseExpressionRange", E("Min", Expr(range.LowerBound)), E("Max", Expr(range.UpperBound))));
					}
					else if (item is RelationalCaseClauseSyntax)
					{
						XmlElement compare = E("CaseExpressionCompare", Expr(((RelationalCaseClauseSyntax)item).Value));
						compare.SetAttribute("Operator", BinaryOperator(((RelationalCaseClauseSyntax)item).OperatorToken.Kind()));
						clause.AppendChild(compare);
					}
				}
				XmlElement body = Body(caseBlock.CaseStatement, caseBlock.Statements, next);
				if (i == 0)
				{
					// lines between Select Case and the first Case begin its body
					XmlElement before = E("StatementCollection");
					AddLines(before, caseBlock.GetLeadingTrivia());
					// Moving the last line to the front each time keeps the original order. For
					// lines A, B: B is put before the body's first line, then A before B.
					while (before.HasChildNodes)
					{
						body.InsertBefore(before.LastChild, body.FirstChild);
					}
				}
				clause.AppendChild(body);
				select.AppendChild(clause);
			}
			return select;
		}

		/// <summary>
		/// Writes a TryCatchFinallyStatement; each clause's body ends at the next Catch, else
		/// Finally, else End Try.
		/// </summary>
		private XmlElement Try(TryBlockSyntax block)
		{
			SyntaxNode next = block.CatchBlocks.Count > 0 ? block.CatchBlocks[0].CatchStatement
				: block.FinallyBlock != null ? (SyntaxNode)block.FinallyBlock.FinallyStatement : block.EndTryStatement;
			XmlElement tryElement = E("TryCatchFinallyStatement", E("TryClause", Body(block.TryStatement, block.Statements, next)));
			for (int i = 0; i < block.CatchBlocks.Count; i++)
			{
				CatchStatementSyntax catchStatement = block.CatchBlocks[i].CatchStatement;
				next = i + 1 < block.CatchBlocks.Count ? block.CatchBlocks[i + 1].CatchStatement
					: block.FinallyBlock != null ? (SyntaxNode)block.FinallyBlock.FinallyStatement : block.EndTryStatement;
				XmlElement exception = null;
				// A `Catch` with no variable has no Exception element. `Catch ex As IOException`
				// gives Name ex, and the type is added through Typed.
				if (catchStatement.IdentifierName != null)
				{
					exception = E("Exception", E("Name", Id(catchStatement.IdentifierName.Identifier)));
					if (catchStatement.AsClause != null)
					{
						Typed(exception, catchStatement.AsClause.Type, "GenericList");
					}
				}
				// A When filter adds a Condition after the Exception element.
				tryElement.AppendChild(Clause("CatchClause", catchStatement, block.CatchBlocks[i].Statements, next, exception,
					catchStatement.WhenClause == null ? null : E("Condition", Expr(catchStatement.WhenClause.Filter))));
			}
			if (block.FinallyBlock != null)
			{
				tryElement.AppendChild(Clause("FinallyClause", block.FinallyBlock.FinallyStatement, block.FinallyBlock.Statements, block.EndTryStatement));
			}
			return tryElement;
		}

		#endregion
	}
}
