' Stands in for the ESRI ArcObjects GISClient library (namespace ESRI.ArcGIS.GISClient): connections to an
' ArcGIS Server catalog and the names of its server objects. Callers create the connection factory by its
' ProgID, esriGISClient.AGSServerConnectionFactory; the server is asked over its REST API.
Imports System.Linq
Imports System.Net
Imports System.Runtime.InteropServices
Imports System.Text
Imports ESRI.ArcGIS.esriSystem
Imports Newtonsoft.Json.Linq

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

    ''' <summary>
    ''' The host's ArcGIS Server connection factory, created by its ProgID (on Windows registered for COM as ArcGIS
    ''' registers ArcObjects, e.g. regasm /codebase ESRI.ArcGIS.dll): opens the services catalog at the "URL" property.
    ''' </summary>
    <ComVisible(True), Guid("0D6A52C4-3C5B-4E0B-9F1E-7A2B9C41D8E5"), ProgId("esriGISClient.AGSServerConnectionFactory"), ClassInterface(ClassInterfaceType.None)>
    Public Class AGSServerConnectionFactoryClass
        Implements IAGSServerConnectionFactory3
        Public Function Open(connectionProperties As IPropertySet, hWnd As Integer) As IAGSServerConnection Implements IAGSServerConnectionFactory3.Open
            Return New AGSServerConnection(Convert.ToString(connectionProperties.GetProperty("URL")).TrimEnd("/"c))
        End Function
    End Class

    ''' <summary>A connection to a services catalog: its server object names are the services the catalog lists.</summary>
    Friend Class AGSServerConnection
        Implements IAGSServerConnection
        Private ReadOnly _catalogUrl As String

        Public Sub New(catalogUrl As String)
            _catalogUrl = catalogUrl
        End Sub

        Public ReadOnly Property ServerObjectNames As IAGSEnumServerObjectName Implements IAGSServerConnection.ServerObjectNames
            Get
                Return New Carto.Enumeration(ArcGisRest.Read(_catalogUrl)("services").Select(
                    Function(service) New AGSServerObjectName(_catalogUrl, service.Value(Of String)("name"), service.Value(Of String)("type"))))
            End Get
        End Property
    End Class

    Friend Class AGSServerObjectName
        Implements IAGSServerObjectName

        Public Sub New(catalogUrl As String, name As String, type As String)
            Me.Name = name
            Me.Type = type
            URL = catalogUrl & "/" & name & "/" & type
        End Sub

        Public ReadOnly Property Name As String Implements IAGSServerObjectName.Name
        Public ReadOnly Property [Type] As String Implements IAGSServerObjectName.Type
        Public ReadOnly Property URL As String Implements IAGSServerObjectName.URL
    End Class

    ''' <summary>Reads an ArcGIS Server REST resource as JSON; its {"error":...} answer throws a COMException, as ArcObjects reports a server's errors.</summary>
    Friend Module ArcGisRest
        Function Read(url As String, Optional query As String = "") As JObject
            Using client As New WebClient() With {.Encoding = Encoding.UTF8}
                Dim answer = JObject.Parse(client.DownloadString(url & "?" & query & "f=json"))
                If answer("error") IsNot Nothing Then Throw New COMException(answer("error").Value(Of String)("message"))
                Return answer
            End Using
        End Function
    End Module

End Namespace
