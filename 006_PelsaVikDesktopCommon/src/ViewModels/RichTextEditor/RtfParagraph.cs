/*
 * Describes one paragraph as JSON data: alignment, indent, margin, colours and a list of text
 * sections. One constructor reads these from a WPF Paragraph, and the Paragraph property builds a
 * new WPF Paragraph from them, so a paragraph can go to JSON and back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    public class RtfParagraph
    {
        public RtfParagraph()
        {
            Sections = new List<TextSection>();
        }

        public RtfParagraph(Paragraph block) : this()
        {
            Background = block.Background.AsColor();
            Foreground = block.Foreground.AsColor();
            TextAlignment = block.TextAlignment;
            TextIndent = block.TextIndent;
            Margin = block.Margin;
            // Null inlines are skipped; each other inline becomes one section, in document order.
            foreach (var inline in block.Inlines.Where(i => i != null))
            {
                Sections.Add(new TextSection(inline));
            }
        }

        [JsonProperty("sections")]
        public List<TextSection> Sections { get; set; }

        [JsonProperty("background")]
        [JsonConverter(typeof(ColorSerializerConverter))]
        public Color? Background { get; set; }

        [JsonProperty("foreground")]
        [JsonConverter(typeof(ColorSerializerConverter))]
        public Color? Foreground { get; set; }

        [JsonProperty("alignment")]
        public TextAlignment? TextAlignment { get; set; }

        [JsonProperty("textindent")]
        public double? TextIndent { get; set; }

        [JsonProperty("margin")]
        public Thickness? Margin { get; set; }

        [JsonIgnore]
        public Paragraph Paragraph
        {
            get
            {
                // Built anew on each read, so every caller gets its own Paragraph to add to a
                // document; only values that are set are applied, and the rest keep Paragraph
                // defaults.
                var p = new Paragraph();
                Background.NotNull(t => { p.Background = new SolidColorBrush(t); });
                Foreground.NotNull(t => { p.Foreground = new SolidColorBrush(t); });
                TextAlignment.NotNull(t => { p.TextAlignment = t; });
                TextIndent.NotNull(t => { p.TextIndent = t; });
                Margin.NotNull(t => { p.Margin = t; });

                foreach (var section in Sections)
                {
                    p.Inlines.Add(section.Inline);
                }

                return p;
            }
        }
    }
}
