' Stands in for the ESRI ArcObjects Framework library (namespace ESRI.ArcGIS.Framework): the host
' application, its document's command bars and its dockable windows. ApplicationClass is the host
' (ArcMap): a status bar, one map document, and the dockable windows of the loaded assemblies; no window
' is drawn.
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.ArcMapUI
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.Framework

    <ComImport, Guid("9B3F8C42-D38A-4244-AE3B-B1F3CB5319B0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICommandItem
        ''' <summary>Redraws the command's button with its current caption, tooltip and bitmap.</summary>
        Sub Refresh()
    End Interface

    <ComImport, Guid("0E5370A6-78E0-4923-9596-90DDD0B86A3F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICommandBars
        Function Find(identifier As Object, noRecurse As Boolean, noCreate As Boolean) As ICommandItem
    End Interface

    <ComImport, Guid("99AE0010-5B99-4B26-A561-44AECABBDAC3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDocument
        ReadOnly Property CommandBars As ICommandBars
    End Interface

    <ComImport, Guid("1C8C8F2C-6CC3-4178-B0B3-4BA7AC872F09"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IApplication
        ReadOnly Property hWnd As Integer
        ReadOnly Property StatusBar As IStatusBar
        ReadOnly Property Document As IDocument
    End Interface

    <ComImport, Guid("C6779CE5-186C-4624-B8F4-67E16AD45DDC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDockableWindow
        Sub Show(show As Boolean)
        Function IsVisible() As Boolean
    End Interface

    <ComImport, Guid("9E055654-F049-4221-B919-950917308829"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDockableWindowManager
        ''' <summary>The dockable window whose definition class has the CLSID in <paramref name="dockWindowID"/>, or Nothing.</summary>
        Function GetDockableWindow(dockWindowID As UID) As IDockableWindow
    End Interface

    ''' <summary>Implemented by an add-in's dockable window class; the host creates it once and hands it the application.</summary>
    <ComImport, Guid("9BF63510-0D08-4D9D-84E4-C7C06121301C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDockableWindowDef
        ReadOnly Property Name As String
        ReadOnly Property Caption As String
        ReadOnly Property ChildHWND As Integer
        Sub OnCreate(hook As Object)
        Sub OnDestroy()
    End Interface

    Friend Class CommandItem
        Implements ICommandItem
        Public Sub Refresh() Implements ICommandItem.Refresh
            ' No toolbar is drawn here, so there is nothing to redraw.
        End Sub
    End Class

    ''' <summary>The host's toolbars; every command identifier finds its button.</summary>
    Public Class CommandBarsClass
        Implements ICommandBars
        Private ReadOnly _items As New Dictionary(Of String, ICommandItem)(StringComparer.OrdinalIgnoreCase)

        Public Function Find(identifier As Object, noRecurse As Boolean, noCreate As Boolean) As ICommandItem Implements ICommandBars.Find
            Dim key = Convert.ToString(If(TryCast(identifier, UID)?.Value, identifier))
            Dim item As ICommandItem = Nothing
            If Not _items.TryGetValue(key, item) Then
                item = New CommandItem()
                _items(key) = item
            End If
            Return item
        End Function
    End Class

    Friend Class DockableWindow
        Implements IDockableWindow
        Private _visible As Boolean

        Public Sub Show(show As Boolean) Implements IDockableWindow.Show
            _visible = show
        End Sub

        Public Function IsVisible() As Boolean Implements IDockableWindow.IsVisible
            Return _visible
        End Function
    End Class

    Public Class ApplicationClass
        Implements IApplication, IDockableWindowManager
        Private ReadOnly _statusBar As New StatusBarClass()
        Private ReadOnly _document As New MxDocumentClass()
        Private ReadOnly _dockableWindows As New Dictionary(Of Guid, IDockableWindow)

        ''' <summary>No native window exists here, so the handle is 0.</summary>
        Public ReadOnly Property hWnd As Integer Implements IApplication.hWnd
            Get
                Return 0
            End Get
        End Property

        Public ReadOnly Property StatusBar As IStatusBar Implements IApplication.StatusBar
            Get
                Return _statusBar
            End Get
        End Property

        Public ReadOnly Property Document As IDocument Implements IApplication.Document
            Get
                Return _document
            End Get
        End Property

        ''' <summary>Creates the definition class on first request (found among the loaded assemblies by its GUID) and calls its OnCreate with this application.</summary>
        Public Function GetDockableWindow(dockWindowID As UID) As IDockableWindow Implements IDockableWindowManager.GetDockableWindow
            Dim clsid = New Guid(Convert.ToString(dockWindowID.Value))
            Dim window As IDockableWindow = Nothing
            If _dockableWindows.TryGetValue(clsid, window) Then Return window

            Dim definitionType = AppDomain.CurrentDomain.GetAssemblies().
                Where(Function(assembly) Not assembly.IsDynamic).
                SelectMany(Function(assembly) ExportedTypes(assembly)).
                FirstOrDefault(Function(type) type.GUID = clsid AndAlso Not type.IsAbstract AndAlso GetType(IDockableWindowDef).IsAssignableFrom(type))
            If definitionType Is Nothing Then Return Nothing

            Dim definition = DirectCast(Activator.CreateInstance(definitionType), IDockableWindowDef)
            definition.OnCreate(Me)
            window = New DockableWindow()
            _dockableWindows(clsid) = window
            Return window
        End Function

        Private Shared Function ExportedTypes(assembly As Reflection.Assembly) As IEnumerable(Of Type)
            Try
                Return assembly.GetExportedTypes()
            Catch ex As Exception When TypeOf ex Is Reflection.ReflectionTypeLoadException OrElse TypeOf ex Is IO.FileNotFoundException OrElse TypeOf ex Is NotSupportedException
                Return Enumerable.Empty(Of Type)()
            End Try
        End Function
    End Class

End Namespace
