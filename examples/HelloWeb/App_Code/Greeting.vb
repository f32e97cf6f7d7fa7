' Shared by the pages of the site: how a visitor is greeted.

Public Class Greeting
    Private ReadOnly m_name As String

    Public Sub New(ByVal name As String)
        m_name = name.Trim()
    End Sub

    Public ReadOnly Property Name() As String
        Get
            Return m_name
        End Get
    End Property

    ''' <summary>The greeting: by name, or to a stranger when no name was given.</summary>
    Public Function Text() As String
        If m_name.Length = 0 Then
            Return "Hello, stranger!"
        End If
        Return "Hello, " & m_name & "!"
    End Function
End Class
