' The code-behind of Default.aspx: greets the name typed into the box.

Partial Class _Default
    Inherits System.Web.UI.Page

    Protected Sub Page_Load(ByVal sender As Object, ByVal e As System.EventArgs) Handles Me.Load
        If Not IsPostBack Then
            GreetingLabel.Text = New Greeting("").Text()
        End If
    End Sub

    Protected Sub GreetButton_Click(ByVal sender As Object, ByVal e As System.EventArgs) Handles GreetButton.Click
        Dim visitor As New Greeting(NameBox.Text)
        GreetingLabel.Text = visitor.Text()
    End Sub
End Class
