/*
 * Builds an RtfDocument through chained calls. The constructor and each Text call add a paragraph
 * holding one TextSection, and that section becomes the current one that every formatting method
 * changes. Each method returns the same builder, so calls read left to right, and AsRtfDoc returns
 * the document being built.
 */
using System.Windows;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    /// <summary>
    /// Helper class to generate rich text document
    /// </summary>
    public class RichText
    {
        /// <summary>
        /// Created once in the constructor and returned by AsRtfDoc, so calls made after AsRtfDoc
        /// still change that same instance.
        /// </summary>
        private readonly RtfDocument _document;
        /// <summary>
        /// Section that formatting calls apply to. Each Text call replaces it, so formatting set
        /// earlier stays with the earlier section.
        /// </summary>
        private TextSection _current;

        /// <summary>
        /// Initializes a new instance of the <see cref="RichText"/> class.
        /// </summary>
        public RichText(string str)
        {
            _current = new TextSection() { Text = str };
            var p = new RtfParagraph();
            p.Sections.Add(_current);
            _document = new RtfDocument();
            _document.Paragraphs.Add(p);
        }

        /// <summary>
        /// Starts a new paragraph rather than extending the current one, e.g. new
        /// RichText("A").Bold().Text("B").Size(14) gives two paragraphs, A bold and B at size 14.
        /// </summary>
        public RichText Text(string text)
        {
            _current = new TextSection() { Text = text };
            var p = new RtfParagraph();
            p.Sections.Add(_current);
            _document.Paragraphs.Add(p);
            return this;
        }

        public RichText Size(double fontSize)
        {
            _current.FontSize = fontSize;
            return this;
        }

        public RichText Underline()
        {
            _current.Underline = true;
            return this;
        }

        public RichText Strikethrough()
        {
            _current.Strikethrough = true;
            return this;
        }

        public RichText OverLine()
        {
            _current.OverLine = true;
            return this;
        }

        public RichText Style(FontStyle style)
        {
            _current.FontStyle = style;
            return this;
        }

        public RichText Italic()
        {
            return this.Style(FontStyles.Italic);
        }

        public RichText Bold()
        {
            return this.FontWeight(FontWeights.Bold);
        }

        public RichText FontWeight(FontWeight weight)
        {
            _current.FontWeight = weight;
            return this;
        }

        public RichText FontFamily(FontFamily family)
        {
            _current.FontFamily = family;
            return this;
        }

        public RichText Color(Brush color)
        {
            // Only a SolidColorBrush yields a colour; any other brush or null sets Foreground to
            // null, clearing a colour set before.
            _current.Foreground = (color as SolidColorBrush)?.Color;
            return this;
        }

        public RichText Background(Brush color)
        {
            // Same rule as Color: a non-solid or null brush leaves Background null.
            _current.Background = (color as SolidColorBrush)?.Color;
            return this;
        }

        /// <summary>
        /// Get the formatted document instance
        /// </summary>
        public RtfDocument AsRtfDoc()
        {
            return _document;
        }
    }
}
