' Stands in for the ESRI ArcObjects GISClient library (namespace ESRI.ArcGIS.GISClient): connections to an
' ArcGIS Server catalog and the names of its server objects. The stand-in holds no connection factory:
' callers create it by its ProgID, which only a registered ArcGIS install answers.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.GISClient

    <ComImport, Guid("5F600D89-952C-4E80-9610-67669FF5C170"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IAGSServerObjectName
        Inherits IName
        ReadOnly Property Name As String
        ReadOnly Property [Type] As String
        ReadOnly Property URL As String
    End Interface

    <ComImport, Guid("8E9DFB95-C7DD-48F9-A70D-69572A5E27B0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IAGSEnumServerObjectName
        ''' <summary>The next server object name, or Nothing past the last one.</summary>
        Function [Next]() As IAGSServerObjectName
        Sub Reset()
    End Interface

    <ComImport, Guid("5C12CDE8-FD8B-4A54-A951-0D04141729DD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IAGSServerConnection
        ReadOnly Property ServerObjectNames As IAGSEnumServerObjectName
    End Interface

    <ComImport, Guid("288933B1-E7A1-4264-B52C-60497E02F049"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IAGSServerConnectionFactory3
        Function Open(connectionProperties As IPropertySet, hWnd As Integer) As IAGSServerConnection
    End Interface

End Namespace
