using System;
using System.Xml;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace VBTranslatorAddin
{
	/// <summary>
	/// VBToXML, part 2: statements.
	/// </summary>
	public partial class VBToXML
	{
		#region Statements

		/// <summary>
		/// Appends one StatementLine per statement, with the comment, blank and directive lines between them; end gives the lines before the block's end.
		/// </summary>
		private void AddStatements(XmlElement body, SyntaxList<StatementSyntax> statements, SyntaxNode end)
		{
			foreach (StatementSyntax statement in statements)
			{
				AddLines(body, statement.GetLeadingTrivia());
				body.AppendChild(Lined(E("StatementLine", Unsupported("statement", statement)), statement));
			}
			if (end != null)
			{
				AddLines(body, end.GetLeadingTrivia());
			}
		}

		#endregion
	}
}
