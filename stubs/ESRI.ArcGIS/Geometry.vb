' Stands in for the ESRI ArcObjects Geometry library (namespace ESRI.ArcGIS.Geometry): points, envelopes
' and spatial references. The stand-in knows one coordinate system only, so Project keeps the coordinates.
Imports System.Runtime.InteropServices
Imports ESRI.ArcGIS.esriSystem

Namespace ESRI.ArcGIS.Geometry

    ''' <summary>
    ''' Declares no members in this stub, unlike the ArcObjects interface, which also carries the
    ''' reference's name and its coordinate domain.
    ''' </summary>
    <ComImport, Guid("96544270-08FB-42D7-A13F-9CEBF3147B2C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ISpatialReference
    End Interface

    ''' <summary>
    ''' Only X and Y exist here, while the ArcObjects interface also has Z, M and the point's
    ''' spatial reference, among other members.
    ''' </summary>
    <ComImport, Guid("325734B9-E0E2-4D53-8865-90375B6BB736"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPoint
        Property X As Double
        Property Y As Double
    End Interface

    Public Class PointClass
        Implements IPoint
        Public Property X As Double Implements IPoint.X
        Public Property Y As Double Implements IPoint.Y
    End Class

    <ComImport, Guid("2DB8B15F-D408-4E0E-B813-F64BF6449C47"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEnvelope
        Property XMin As Double
        Property YMin As Double
        Property XMax As Double
        Property YMax As Double
        ReadOnly Property IsEmpty As Boolean
        Sub Expand(dx As Double, dy As Double, asRatio As Boolean)
        Sub Project(newReferenceSystem As ISpatialReference)
        Sub Union(other As IEnvelope)
        Sub CenterAt(point As IPoint)
    End Interface

    <ComImport, Guid("370EF353-7048-4538-842B-7CD9A13341B0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IArea
        ReadOnly Property Centroid As IPoint
    End Interface

    ''' <summary>A new envelope is empty until its four coordinates are set or another envelope is unioned in.</summary>
    Public Class EnvelopeClass
        Implements IEnvelope, IArea, IClone

        Public Property XMin As Double = Double.NaN Implements IEnvelope.XMin
        Public Property YMin As Double = Double.NaN Implements IEnvelope.YMin
        Public Property XMax As Double = Double.NaN Implements IEnvelope.XMax
        Public Property YMax As Double = Double.NaN Implements IEnvelope.YMax

        Public ReadOnly Property IsEmpty As Boolean Implements IEnvelope.IsEmpty
            Get
                Return Double.IsNaN(XMin) OrElse Double.IsNaN(YMin) OrElse Double.IsNaN(XMax) OrElse Double.IsNaN(YMax)
            End Get
        End Property

        ''' <summary>As a ratio the width and height are scaled about the centre; otherwise each side moves out by dx or dy.</summary>
        Public Sub Expand(dx As Double, dy As Double, asRatio As Boolean) Implements IEnvelope.Expand
            If IsEmpty Then Return
            If asRatio Then
                Dim halfWidth = (XMax - XMin) * dx / 2, halfHeight = (YMax - YMin) * dy / 2
                Dim centerX = (XMin + XMax) / 2, centerY = (YMin + YMax) / 2
                XMin = centerX - halfWidth : XMax = centerX + halfWidth
                YMin = centerY - halfHeight : YMax = centerY + halfHeight
            Else
                XMin -= dx : XMax += dx
                YMin -= dy : YMax += dy
            End If
        End Sub

        Public Sub Project(newReferenceSystem As ISpatialReference) Implements IEnvelope.Project
        End Sub

        Public Sub Union(other As IEnvelope) Implements IEnvelope.Union
            If other Is Nothing OrElse other.IsEmpty Then Return
            If IsEmpty Then
                XMin = other.XMin : YMin = other.YMin : XMax = other.XMax : YMax = other.YMax
            Else
                XMin = Math.Min(XMin, other.XMin) : YMin = Math.Min(YMin, other.YMin)
                XMax = Math.Max(XMax, other.XMax) : YMax = Math.Max(YMax, other.YMax)
            End If
        End Sub

        ''' <summary>Moves the envelope, keeping its size, so its centre is the point; an empty one becomes that point.</summary>
        Public Sub CenterAt(point As IPoint) Implements IEnvelope.CenterAt
            Dim halfWidth = If(IsEmpty, 0, (XMax - XMin) / 2), halfHeight = If(IsEmpty, 0, (YMax - YMin) / 2)
            XMin = point.X - halfWidth : XMax = point.X + halfWidth
            YMin = point.Y - halfHeight : YMax = point.Y + halfHeight
        End Sub

        Public ReadOnly Property Centroid As IPoint Implements IArea.Centroid
            Get
                Return New PointClass() With {.X = (XMin + XMax) / 2, .Y = (YMin + YMax) / 2}
            End Get
        End Property

        Public Function Clone() As IClone Implements IClone.Clone
            Return New EnvelopeClass() With {.XMin = XMin, .YMin = YMin, .XMax = XMax, .YMax = YMax}
        End Function
    End Class

End Namespace
