' Stands in for the ESRI ArcObjects Geodatabase library (namespace ESRI.ArcGIS.Geodatabase): feature classes,
' query filters, cursors, fields, datasets and workspaces. A service layer's feature class reads its features
' from the ArcGIS Server service, which applies the where clause.
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.Geometry
Imports ESRI.ArcGIS.GISClient
Imports Newtonsoft.Json.Linq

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
        Public Sub New(extent As IEnvelope)
            Me.Extent = extent
        End Sub
        Public ReadOnly Property Extent As IEnvelope Implements IFeature.Extent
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

    ''' <summary>
    ''' A layer of a feature (or map) service: its fields are read from the layer's description, its features
    ''' queried from the service on each search with the filter's where clause (1=1 when empty), page by page.
    ''' </summary>
    Friend Class ServiceFeatureClass
        Implements IFeatureClass, ITableFields, IDataset
        Private ReadOnly _layerUrl As String
        Private ReadOnly _fields As List(Of String)

        Public Sub New(serviceUrl As String, layerId As Integer)
            Workspace = New Workspace(serviceUrl)
            _layerUrl = serviceUrl & "/" & layerId
            _fields = ArcGisRest.Read(_layerUrl)("fields").Select(Function(field) field.Value(Of String)("name")).ToList()
        End Sub

        Public ReadOnly Property Workspace As IWorkspace Implements IDataset.Workspace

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

        ''' <summary>
        ''' The recycling argument is ignored, so each NextFeature gives a separate Feature object,
        ''' unlike ArcObjects, where a recycling cursor reuses one feature object and overwrites it
        ''' on every call.
        ''' </summary>
        Public Function Search(filter As IQueryFilter, recycling As Boolean) As IFeatureCursor Implements IFeatureClass.Search
            Dim where = If(String.IsNullOrWhiteSpace(filter?.WhereClause), "1=1", filter.WhereClause)
            Dim features As New List(Of IFeature)
            Dim page As JObject
            ' Every page is downloaded here, before the cursor is returned, so Search itself does
            ' all the server requests, unlike an ArcObjects feature cursor, which fetches rows as
            ' NextFeature asks for them.
            Do
                page = ArcGisRest.Read(_layerUrl & "/query", "where=" & Uri.EscapeDataString(where) & "&resultOffset=" & features.Count & "&")
                features.AddRange(page("features").Select(Function(feature) New Feature(Extent(feature.Value(Of JObject)("geometry")))))
            Loop While page.Value(Of Boolean?)("exceededTransferLimit").GetValueOrDefault()
            Return New FeatureCursor(features)
        End Function

        ''' <summary>The envelope of a geometry's points (its x and y, or the coordinates of its paths, rings or points); empty without one.</summary>
        Private Shared Function Extent(geometry As JObject) As IEnvelope
            Dim envelope As New EnvelopeClass()
            If geometry Is Nothing Then Return envelope
            Dim points As IEnumerable(Of JToken()) = If(geometry("x") IsNot Nothing,
                {New JToken() {geometry("x"), geometry("y")}},
                geometry.Descendants().OfType(Of JArray)().Where(Function(a) a.Count >= 2 AndAlso a(0).Type <> JTokenType.Array).Select(Function(a) New JToken() {a(0), a(1)}))
            For Each point In points
                Dim x = point(0).ToObject(Of Double)(), y = point(1).ToObject(Of Double)()
                envelope.Union(New EnvelopeClass() With {.XMin = x, .YMin = y, .XMax = x, .YMax = y})
            Next
            Return envelope
        End Function
    End Class

End Namespace
