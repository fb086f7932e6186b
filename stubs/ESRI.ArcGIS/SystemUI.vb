' Stands in for the ESRI ArcObjects SystemUI library (namespace ESRI.ArcGIS.SystemUI): the command
' contract the host calls on its toolbar buttons.
Imports System.Runtime.InteropServices

Namespace ESRI.ArcGIS.SystemUI

    <ComImport, Guid("47CF6D16-E8AB-4AF3-938A-6A6509C40F81"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ICommand
        ReadOnly Property Name As String
        ReadOnly Property Caption As String
        ReadOnly Property Category As String
        ReadOnly Property Tooltip As String
        ReadOnly Property Message As String
        ReadOnly Property Enabled As Boolean
        ReadOnly Property Checked As Boolean
        Sub OnCreate(hook As Object)
        Sub OnClick()
    End Interface

End Namespace
