' Stands in for the ESRI ArcObjects System library (namespace ESRI.ArcGIS.esriSystem): the extension
' contract, UIDs, names, clones, property sets, and the host's status bar with its progress bar and
' progress animation.
Imports System.Collections.Generic
Imports System.Runtime.InteropServices

Namespace ESRI.ArcGIS.esriSystem

    <ComImport, Guid("30BC6C3F-A6E1-4DC6-A535-B775D714FDD7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IExtension
        ReadOnly Property Name As String
        Sub Startup(ByRef initializationData As Object)
        Sub Shutdown()
    End Interface

    <ComImport, Guid("43E38861-0346-49C3-B6F8-34F41246E5A8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface UID
        Property Value As Object
    End Interface

    Public Class UIDClass
        Implements UID
        Public Property Value As Object Implements UID.Value
    End Class

    ''' <summary>Marks objects that name another object (e.g. a server object) without opening it.</summary>
    <ComImport, Guid("5E69F885-63CB-47B5-B59B-0970AE26272C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IName
    End Interface

    <ComImport, Guid("5AB35FCA-108A-49FA-83C9-7E2107C989A1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IClone
        Function Clone() As IClone
    End Interface

    <ComImport, Guid("5C2942AE-9FF2-48DB-A023-C2FFB863F65C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertySet
        Sub SetProperty(name As String, value As Object)
        Function GetProperty(name As String) As Object
    End Interface

    ''' <summary>Property names ignore case; an unset name reads as Nothing.</summary>
    Public Class PropertySetClass
        Implements IPropertySet
        Private ReadOnly _properties As New Dictionary(Of String, Object)(StringComparer.OrdinalIgnoreCase)

        Public Sub SetProperty(name As String, value As Object) Implements IPropertySet.SetProperty
            _properties(name) = value
        End Sub

        Public Function GetProperty(name As String) As Object Implements IPropertySet.GetProperty
            Dim value As Object = Nothing
            _properties.TryGetValue(name, value)
            Return value
        End Function
    End Class

    <ComImport, Guid("9B0200DE-7D97-41EA-863B-C92942D2ADCB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IStepProgressor
        ''' <summary>
        ''' This stub's progressor has no StepValue or Step member, which the ArcObjects interface
        ''' provides for moving the bar by a fixed step.
        ''' </summary>
        Property MinRange As Integer
        Property MaxRange As Integer
        Property Position As Integer
        Sub Hide()
    End Interface

    <ComImport, Guid("D16E9B3B-A21A-459A-B265-0E46478A9E65"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IAnimationProgressor
        Sub Show()
        Sub Hide()
    End Interface

    <ComImport, Guid("E58D01E1-CB9A-4974-B48A-2F6FF25C6F84"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IStatusBar
        ''' <summary>The text shown in status bar pane <paramref name="pane"/> (0 is the main message pane).</summary>
        Property Message(pane As Integer) As String
        ''' <summary>
        ''' The step value and the one-panel flag are ignored in this stub, whereas in ArcObjects
        ''' the step value sets how far each step moves the bar.
        ''' </summary>
        Sub ShowProgressBar(message As String, min As Integer, max As Integer, stepValue As Integer, onePanel As Boolean)
        ReadOnly Property ProgressBar As IStepProgressor
        ReadOnly Property ProgressAnimation As IAnimationProgressor
        Sub PlayProgressAnimation(playAnimation As Boolean)
    End Interface

    ''' <summary>The host's status bar: keeps each pane's text and the progress state; nothing is drawn.</summary>
    Public Class StatusBarClass
        Implements IStatusBar
        Private ReadOnly _messages As New Dictionary(Of Integer, String)
        Private ReadOnly _progressBar As New StepProgressorClass()
        Private ReadOnly _progressAnimation As New AnimationProgressorClass()

        Public Property Message(pane As Integer) As String Implements IStatusBar.Message
            Get
                Dim text As String = Nothing
                _messages.TryGetValue(pane, text)
                Return text
            End Get
            Set(value As String)
                _messages(pane) = value
            End Set
        End Property

        Public Sub ShowProgressBar(message As String, min As Integer, max As Integer, stepValue As Integer, onePanel As Boolean) Implements IStatusBar.ShowProgressBar
            Me.Message(0) = message
            _progressBar.MinRange = min
            _progressBar.MaxRange = max
            _progressBar.Position = min
        End Sub

        Public ReadOnly Property ProgressBar As IStepProgressor Implements IStatusBar.ProgressBar
            Get
                Return _progressBar
            End Get
        End Property

        Public ReadOnly Property ProgressAnimation As IAnimationProgressor Implements IStatusBar.ProgressAnimation
            Get
                Return _progressAnimation
            End Get
        End Property

        ''' <summary>
        ''' This stub ignores the flag, whereas ArcObjects starts or stops the status bar's progress
        ''' animation with it.
        ''' </summary>
        Public Sub PlayProgressAnimation(playAnimation As Boolean) Implements IStatusBar.PlayProgressAnimation
        End Sub
    End Class

    Public Class StepProgressorClass
        Implements IStepProgressor
        ' The HRESULT the host gives for a position outside the present range.
        Private Const OutOfPresentRange As Integer = &H8002000A
        Private _position As Integer

        Public Property MinRange As Integer Implements IStepProgressor.MinRange
        Public Property MaxRange As Integer Implements IStepProgressor.MaxRange

        Public Property Position As Integer Implements IStepProgressor.Position
            Get
                Return _position
            End Get
            Set(value As Integer)
                If value < MinRange OrElse value > MaxRange Then Throw New COMException("Out of present range.", OutOfPresentRange)
                _position = value
            End Set
        End Property

        ''' <summary>
        ''' This stub leaves the body empty, whereas in ArcObjects the call hides the progress bar
        ''' from the status bar.
        ''' </summary>
        Public Sub Hide() Implements IStepProgressor.Hide
        End Sub
    End Class

    ''' <summary>Nothing is drawn, so showing and hiding change nothing.</summary>
    Public Class AnimationProgressorClass
        Implements IAnimationProgressor

        Public Sub Show() Implements IAnimationProgressor.Show
        End Sub

        Public Sub Hide() Implements IAnimationProgressor.Hide
        End Sub
    End Class

End Namespace
