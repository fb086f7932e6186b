' Stands in for the ESRI ArcObjects Geodatabase library (namespace ESRI.ArcGIS.Geodatabase): feature classes,
' query filters, cursors, fields, datasets and workspaces. MemoryFeatureClass is the host's data: features
' held in memory, searched with a where clause of "Field = 'value'" terms joined by AND.
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.InteropServices
Imports System.Text.RegularExpressions
Imports ESRI.ArcGIS.Geometry

Namespace ESRI.ArcGIS.Geodatabase

    <ComImport, Guid("255446B7-B7AE-43A3-B3C2-62C7909045D4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IQueryFilter
        Property WhereClause As String
    End Interface

    Public Class QueryFilterClass
        Implements IQueryFilter
        Public Property WhereClause As String Implements IQueryFilter.WhereClause
    End Class

    <ComImport, Guid("5DA54E73-D38A-407D-A6C9-7A4FDA7E15FB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeature
        ReadOnly Property Extent As IEnvelope
    End Interface

    <ComImport, Guid("50E21EDF-A87F-40F2-8777-0BB8ABA56DE0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureCursor
        ''' <summary>The next feature, or Nothing past the last one.</summary>
        Function NextFeature() As IFeature
    End Interface

    <ComImport, Guid("8A2F0CBE-7030-430E-B62D-395BC5E4F175"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureClass
        Function Search(filter As IQueryFilter, recycling As Boolean) As IFeatureCursor
    End Interface

    <ComImport, Guid("8410491F-FA23-42B7-BFBB-96FE99CE9384"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IField
        ReadOnly Property Name As String
    End Interface

    <ComImport, Guid("35B94D58-3E49-4E60-96E9-51B3BCEDE594"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITableFields
        ReadOnly Property FieldCount As Integer
        ReadOnly Property Field(index As Integer) As IField
    End Interface

    <ComImport, Guid("C4122FE1-655C-426E-AB7A-72C0D09D07FC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IWorkspace
        ReadOnly Property PathName As String
    End Interface

    <ComImport, Guid("0348A5E4-65F3-4C52-8A7C-F3AEA280B066"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataset
        ReadOnly Property Workspace As IWorkspace
    End Interface

    Friend Class Field
        Implements IField
        Public Sub New(name As String)
            Me.Name = name
        End Sub
        Public ReadOnly Property Name As String Implements IField.Name
    End Class

    Friend Class Workspace
        Implements IWorkspace
        Public Sub New(pathName As String)
            Me.PathName = pathName
        End Sub
        Public ReadOnly Property PathName As String Implements IWorkspace.PathName
    End Class

    Friend Class Feature
        Implements IFeature
        Public Sub New(extent As IEnvelope, values As Object())
            Me.Extent = extent
            Me.Values = values
        End Sub
        Public ReadOnly Property Extent As IEnvelope Implements IFeature.Extent
        Public ReadOnly Property Values As Object()
    End Class

    Friend Class FeatureCursor
        Implements IFeatureCursor
        Private ReadOnly _features As IEnumerator(Of IFeature)
        Public Sub New(features As IEnumerable(Of IFeature))
            _features = features.GetEnumerator()
        End Sub
        Public Function NextFeature() As IFeature Implements IFeatureCursor.NextFeature
            Return If(_features.MoveNext(), _features.Current, Nothing)
        End Function
    End Class

    ''' <summary>A feature class of the host's map: its workspace path (for a feature service, the service URL), field names and features.</summary>
    Public Class MemoryFeatureClass
        Implements IFeatureClass, ITableFields, IDataset
        Private Shared ReadOnly Term As New Regex("\A\s*(?<field>\w+)\s*=\s*'(?<value>[^']*)'\s*\z")
        Private ReadOnly _fields As List(Of String)
        Private ReadOnly _features As New List(Of Feature)

        Public Sub New(workspacePathName As String, ParamArray fieldNames As String())
            Workspace = New Workspace(workspacePathName)
            _fields = fieldNames.ToList()
        End Sub

        Public ReadOnly Property Workspace As IWorkspace Implements IDataset.Workspace

        ''' <summary>Adds a feature with the given extent and one value per field, in field order.</summary>
        Public Sub AddFeature(extent As IEnvelope, ParamArray values As Object())
            _features.Add(New Feature(extent, values))
        End Sub

        Public ReadOnly Property FieldCount As Integer Implements ITableFields.FieldCount
            Get
                Return _fields.Count
            End Get
        End Property

        Public ReadOnly Property Field(index As Integer) As IField Implements ITableFields.Field
            Get
                Return New Field(_fields(index))
            End Get
        End Property

        ''' <summary>An empty where clause matches every feature; a clause of another form throws a COMException.</summary>
        Public Function Search(filter As IQueryFilter, recycling As Boolean) As IFeatureCursor Implements IFeatureClass.Search
            Dim where = If(filter?.WhereClause, String.Empty)
            Dim tests As New List(Of Func(Of Feature, Boolean))
            If where.Trim().Length > 0 Then
                For Each part In Regex.Split(where, "\s+AND\s+", RegexOptions.IgnoreCase)
                    Dim match = Term.Match(part)
                    If Not match.Success Then Throw New COMException("Invalid where clause: " & where)
                    Dim index = _fields.FindIndex(Function(name) String.Equals(name, match.Groups("field").Value, StringComparison.OrdinalIgnoreCase))
                    If index < 0 Then Throw New COMException("Field not found: " & match.Groups("field").Value)
                    Dim value = match.Groups("value").Value
                    tests.Add(Function(feature) String.Equals(Convert.ToString(feature.Values(index)), value, StringComparison.Ordinal))
                Next
            End If
            Return New FeatureCursor(_features.Where(Function(feature) tests.All(Function(test) test(feature))).Cast(Of IFeature)().ToList())
        End Function
    End Class

End Namespace
