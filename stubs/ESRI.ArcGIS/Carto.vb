' Stands in for the ESRI ArcObjects Carto library (namespace ESRI.ArcGIS.Carto): the map and its view,
' layers, layer enumerations, definition queries and the server layer factories. MapClass and
' FeatureLayerClass are the host's map and layers; nothing is drawn. A server layer is a group of the service's
' layers, which read their fields and features from the service.
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem
Imports ESRI.ArcGIS.Geodatabase
Imports ESRI.ArcGIS.Geometry

Namespace ESRI.ArcGIS.Carto

    <ComImport, Guid("BD178F7C-F34F-4B49-8FF4-9AE3E57E4280"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayer
    End Interface

    <ComImport, Guid("CEEBCD01-A36D-4509-9BD1-318C6AFC51F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnumLayer
        ''' <summary>The next layer, or Nothing past the last one.</summary>
        Function [Next]() As ILayer
        Sub Reset()
    End Interface

    <ComImport, Guid("A34236A0-9EE8-4E9A-98A8-088C6D893FBA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMap
        ''' <summary>The map's layers that implement the interface whose IID is <paramref name="uid"/>'s value (all layers when Nothing).</summary>
        ReadOnly Property Layers(uid As UID, recursive As Boolean) As IEnumLayer
        Sub AddLayer(layer As ILayer)
        ReadOnly Property SpatialReference As ISpatialReference
    End Interface

    <ComImport, Guid("AEC34037-BB49-4006-8D9C-06EE7864D692"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IActiveView
        ReadOnly Property FocusMap As IMap
        Property Extent As IEnvelope
        Sub Refresh()
    End Interface

    <ComImport, Guid("536FE201-5378-4FD1-B2E2-CF7F23D4754E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFeatureLayerDefinition
        Property DefinitionExpression As String
    End Interface

    <ComImport, Guid("6C2BD923-3BD2-42E4-92C1-213B2BCEB394"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGeoFeatureLayer
        ReadOnly Property FeatureClass As IFeatureClass
    End Interface

    <ComImport, Guid("71342555-50A2-4107-82F8-F2DC34151BF4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IGroupLayer
        Property Expanded As Boolean
    End Interface

    <ComImport, Guid("2DCEFB06-7B0C-4C18-B2FD-D7ECA063A865"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILayerFactory
        Function Create(name As IName) As IEnumLayer
    End Interface

    ''' <summary>The host's enumerations, of layers and of server object names, over a list.</summary>
    Friend Class Enumeration
        Implements IEnumLayer, GISClient.IAGSEnumServerObjectName
        Private ReadOnly _items As List(Of Object)
        Private _index As Integer

        Public Sub New(items As IEnumerable(Of Object))
            _items = items.ToList()
        End Sub

        Private Function NextItem() As Object
            If _index >= _items.Count Then Return Nothing
            _index += 1
            Return _items(_index - 1)
        End Function

        Public Function NextLayer() As ILayer Implements IEnumLayer.Next
            Return DirectCast(NextItem(), ILayer)
        End Function

        Public Function NextName() As GISClient.IAGSServerObjectName Implements GISClient.IAGSEnumServerObjectName.Next
            Return DirectCast(NextItem(), GISClient.IAGSServerObjectName)
        End Function

        Public Sub Reset() Implements IEnumLayer.Reset, GISClient.IAGSEnumServerObjectName.Reset
            _index = 0
        End Sub
    End Class

    ''' <summary>The host's map, which is also its data view.</summary>
    Public Class MapClass
        Implements IMap, IActiveView
        Private ReadOnly _layers As New List(Of ILayer)

        ''' <summary>Recursive, a group layer is followed by the layers it holds.</summary>
        Public ReadOnly Property Layers(uid As UID, recursive As Boolean) As IEnumLayer Implements IMap.Layers
            Get
                Dim all = If(recursive, _layers.SelectMany(AddressOf WithSublayers), _layers)
                If uid Is Nothing Then Return New Enumeration(all)
                Dim iid = New Guid(Convert.ToString(uid.Value))
                Return New Enumeration(all.Where(Function(layer) layer.GetType().GetInterfaces().Any(Function(i) i.GUID = iid)))
            End Get
        End Property

        Private Shared Function WithSublayers(layer As ILayer) As IEnumerable(Of ILayer)
            Dim group = TryCast(layer, GroupLayerClass)
            Return If(group Is Nothing, {layer}, {layer}.Concat(group.Layers.SelectMany(AddressOf WithSublayers)))
        End Function

        Public Sub AddLayer(layer As ILayer) Implements IMap.AddLayer
            _layers.Add(layer)
        End Sub

        Public Property SpatialReference As ISpatialReference Implements IMap.SpatialReference

        Public ReadOnly Property FocusMap As IMap Implements IActiveView.FocusMap
            Get
                Return Me
            End Get
        End Property

        Public Property Extent As IEnvelope = New EnvelopeClass() Implements IActiveView.Extent

        ''' <summary>Redraws the view; the stand-in draws nothing.</summary>
        Public Sub Refresh() Implements IActiveView.Refresh
        End Sub
    End Class

    ''' <summary>A layer holding other layers, as a service's layers are added to the map.</summary>
    Friend Class GroupLayerClass
        Implements ILayer, IGroupLayer

        Public Sub New(layers As IEnumerable(Of ILayer))
            Me.Layers = layers.ToList()
        End Sub

        Public ReadOnly Property Layers As List(Of ILayer)
        Public Property Expanded As Boolean Implements IGroupLayer.Expanded
    End Class

    ''' <summary>A layer showing the features of one feature class, filtered by its definition expression.</summary>
    Public Class FeatureLayerClass
        Implements ILayer, IFeatureLayerDefinition, IGeoFeatureLayer, ITableFields, IDataset

        Public Sub New(featureClass As IFeatureClass)
            Me.FeatureClass = featureClass
        End Sub

        Public Property DefinitionExpression As String = String.Empty Implements IFeatureLayerDefinition.DefinitionExpression
        Public ReadOnly Property FeatureClass As IFeatureClass Implements IGeoFeatureLayer.FeatureClass

        Public ReadOnly Property Workspace As IWorkspace Implements IDataset.Workspace
            Get
                Return TryCast(FeatureClass, IDataset)?.Workspace
            End Get
        End Property

        Public ReadOnly Property FieldCount As Integer Implements ITableFields.FieldCount
            Get
                Return If(TryCast(FeatureClass, ITableFields)?.FieldCount, 0)
            End Get
        End Property

        Public ReadOnly Property Field(index As Integer) As IField Implements ITableFields.Field
            Get
                Return DirectCast(FeatureClass, ITableFields).Field(index)
            End Get
        End Property
    End Class

    ''' <summary>Makes the layer of a server object: a group of the service's layers, whose workspace path is the server object's URL.</summary>
    Public Class FeatureServerLayerFactoryClass
        Implements ILayerFactory
        Public Function Create(name As IName) As IEnumLayer Implements ILayerFactory.Create
            Return ServerLayers.Create(name)
        End Function
    End Class

    ''' <summary>Makes the layer of a server object: a group of the service's layers, whose workspace path is the server object's URL.</summary>
    Public Class MapServerLayerFactoryClass
        Implements ILayerFactory
        Public Function Create(name As IName) As IEnumLayer Implements ILayerFactory.Create
            Return ServerLayers.Create(name)
        End Function
    End Class

    Friend Module ServerLayers
        Function Create(name As IName) As IEnumLayer
            Dim url = DirectCast(name, GISClient.IAGSServerObjectName).URL
            Dim layers = GISClient.ArcGisRest.Read(url)("layers").Select(
                Function(layer) DirectCast(New FeatureLayerClass(New ServiceFeatureClass(url, layer.Value(Of Integer)("id"))), ILayer))
            Return New Enumeration({New GroupLayerClass(layers)})
        End Function
    End Module

End Namespace
