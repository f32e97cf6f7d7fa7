' Text helpers for greetings, shared by Greeter and MainForm: word counting, shouting, initials
' and a numbered report of greeting records. Separators decides both where CountWords splits words
' and what Shout strips from the end of a text. Describe names the kind of a value, testing types
' in a fixed order. The number helpers parse with a fallback, list primes by trial division,
' compute a 24-bit checksum and measure whole days and leftover hours from FirstDay. No function
' keeps state between calls.
Imports System.IO
Imports System.Text

''' <summary>Small text and number helpers used by the form and the greeter.</summary>
Public Module TextTools

#Region " Constants "

    ''' <summary>
    ''' Hyphens and apostrophes aren't separators, so CountWords counts "well-known" as one word.
    ''' </summary>
    Public Const Separators As String = " ,.;:!?"
    Public ReadOnly FirstDay As Date = #1/1/2000#

#End Region

#Region " Text "

    ''' <summary>Counts the words of a text.</summary>
    Public Function CountWords(ByVal text As String) As Integer
        Dim count As Integer = 0
        Dim inWord As Boolean = False
        ' A word is counted at each change from a separator, or the start, to another character.
        ' "Hello, Ann!" gives 1 at 'H' and 2 at 'A', so the result is 2; empty text gives 0.
        For i As Integer = 0 To text.Length - 1
            Dim isSeparator As Boolean = Separators.IndexOf(text.Chars(i)) >= 0
            If isSeparator Then
                inWord = False
            ElseIf Not inWord Then
                inWord = True
                count += 1
            End If
        Next
        Return count
    End Function

    ''' <summary>The text in capitals, ending with "!!" instead of its punctuation.</summary>
    Public Function Shout(ByVal text As String) As String
        Dim builder As New StringBuilder(text.ToUpperInvariant())
        ' Every trailing separator is removed before "!!" is added, so "HI, ANN." becomes "HI,
        ' ANN!!". An empty text, or one made only of separators, gives just "!!".
        Do While builder.Length > 0 AndAlso Separators.IndexOf(builder.Chars(builder.Length - 1)) >= 0
            builder.Length -= 1
        Loop
        Return builder.Append("!!").ToString()
    End Function

    ''' <summary>The initials of a name: "ada   lovelace" gives "AL".</summary>
    Public Function Initials(ByVal name As String) As String
        ' Consecutive spaces or hyphens produce empty pieces, which are skipped. "jean-luc
        ' picard" gives "JLP".
        Dim words() As String = name.Split(New Char() {" "c, "-"c})
        Dim result As String = ""
        For Each word As String In words
            If word.Length = 0 Then
                Continue For
            End If
            result &= Char.ToUpperInvariant(word.Chars(0))
        Next
        Return result
    End Function

    ''' <summary>The greetings as a numbered list, one a line.</summary>
    Public Function Report(ByVal records() As GreetingRecord) As String
        Using writer As New StringWriter()
            Dim index As Integer = 0
            While index < records.Length
                With records(index)
                    ' The number is right-aligned in three characters and only the date part of
                    ' Time is shown, so the first line looks like "  1. Hello, Ann! (" followed by
                    ' the date.
                    writer.WriteLine("{0,3}. {1} ({2:yyyy-MM-dd})", index + 1, .Text, .Time)
                End With
                index += 1
            End While
            Return writer.ToString()
        End Using
    End Function

    ''' <summary>Says what kind of value it is given.</summary>
    Public Function Describe(ByVal value As Object) As String
        If value Is Nothing Then
            Return "nothing"
        ElseIf TypeOf value Is String Then
            Return "text """ & DirectCast(value, String) & """"
        ElseIf TypeOf value Is GreetingRecord Then
            Dim record As GreetingRecord = CType(value, GreetingRecord)
            Return "greeting for " & record.Name
        ElseIf TypeOf value Is Integer Then
            Dim number As Integer = DirectCast(value, Integer)
            ' Mod keeps the sign of the dividend: -3 Mod 2 is -1 and -4 Mod 2 is 0, so negative
            ' numbers are sorted correctly too.
            If number Mod 2 = 0 Then
                Return "even number " & number.ToString()
            End If
            Return "odd number " & number.ToString()
        End If
        Dim greeter As IGreeter = TryCast(value, IGreeter)
        If greeter IsNot Nothing Then
            Return "greeter (" & greeter.Style.ToString() & ")"
        End If
        Return value.ToString()
    End Function

#End Region

#Region " Numbers "

    ''' <summary>The number in the text, or the fallback when there is none.</summary>
    Public Function ParseOr(ByVal text As String, ByVal fallback As Integer) As Integer
        Dim result As Integer = fallback
        Try
            ' Only format and overflow errors fall back: " 42 " gives 42, while "4x" or
            ' "99999999999" give the fallback. Finally logs the result through Debug.WriteLine,
            ' which writes only in builds with DEBUG defined.
            result = Integer.Parse(text.Trim())
        Catch ex As FormatException
            result = fallback
        Catch ex As OverflowException
            result = fallback
        Finally
            Debug.WriteLine("ParseOr(" & text & ") = " & result.ToString())
        End Try
        Return result
    End Function

    ''' <summary>The first count prime numbers.</summary>
    Public Function Primes(ByVal count As Integer) As Integer()
        ' The array has count elements; when count is 0 the loop below ends at once and an empty
        ' array is returned.
        Dim found(count - 1) As Integer
        Dim n As Integer = 0
        Dim candidate As Integer = 2
        Do Until n = count
            Dim isPrime As Boolean = True
            For Each p As Integer In found
                ' Unfilled slots are 0 and mark the end of the primes found so far; testing stops
                ' once p*p exceeds the candidate. For 9, p=2 leaves a remainder, then p=3 divides
                ' it, so 9 is rejected.
                If p = 0 OrElse p * p > candidate Then
                    Exit For
                End If
                If candidate Mod p = 0 Then
                    isPrime = False
                    Exit For
                End If
            Next
            If isPrime Then
                found(n) = candidate
                n += 1
            End If
            candidate += 1
        Loop
        Return found
    End Function

    ''' <summary>A small checksum of a text (shifts, Xor, And).</summary>
    Public Function Checksum(ByVal text As String) As Integer
        Dim sum As Integer = 17
        Dim i As Integer = 0
        Do
            If i >= text.Length Then
                Exit Do
            End If
            ' Masking to 24 bits keeps the sum between 0 and 16777215. For "A": 17<<5 = 544, 544
            ' Xor 65 = 609. An empty text returns 17.
            sum = ((sum << 5) Xor AscW(text.Chars(i))) And &HFFFFFF
            i += 1
        Loop
        Return sum
    End Function

    ''' <summary>Whole days from FirstDay to the given day, and the rest in hours.</summary>
    Public Sub DaysSince(ByVal day As Date, ByRef days As Integer, ByRef hours As Double)
        ' Days before FirstDay give zero for both values rather than negative numbers.
        If day < FirstDay Then
            days = 0
            hours = 0
            Exit Sub
        End If
        Dim span As TimeSpan = day - FirstDay
        days = span.Days
        ' hours is what remains after the whole days. A day 2 days and 6 hours after FirstDay
        ' gives days 2 and hours 54 - 48 = 6.
        hours = span.TotalHours - days * 24.0
    End Sub

#End Region

End Module
