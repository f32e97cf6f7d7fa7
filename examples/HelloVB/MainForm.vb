''' <summary>The main form: greets people by name and lists the greetings.</summary>
Public Class MainForm

#Region " Fields "

    Private ReadOnly m_greeter As New Greeter("Hello")
    Private m_greetingCount As Integer

#End Region

    Public Sub New()
        ' This call is required by the Windows Form Designer.
        InitializeComponent()

        ' Add any initialization after the InitializeComponent() call.
        For Each style As GreetingStyle In [Enum].GetValues(GetType(GreetingStyle))
            ' Enum.GetValues returns the styles in order of value, so index 0 is Friendly.
            ' Selecting it here means btnGreet_Click always has an item to cast.
            cboStyle.Items.Add(style)
        Next
        cboStyle.SelectedIndex = 0
        ' m_greeter isn't declared WithEvents, so the handler is attached here. From now on each
        ' Greet call updates the list and the status label.
        AddHandler m_greeter.Greeted, AddressOf Greeter_Greeted
    End Sub

    Private Sub btnGreet_Click(ByVal sender As System.Object, ByVal e As System.EventArgs) Handles btnGreet.Click
        ' Trimming first means a name of only spaces is refused, and the greeter stores the
        ' trimmed name.
        Dim name As String = txtName.Text.Trim()
        If name.Length = 0 Then
            lblStatus.Text = "Please type a name."
            Return
        End If
        m_greeter.Style = CType(cboStyle.SelectedItem, GreetingStyle)
        m_greeter.Greet(name)
    End Sub

    Private Sub Greeter_Greeted(ByVal sender As Object, ByVal e As GreetedEventArgs)
        ' This counts every greeting since the form opened. The list box also keeps growing,
        ' unlike the greeter's history, which is capped at MaxHistory.
        m_greetingCount += 1
        lstGreetings.Items.Add(e.Record.Text)
        lblStatus.Text = String.Format("{0} greeting(s); {1} word(s), initials {2}", _
            m_greetingCount, TextTools.CountWords(e.Record.Text), TextTools.Initials(e.Record.Name))
    End Sub

    Private Sub txtName_KeyDown(ByVal sender As Object, ByVal e As System.Windows.Forms.KeyEventArgs) Handles txtName.KeyDown
        If e.KeyCode = Keys.Enter Then
            ' Pressing Enter takes the same path as clicking the button. Setting Handled stops the
            ' key from being processed further.
            btnGreet.PerformClick()
            e.Handled = True
        End If
    End Sub

    Private Sub lstGreetings_DoubleClick(ByVal sender As Object, ByVal e As System.EventArgs) Handles lstGreetings.DoubleClick
        ' A double-click with nothing selected does nothing. Otherwise the message shows the
        ' greeter's whole remembered history, not just the selected line.
        Dim text As String = TryCast(lstGreetings.SelectedItem, String)
        If text IsNot Nothing Then
            MessageBox.Show(TextTools.Report(m_greeter.History), Me.Text)
        End If
    End Sub
End Class
