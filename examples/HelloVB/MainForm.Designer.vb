<Global.Microsoft.VisualBasic.CompilerServices.DesignerGenerated()> _
Partial Class MainForm
    Inherits System.Windows.Forms.Form

    'Form overrides dispose to clean up the component list.
    <System.Diagnostics.DebuggerNonUserCode()> _
    Protected Overrides Sub Dispose(ByVal disposing As Boolean)
        If disposing AndAlso components IsNot Nothing Then
            components.Dispose()
        End If
        MyBase.Dispose(disposing)
    End Sub

    'Required by the Windows Form Designer
    Private components As System.ComponentModel.IContainer

    'NOTE: The following procedure is required by the Windows Form Designer
    'It can be modified using the Windows Form Designer.  
    'Do not modify it using the code editor.
    <System.Diagnostics.DebuggerStepThrough()> _
    Private Sub InitializeComponent()
        Me.lblName = New System.Windows.Forms.Label
        Me.txtName = New System.Windows.Forms.TextBox
        Me.cboStyle = New System.Windows.Forms.ComboBox
        Me.btnGreet = New System.Windows.Forms.Button
        Me.lstGreetings = New System.Windows.Forms.ListBox
        Me.lblStatus = New System.Windows.Forms.Label
        Me.SuspendLayout()
        '
        'lblName
        '
        Me.lblName.AutoSize = True
        Me.lblName.Location = New System.Drawing.Point(12, 15)
        Me.lblName.Name = "lblName"
        Me.lblName.Size = New System.Drawing.Size(38, 13)
        Me.lblName.TabIndex = 0
        Me.lblName.Text = "Name:"
        '
        'txtName
        '
        Me.txtName.Location = New System.Drawing.Point(56, 12)
        Me.txtName.Name = "txtName"
        Me.txtName.Size = New System.Drawing.Size(140, 20)
        Me.txtName.TabIndex = 1
        '
        'cboStyle
        '
        Me.cboStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList
        Me.cboStyle.Location = New System.Drawing.Point(202, 12)
        Me.cboStyle.Name = "cboStyle"
        Me.cboStyle.Size = New System.Drawing.Size(90, 21)
        Me.cboStyle.TabIndex = 2
        '
        'btnGreet
        '
        Me.btnGreet.Location = New System.Drawing.Point(298, 10)
        Me.btnGreet.Name = "btnGreet"
        Me.btnGreet.Size = New System.Drawing.Size(75, 23)
        Me.btnGreet.TabIndex = 3
        Me.btnGreet.Text = "&Greet"
        Me.btnGreet.UseVisualStyleBackColor = True
        '
        'lstGreetings
        '
        Me.lstGreetings.FormattingEnabled = True
        Me.lstGreetings.Location = New System.Drawing.Point(12, 40)
        Me.lstGreetings.Name = "lstGreetings"
        Me.lstGreetings.Size = New System.Drawing.Size(361, 160)
        Me.lstGreetings.TabIndex = 4
        '
        'lblStatus
        '
        Me.lblStatus.AutoSize = True
        Me.lblStatus.Location = New System.Drawing.Point(12, 208)
        Me.lblStatus.Name = "lblStatus"
        Me.lblStatus.Size = New System.Drawing.Size(0, 13)
        Me.lblStatus.TabIndex = 5
        '
        'MainForm
        '
        Me.AutoScaleDimensions = New System.Drawing.SizeF(6.0!, 13.0!)
        Me.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font
        Me.ClientSize = New System.Drawing.Size(385, 231)
        Me.Controls.Add(Me.lblStatus)
        Me.Controls.Add(Me.lstGreetings)
        Me.Controls.Add(Me.btnGreet)
        Me.Controls.Add(Me.cboStyle)
        Me.Controls.Add(Me.txtName)
        Me.Controls.Add(Me.lblName)
        Me.Name = "MainForm"
        Me.Text = "Hello VB"
        Me.ResumeLayout(False)
        Me.PerformLayout()

    End Sub
    Friend WithEvents lblName As System.Windows.Forms.Label
    Friend WithEvents txtName As System.Windows.Forms.TextBox
    Friend WithEvents cboStyle As System.Windows.Forms.ComboBox
    Friend WithEvents btnGreet As System.Windows.Forms.Button
    Friend WithEvents lstGreetings As System.Windows.Forms.ListBox
    Friend WithEvents lblStatus As System.Windows.Forms.Label

End Class
