/*
 * Defines a fixed set of image formats. Each is a shared static instance built from a name string,
 * which is handed to the ArcGisConstant base constructor.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public sealed class ImageFormat : ArcGisConstant
    {
        /// <summary>
        /// The constructor is public, so callers can also build a format from a name that has no
        /// static property here. The name goes to the base as given.
        /// </summary>
        public ImageFormat(string name) : base(name)
        { }

        /// <summary>
        /// Each static property is initialised once and returns that same instance on every read.
        /// </summary>
        public static ImageFormat Png32Json { get; } = new ImageFormat("PNG32");

        public static ImageFormat Png24 { get; } = new ImageFormat("PNG24");

        public static ImageFormat Png { get; } = new ImageFormat("PNG");

        public static ImageFormat Jpg { get; } = new ImageFormat("JPG");

        public static ImageFormat DibJpg { get; } = new ImageFormat("DIB");

        public static ImageFormat Tiff { get; } = new ImageFormat("TIFF");

        public static ImageFormat Emf { get; } = new ImageFormat("EMF");

        public static ImageFormat Ps { get; } = new ImageFormat("PS");

        public static ImageFormat Pdf { get; } = new ImageFormat("PDF");

        public static ImageFormat Gif { get; } = new ImageFormat("GIF");

        public static ImageFormat Svg { get; } = new ImageFormat("SVG");

        public static ImageFormat Svgz { get; } = new ImageFormat("SVGZ");

        public static ImageFormat Bmp { get; } = new ImageFormat("BMP");
    }
}
