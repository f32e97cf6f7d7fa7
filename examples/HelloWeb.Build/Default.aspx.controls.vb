' The part of the page class _Default that ASP.NET generates from Default.aspx when it compiles the site: a
' field for each server control with an ID. The site has no such file; HelloWeb.Build.vbproj needs it to
' compile the code-behind Default.aspx.vb outside ASP.NET.

Partial Public Class _Default
    Protected WithEvents MainForm As Global.System.Web.UI.HtmlControls.HtmlForm
    Protected WithEvents NameBox As Global.System.Web.UI.WebControls.TextBox
    Protected WithEvents GreetButton As Global.System.Web.UI.WebControls.Button
    Protected WithEvents GreetingLabel As Global.System.Web.UI.WebControls.Label
End Class
