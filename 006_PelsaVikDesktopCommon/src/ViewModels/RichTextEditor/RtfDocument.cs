/*
 * Carries a rich text document with border and colour settings between a RichTextBox and JSON. The
 * content lives either as a FlowDocument or as base64-encoded RTF; setting one form clears the
 * other, and reading the missing form converts from the one present. Populate applies the settings
 * and content to a box, the RichTextBox constructor captures them back, and ToJson writes the
 * encoded form. The Paragraphs list serves older JSON: it is rebuilt from the content on
 * serializing and turned into content when no encoded form is present.
 */
using Newtonsoft.Json;
using PelsaVik.Desktop.Common.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    public class RtfDocument : IRichTextWithStyling
    {
        [JsonProperty("borderBrush")]
        [JsonConverter(typeof(ColorSerializerConverter))]
        public Color? BorderBrush { get; set; }

        [JsonProperty("background")]
        [JsonConverter(typeof(ColorSerializerConverter))]
        public Color? Background { get; set; }

        [JsonProperty("foreground")]
        [JsonConverter(typeof(ColorSerializerConverter))]
        public Color? Foreground { get; set; }

        [JsonProperty("borderThickness")]
        public double? BorderThickness { get; set; }

        [JsonProperty("border")]
        public Thickness? Border { get; set; }

        [JsonProperty("paragraphs", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        [System.Obsolete]
        public List<RtfParagraph> Paragraphs { get; set; }

        [JsonProperty("document")]
        public string EncodedDocument
        {
            // Encodes on every read while only the FlowDocument is held; with neither form set the
            // result is an empty string.
            get { return _encodedDocument ?? this.Encode(_document); }
            set
            {
                _document = null;
                _encodedDocument = value;
            }
        }

        [JsonIgnore]
        public FlowDocument Document
        {
            // Without a held FlowDocument each read decodes a new one, so changes made to the
            // returned document are not kept.
            get { return _document ?? this.Decode(); }
            set
            {
                _encodedDocument = null;
                _document = value;
            }
        }

        /// <summary>
        /// Populates a <see cref="RichTextBox"/>
        /// </summary>
        public void Populate(RichTextBox richText)
        {
            if (richText == null) { return; }
            richText.Document.Blocks.Clear();

            BorderThickness.NotNull(t => { richText.BorderThickness = new Thickness(t); });
            // Border runs after BorderThickness, so when both are set Border wins, e.g.
            // BorderThickness 2 with Border (1,0,1,0) leaves (1,0,1,0).
            Border.NotNull(t => { richText.BorderThickness = t; });
            BorderBrush.NotNull(t => { richText.BorderBrush = t.AsBrush(); });
            Foreground.NotNull(t => { richText.Foreground = t.AsBrush(); });
            Background.NotNull(t => { richText.Background = t.AsBrush(); });

            richText.Document = this.Document.Clone();
            // Older content: with no encoded form and an empty document, the stored paragraphs are
            // added to the box instead.
            if (_encodedDocument == null && Paragraphs != null && Paragraphs.Any() && !this.Document.Blocks.Any())
            {
                // loaded from old json, just create a new doc and use that
                richText.Document.Blocks.AddRange(this.Paragraphs.Select(s => s.Paragraph));
            }
        }

        public void Decode(FlowDocument document)
        {
            // Null or empty encoded text leaves the target unchanged; otherwise the base64 string
            // is decoded and loaded as RTF over the whole document.
            if (string.IsNullOrEmpty(_encodedDocument))
            {
                return;
            }

            var textRange = new TextRange(document.ContentStart, document.ContentEnd);
            if (textRange.CanLoad(Format))
            {
                using var mem = new MemoryStream(System.Convert.FromBase64String(_encodedDocument));
                textRange.Load(mem, Format);
            }
        }

        public string ToJson()
        {
            // Null and default values are left out and output is a single line; reading
            // EncodedDocument during serialization encodes the current content.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None });
        }

        #region OnSerializing/OnDeserialized
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Only JSON with paragraphs but no document string gets its paragraphs turned into
            // content.
            if (_encodedDocument == null && Paragraphs != null && Paragraphs.Any() && !this.Document.Blocks.Any())
            {
                Document.Blocks.AddRange(this.Paragraphs.Select(p => p.Paragraph));
            }
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // Runs before Json.NET writes the object: paragraphs are rebuilt from the Paragraph
            // blocks of the content, and other block kinds are skipped.
            Paragraphs.Clear();
            Paragraphs.AddRange(this.Document.Blocks.OfType<Paragraph>().Select(s => new RtfParagraph(s)));
        }
        #endregion

        private string Encode(FlowDocument document)
        {
            // A null document, or a range that cannot save as RTF, gives an empty string, which
            // Decode treats as no content.
            if (document == null) { return string.Empty; }
            var textRange = new TextRange(document.ContentStart, document.ContentEnd);

            string res;
            if (textRange.CanSave(Format))
            {
                using var mem = new MemoryStream();
                textRange.Save(mem, Format);
                res = System.Convert.ToBase64String(mem.ToArray());
            }
            else
            {
                return string.Empty;
            }

            return res;
        }

        private FlowDocument Decode()
        {
            var document = new FlowDocument();
            this.Decode(document);

            return document;
        }

        public RtfDocument() {
            Paragraphs = new List<RtfParagraph>();
            // Starts with an empty held document, which OnDeserialized fills from older paragraphs
            // when no encoded form arrives.
            Document = new FlowDocument();
        }

        public RtfDocument(RichTextBox textbox) : this()
        {
            // The box thickness goes to Border, leaving BorderThickness null.
            Border = textbox.BorderThickness;
            BorderBrush = textbox.BorderBrush.AsColor();
            Background = textbox.Background.AsColor();
            Foreground = textbox.Foreground.AsColor();
            Document = textbox.Document.Clone();
            // copy document
        }

        private static readonly string Format = DataFormats.Rtf;

        private string _encodedDocument;
        private FlowDocument _document;
    }
}
