/*
 * Builds the query parameters for an image export: each setter stores one named value in the
 * inherited Parameters, and the bounding box and size are first flattened into comma-separated
 * strings. Both overloads of each spatial reference setter write the same key.
 */
using System;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.ImageService
{
	/// <summary>
	/// Represents a request to export an image from an ArcGIS MapServer site.
	/// </summary>
	/// <seealso cref="MELSALIO.ArcGIS.Driver.Request" />
	public class ExportRequest : Request
	{
	    /// <summary>
	    /// ExportAsImageAsync passes this through Then so the response format is set to an image.
	    /// </summary>
	    internal void ResponseFormat(ResponseFormat format)
	    {
	        Parameters.Set("f", format);
	    }

		public void BoundingBox(double xmin, double ymin, double xmax, double ymax)
		{
			// Numbers use the invariant culture, so a decimal comma never breaks the comma separated
			// box.
			Parameters.Set("bbox", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", xmin, ymin, xmax, ymax));
		}

		/// <summary>
		/// Null is rejected before its four corners go to the numeric overload, so both overloads
		/// produce the same bbox string.
		/// </summary>
		public void BoundingBox(Envelope envelope)
		{
			if (envelope == null)
			{
				throw new ArgumentNullException(nameof(envelope));
			}
			BoundingBox(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax);
		}

		public void Size(int width, int height)
		{
			// A width of 800 and a height of 600 become "800,600".
			Parameters.Set("size", String.Format("{0},{1}", width, height));
		}

		public void Dpi(int dpi)
		{
			Parameters.Set("dpi", dpi);
		}

		public void ImageFormat(Driver.ResourceObjects.ImageFormat imageFormat)
		{
			Parameters.Set("format", imageFormat);
		}

		public void Transparent(bool transparent)
		{
			Parameters.Set("transparent", transparent);
		}

		public void ImageSpatialReference(SpatialReference sr)
		{
			Parameters.Set("imageSR", sr);
		}

		/// <summary>
		/// Writes the same imageSR key as the SpatialReference overload, given as a bare WKID
		/// number.
		/// </summary>
		public void ImageSpatialReference(int wkid)
		{
			Parameters.Set("imageSR", wkid);
		}

		public void BoundingBoxSpatialReference(SpatialReference sr)
		{
			Parameters.Set("bboxSR", sr);
		}

		public void BoundingBoxSpatialReference(int wkid)
		{
			Parameters.Set("bboxSR", wkid);
		}
	}
}
