using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects {
	/// <summary>
	/// Indicates the raster source or the service type.
	/// </summary>
	public enum RasterType {
		/// <summary>
		/// The raster's source type: Raster Dataset.
		/// </summary>
		[EnumMember(Value = "Raster Dataset")]
		RasterDataset,

		/// <summary>
		/// The raster's source type: Compressed ARC Digitized Raster Graphics/Enhanced Compressed Raster Graphic.
		/// </summary>
		[EnumMember(Value = "CADRG/ECRG")]
		CompressedArcDigitizedRasterGraphicsAndEnhancedCompressedRasterGraphic,

		/// <summary>
		/// The raster's source type: Controlled Image Base.
		/// </summary>
		[EnumMember(Value = "CIB")]
		ControlledImageBase,

		/// <summary>
		/// The raster's source type: Digital Terrain Elevation Data.
		/// </summary>
		[EnumMember(Value = "DTED")]
		DigitalTerrainElevationData,

		/// <summary>
		/// The raster's source type: ArcGIS Image Service.
		/// </summary>
		[EnumMember(Value = "Image Service")]
		ArcGisImageService,

		/// <summary>
		/// The raster's source type: ArcGIS Map Service.
		/// </summary>
		[EnumMember(Value = "Map Service")]
		ArcGisMapService,

		/// <summary>
		/// The raster's source type: National Imagery Transmission Format.
		/// </summary>
		[EnumMember(Value = "NITF")]
		NationalImageryTransmissionFormat,

		/// <summary>
		/// The raster's source type: OGC WCS.
		/// </summary>
		[EnumMember(Value = "WCS")]
		OgcWebCoverageService,

		/// <summary>
		/// The raster's source type: OGC WMS.
		/// </summary>
		[EnumMember(Value = "WMS")]
		OgcWebMapService
	}
}
