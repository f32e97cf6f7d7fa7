/*
 * Builds the symbol tree from the project assemblies and runs each input XML file through the
 * import and node resolvers against that tree, writing a .symbols.xml output per file. Process
 * drives the run: it creates the tree, makes one visitor per file, then writes the whole tree to
 * Symboltree.xml and the counter histograms in the first input file's folder, registering both as
 * temporary files. Errors are logged in the returned result rather than thrown.
 */
namespace VBTranslator
{
	using System;
	using System.Collections;
	using System.Xml;

	using VBTranslator;
	using VBTranslator.NodeResolvers;
	using Common;
	
	///<summary>
	/// This class finds dependencies within one XML document in terms of
	/// both information about a type, and information about assemblies that
	/// are referenced.
	///</summary>
	public class XMLSymbolTable : VBTranslator.XMLVisitor
	{
		private Common.ProjectAssembly[] projectAssemblies;
		private ArrayList globalImports;
		private string rootNamespace;
		
		private SymbolTree symbolTree;

		private XMLSymbolTable(string inFile, Common.IntermediateResult result, Common.ProjectAssembly[] projectAssemblies, ArrayList globalImports, string rootNamespace, SymbolTree symbolTree)
			:base(inFile, result)
		{
			try
			{
				this.projectAssemblies = projectAssemblies;
				this.globalImports = globalImports;
				this.rootNamespace = rootNamespace;
				this.symbolTree = symbolTree;
			}
			catch(Exception e)
			{
				this.result.AddLogEntry(Common.LevelEnum.Error, e.ToString());
			}
		}

		public static Common.IntermediateResult Process(ArrayList inFiles, Common.ProjectAssembly[] projectAssemblies, ArrayList globalImports, string rootNamespace, out SymbolTree symbolTree)
		{
			Common.IntermediateResult result = null;

			symbolTree = null;
			
			try
			{
				result = new Common.IntermediateResult();

				// One tree is created per run and shared by every visitor below.
				symbolTree = CreateSymbolTree(projectAssemblies, result);
				
				XMLVisitor.ResetCounters();

				for (int i = 0; i < inFiles.Count; i++)
				{
					XMLSymbolTable visitor = new XMLSymbolTable(inFiles[i] as string, result, projectAssemblies, globalImports, rootNamespace, symbolTree);

					if (visitor != null) visitor.ProcessFile();

					XMLVisitor.OnXMLVisitorEvent(new XMLVisitorEventArgs("XMLSymbolTable", i + 1, inFiles.Count));
				}

				// Nothing is written when there are no input files; otherwise the output goes
				// beside the first one.
				if (inFiles.Count > 0)
				{
					System.IO.FileInfo inFileInfo = new System.IO.FileInfo(inFiles[0] as string);
					string symbolTreeFileName = inFileInfo.DirectoryName + @"\Symboltree.xml";

					using (System.IO.StreamWriter writer = new System.IO.StreamWriter(symbolTreeFileName))
					{
						System.CodeDom.Compiler.IndentedTextWriter indentedWriter = new System.CodeDom.Compiler.IndentedTextWriter(writer, "   ");

						symbolTree.WriteData(indentedWriter);
					}

					result.AddTemporaryFile(symbolTreeFileName);

					{
						string name = inFileInfo.DirectoryName + @"\XMLSymbolTable.histogram";
						
						XMLVisitor.GenerateCounterHistograms(name);
						result.AddTemporaryFile(name);
					}
				}
			}
			catch (Exception e)
			{
				// If creating the result itself failed, there is nowhere to log, and null is
				// returned.
				if (result != null)
				{
					result.AddLogEntry(Common.LevelEnum.Error, e.ToString());
				}
			}

			return result;
		}
		 
		private static SymbolTree CreateSymbolTree(Common.ProjectAssembly[] projectAssemblies, Common.IntermediateResult result)
		{
			SymbolTree symbolTree = null;

			symbolTree = new SymbolTree();

			Common.ExceptionCollection exceptions = symbolTree.Initialize(projectAssemblies);
				
			// Initialization errors do not stop the run: the collection is logged once, each
			// message also becomes a high-level error, and the tree is returned anyway.
			if (exceptions.Count > 0)
			{
				result.AddLogEntry(Common.LevelEnum.Error, exceptions.ToString());
				for (int i = 0; i < exceptions.Count; i++)
				{
					Exception e = exceptions.Get(i);
					result.AddHighLevelError(e.Message);
				}
			}

			return symbolTree;
		}


		#region Overriden methods and properties

		protected override string inputSuffix
		{
			get
			{
				return ".xml";
			}
		}

		protected override string outputSuffix
		{
			get
			{
				// XMLToCS reads files with this suffix as its input.
				return ".symbols.xml";
			}
		}

		protected override bool ProcessData()
		{				
			bool success = true;

			string logMessage = "";

			try
			{
				logMessage = "Could not process input file.";

				// Runs once per file, before DeactivateAliases and the node resolvers, so each
				// file works from the project imports plus its own Imports statements.
				Symbol[] nonAliasImports = ResolveAllImports(doc, globalImports);

				symbolTree.DeactivateAliases();

				NodeResolver.ResolveAll(symbolTree, doc, nonAliasImports, rootNamespace, result);

				logMessage = "Processed";
			}
			catch (Exception e)
			{
				success = false;
				logMessage = logMessage + " " + e.ToString();
			}
			
			// Each file gets one log entry: a message on success, or an error whose text is the
			// fixed failure message followed by the exception.
			result.AddLogEntry(success ? Common.LevelEnum.Message : Common.LevelEnum.Error, logMessage, inputFile, 0);

			return success;
		}

		#endregion Overriden methods and properties

		private Symbol[] ResolveAllImports(XmlDocument xmlDoc, ArrayList globalImports)
		{ 
			ArrayList allImports = new ArrayList();
			
			foreach(string import in globalImports)
			{
				// Project imports are looked up by fully qualified name; one that does not resolve
				// is dropped without a log entry.
				Symbol globalImportSymbol = symbolTree.ResolveFullyQualifiedName(import);
				if (globalImportSymbol != null) allImports.Add(globalImportSymbol);
			}
	
			// The file's own Imports values follow the project imports in the returned array.
			XmlNodeList importNodes = xmlDoc.SelectNodes("/SourceFile/ImportsDirectiveCollection/ImportCollection/Import/ImportValue");

			foreach (XmlNode importNode in importNodes)
			{
				Symbol import = NamespaceDeclarationResolver.ResolveImport(symbolTree, importNode, new Symbol[0]);
				if (import != null) allImports.Add(import);
			}

			return (Symbol[])allImports.ToArray(typeof(Symbol));
		}
	}
}
