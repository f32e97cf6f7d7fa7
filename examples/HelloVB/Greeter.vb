' Greetings: how they are worded, the record of one greeting, and the greeter that makes them.

''' <summary>How a greeting is worded.</summary>
Public Enum GreetingStyle
    Friendly = 0
    Formal = 1
    Shouting = 2
End Enum

''' <summary>Anything that can greet someone.</summary>
Public Interface IGreeter
    Property Style() As GreetingStyle
    Function Greet(ByVal name As String) As GreetingRecord
    Event Greeted As EventHandler(Of GreetedEventArgs)
End Interface

''' <summary>One greeting: who was greeted, with which words, and when.</summary>
Public Structure GreetingRecord
    Public Name As String
    Public Text As String
    Public Time As Date

    Public Sub New(ByVal name As String, ByVal text As String, ByVal time As Date)
        Me.Name = name
        Me.Text = text
        Me.Time = time
    End Sub

    Public Overrides Function ToString() As String
        Return Name & ": " & Text
    End Function
End Structure

''' <summary>The data of the Greeted event.</summary>
Public Class GreetedEventArgs
    Inherits EventArgs

    Private ReadOnly m_record As GreetingRecord

    Public Sub New(ByVal record As GreetingRecord)
        m_record = record
    End Sub

    Public ReadOnly Property Record() As GreetingRecord
        Get
            Return m_record
        End Get
    End Property
End Class

''' <summary>Greets people and remembers the last greetings.</summary>
Public Class Greeter
    Implements IGreeter

#Region " Fields "

    ''' <summary>
    ''' Greet keeps at most this many records; once the history is full, each new greeting drops the
    ''' oldest one.
    ''' </summary>
    Public Const MaxHistory As Integer = 10

    Private ReadOnly m_salutation As String
    Private m_style As GreetingStyle = GreetingStyle.Friendly
    ''' <summary>
    ''' An upper bound of -1 makes an empty array of length 0, so History returns an empty array
    ''' rather than Nothing before the first greeting; Greet grows it by one per call until
    ''' MaxHistory.
    ''' </summary>
    Private m_history(-1) As GreetingRecord
    ''' <summary>
    ''' Greet and History both lock on this, so a reader never sees the array while Greet is
    ''' shifting, resizing or filling it.
    ''' </summary>
    Private ReadOnly m_lock As New Object()

#End Region

    Public Event Greeted As EventHandler(Of GreetedEventArgs) Implements IGreeter.Greeted

#Region " Constructors "

    Public Sub New()
        Me.New("Hello")
    End Sub

    Public Sub New(ByVal salutation As String)
        ' Only Nothing and the empty string are refused; a salutation of spaces is kept as it is.
        If salutation Is Nothing OrElse salutation.Length = 0 Then
            Throw New ArgumentException("A greeter needs a salutation.", "salutation")
        End If
        m_salutation = salutation
    End Sub

#End Region

#Region " Properties "

    Public Property Style() As GreetingStyle Implements IGreeter.Style
        Get
            Return m_style
        End Get
        Set(ByVal value As GreetingStyle)
            m_style = value
        End Set
    End Property

    Public ReadOnly Property Salutation() As String
        Get
            Return m_salutation
        End Get
    End Property

    ''' <summary>The last greetings, the oldest first.</summary>
    Public ReadOnly Property History() As GreetingRecord()
        Get
            SyncLock m_lock
                ' Callers get a copy, so CountFor, Report or any other caller can't change the
                ' stored history through the returned array.
                Return CType(m_history.Clone(), GreetingRecord())
            End SyncLock
        End Get
    End Property

#End Region

    ''' <summary>Greets someone in the current style, remembers it and raises Greeted.</summary>
    Public Function Greet(ByVal name As String) As GreetingRecord Implements IGreeter.Greet
        Dim text As String
        ' Formal ignores the salutation. With "Hello" and name "Ann", Friendly gives "Hello,
        ' Ann!", and Shouting passes "Hello, Ann" to Shout, which gives "HELLO, ANN!!".
        Select Case m_style
            Case GreetingStyle.Formal
                text = "Good day, " & name & "."
            Case GreetingStyle.Shouting
                text = TextTools.Shout(m_salutation & ", " & name)
            Case Else
                text = m_salutation & ", " & name & "!"
        End Select

        Dim record As New GreetingRecord(name, text, DateTime.Now)
        SyncLock m_lock
            ' When full, elements 1 to 9 move down to 0 to 8 and the last slot is overwritten
            ' below. Otherwise ReDim Preserve with the old length as the new upper bound adds one
            ' slot: length 3 becomes 4, and the record goes to index 3.
            If m_history.Length >= MaxHistory Then
                Array.Copy(m_history, 1, m_history, 0, m_history.Length - 1)
            Else
                ReDim Preserve m_history(m_history.Length)
            End If
            m_history(m_history.Length - 1) = record
        End SyncLock

        ' The event is raised after the lock is released and the history is updated, so a handler
        ' that reads History already sees this record.
        RaiseEvent Greeted(Me, New GreetedEventArgs(record))
        Return record
    End Function

    ''' <summary>How many of the remembered greetings were for the given name.</summary>
    Public Function CountFor(ByVal name As String) As Integer
        Dim count As Integer = 0
        ' CountFor reads a snapshot copy and compares names ordinally, ignoring case, so "ann"
        ' matches "ANN". Only the last MaxHistory greetings can be counted.
        For Each record As GreetingRecord In History
            If String.Equals(record.Name, name, StringComparison.OrdinalIgnoreCase) Then
                count += 1
            End If
        Next
        Return count
    End Function
End Class
