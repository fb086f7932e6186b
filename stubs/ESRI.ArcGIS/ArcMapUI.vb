' Stands in for the ESRI ArcObjects ArcMapUI library (namespace ESRI.ArcGIS.ArcMapUI): the host's map
' document, whose active view is its one map.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.Carto
Imports ESRI.ArcGIS.Framework

Namespace ESRI.ArcGIS.ArcMapUI

    <ComImport, Guid("EB457B1B-7A56-40D8-B77D-836D1EFE5C48"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IMxDocument
        ReadOnly Property ActiveView As IActiveView
    End Interface

    Public Class MxDocumentClass
        Implements IDocument, IMxDocument
        Private ReadOnly _commandBars As New CommandBarsClass()
        Private ReadOnly _map As New MapClass()

        Public ReadOnly Property CommandBars As ICommandBars Implements IDocument.CommandBars
            Get
                Return _commandBars
            End Get
        End Property

        Public ReadOnly Property ActiveView As IActiveView Implements IMxDocument.ActiveView
            Get
                Return _map
            End Get
        End Property
    End Class

End Namespace
