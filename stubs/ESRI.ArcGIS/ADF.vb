' Stands in for the ESRI ArcObjects ADF assemblies (namespaces ESRI.ArcGIS.ADF, .ADF.BaseClasses and
' .ADF.CATIDs): the command base class, the COM object releaser and the component category registration.
' The category ids are the stand-in's own.
Imports System.Collections.Generic
Imports System.Runtime.InteropServices
Imports Microsoft.Win32
Imports ESRI.ArcGIS.SystemUI

Namespace ESRI.ArcGIS.ADF

    ''' <summary>Releases the COM objects it manages when disposed; managed objects need no release.</summary>
    Public Class ComReleaser
        Implements IDisposable
        Private ReadOnly _objects As New List(Of Object)

        Public Sub ManageLifetime(o As Object)
            _objects.Add(o)
        End Sub

        Public Sub Dispose() Implements IDisposable.Dispose
            For Each o In _objects
                If o IsNot Nothing AndAlso Marshal.IsComObject(o) Then Marshal.FinalReleaseComObject(o)
            Next
            _objects.Clear()
        End Sub
    End Class

End Namespace

Namespace ESRI.ArcGIS.ADF.BaseClasses

    ''' <summary>A toolbar command: subclasses set the m_ fields and override OnCreate, OnClick and the state properties.</summary>
    Public MustInherit Class BaseCommand
        Implements ICommand
        Protected m_name As String
        Protected m_caption As String
        Protected m_category As String
        Protected m_toolTip As String
        Protected m_message As String
        Protected m_checked As Boolean
        Protected m_enabled As Boolean = True
        Protected m_bitmap As System.Drawing.Bitmap

        Public Overridable ReadOnly Property Name As String Implements ICommand.Name
            Get
                Return m_name
            End Get
        End Property

        Public Overridable ReadOnly Property Caption As String Implements ICommand.Caption
            Get
                Return m_caption
            End Get
        End Property

        Public Overridable ReadOnly Property Category As String Implements ICommand.Category
            Get
                Return m_category
            End Get
        End Property

        Public Overridable ReadOnly Property Tooltip As String Implements ICommand.Tooltip
            Get
                Return m_toolTip
            End Get
        End Property

        Public Overridable ReadOnly Property Message As String Implements ICommand.Message
            Get
                Return m_message
            End Get
        End Property

        Public Overridable ReadOnly Property Enabled As Boolean Implements ICommand.Enabled
            Get
                Return m_enabled
            End Get
        End Property

        Public Overridable ReadOnly Property Checked As Boolean Implements ICommand.Checked
            Get
                Return m_checked
            End Get
        End Property

        Public MustOverride Sub OnCreate(hook As Object) Implements ICommand.OnCreate

        Public Overridable Sub OnClick() Implements ICommand.OnClick
        End Sub

        ''' <summary>Replaces the button's bitmap; the host shows it once the command's item is refreshed.</summary>
        Protected Sub UpdateBitmap(bitmap As System.Drawing.Bitmap)
            m_bitmap = bitmap
        End Sub
    End Class

End Namespace

Namespace ESRI.ArcGIS.ADF.CATIDs

    ''' <summary>Adds or removes "Implemented Categories\{category}" under a class's registry key, e.g. "HKEY_CLASSES_ROOT\CLSID\{...}".</summary>
    Friend Module ComponentCategory
        Private Const ClassesRoot As String = "HKEY_CLASSES_ROOT\"

        Sub Register(regKey As String, category As Guid)
            Registry.SetValue(regKey & "\Implemented Categories\" & category.ToString("B"), String.Empty, String.Empty)
        End Sub

        Sub Unregister(regKey As String, category As Guid)
            If Not regKey.StartsWith(ClassesRoot, StringComparison.OrdinalIgnoreCase) Then Throw New ArgumentException("Not a HKEY_CLASSES_ROOT key: " & regKey, NameOf(regKey))
            Registry.ClassesRoot.DeleteSubKey(regKey.Substring(ClassesRoot.Length) & "\Implemented Categories\" & category.ToString("B"), False)
        End Sub
    End Module

    ''' <summary>The category of the host's extensions.</summary>
    Public NotInheritable Class MxExtension
        Private Shared ReadOnly Category As New Guid("AE14367B-ADF3-4DB0-B78C-D0AA7E505F7B")
        Public Shared Sub Register(regKey As String)
            ComponentCategory.Register(regKey, Category)
        End Sub
        Public Shared Sub Unregister(regKey As String)
            ComponentCategory.Unregister(regKey, Category)
        End Sub
    End Class

    ''' <summary>The category of the host's toolbar commands.</summary>
    Public NotInheritable Class MxCommands
        Private Shared ReadOnly Category As New Guid("2979A127-F513-4A6E-9148-3804557AC9FC")
        Public Shared Sub Register(regKey As String)
            ComponentCategory.Register(regKey, Category)
        End Sub
        Public Shared Sub Unregister(regKey As String)
            ComponentCategory.Unregister(regKey, Category)
        End Sub
    End Class

    ''' <summary>The category of the host's dockable windows.</summary>
    Public NotInheritable Class MxDockableWindows
        Private Shared ReadOnly Category As New Guid("ECC20668-2FD8-4C78-B7D1-E16139B57B2D")
        Public Shared Sub Register(regKey As String)
            ComponentCategory.Register(regKey, Category)
        End Sub
        Public Shared Sub Unregister(regKey As String)
            ComponentCategory.Unregister(regKey, Category)
        End Sub
    End Class

End Namespace
