using System.Windows.Documents;
using Newtonsoft.Json;
using PelsaVik.Desktop.Common.Extensions;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor;

/// <summary>
/// Class representing a text section within a rich text document.
/// </summary>
public class TextSection
{
    /// <summary>
    /// Default parameterless constructor.
    /// </summary>
    public TextSection() {}
    
    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="block"></param>
    public TextSection(Inline block)
    {
        Background = block.Background.AsColor();
        Foreground = block.Foreground.AsColor();
        FontWeight = block.FontWeight;
        FontFamily = block.FontFamily;
        FontStyle = block.FontStyle;
        FontSize = block.FontSize;
        // Only the first pen of the stock underline collection is tested, so a run counts as
        // underlined only when that same pen object is in its decorations.
        Underline = block.TextDecorations.Contains(System.Windows.TextDecorations.Underline[0]);
        Strikethrough = block.TextDecorations.Contains(System.Windows.TextDecorations.Strikethrough[0]);
        OverLine = block.TextDecorations.Contains(System.Windows.TextDecorations.OverLine[0]);
        FontStretch = block.FontStretch;
        // The text is read through a TextRange so that every character between the content
        // boundaries is captured as plain text.
        Text = new TextRange(block.ContentStart, block.ContentEnd).Text;
    }

    /// <summary>
    /// Background color.
    /// </summary>
    [JsonProperty("background")]
    [JsonConverter(typeof(ColorSerializerConverter))]
    public System.Windows.Media.Color? Background { get; set; }

    /// <summary>
    /// Foreground color.
    /// </summary>
    [JsonProperty("foreground")]
    [JsonConverter(typeof(ColorSerializerConverter))]
    public System.Windows.Media.Color? Foreground { get; set; }

    /// <summary>
    /// Font weight.
    /// </summary>
    [JsonProperty("fontWeight")]
    public System.Windows.FontWeight? FontWeight { get; set; }

    /// <summary>
    /// Font family.
    /// </summary>
    [JsonProperty("fontFamily")]
    public System.Windows.Media.FontFamily FontFamily { get; set; }

    /// <summary>
    /// font style.
    /// </summary>
    [JsonProperty("fontStyle")] 
    public System.Windows.FontStyle? FontStyle { get; set; }

    /// <summary>
    /// Font stretch.
    /// </summary>
    [JsonProperty("fontStretch")]
    public System.Windows.FontStretch? FontStretch { get; set; }

    /// <summary>
    /// Font size.
    /// </summary>
    [JsonProperty("fontSize")]
    public double? FontSize { get; set; }

    /// <summary>
    /// Text content.
    /// </summary>
    [JsonProperty("text")]
    public string Text { get; set; }

    /// <summary>
    /// Indicates if text should be underlined.
    /// </summary>
    [JsonProperty("underline")]
    public bool Underline { get; set; }

    /// <summary>
    /// Indicates if text should be strikethrough.
    /// </summary>
    [JsonProperty("strikethrough")]
    public bool Strikethrough { get; set; }

    /// <summary>
    /// Indicates if text should be overlined.
    /// </summary>
    [JsonProperty("overLine")]
    public bool OverLine { get; set; }

    /// <summary>
    /// actual alignment.
    /// </summary>
    [JsonProperty("alignment")]
    public System.Windows.BaselineAlignment? TextAlignment { get; set; }

    /// <summary>
    /// Each get builds a new Run, so callers receive a separate inline every time and changes to
    /// one never reach this section.
    /// </summary>
    [JsonIgnore]
    public Inline Inline
    {
        get
        {
            var run = new Run(Text);
            // Properties left null keep the Run's inherited value, so a section restored from
            // partial JSON takes its missing styling from the document it is inserted into.
            Background.NotNull(t => run.Background = new System.Windows.Media.SolidColorBrush(t));
            Foreground.NotNull(t => run.Foreground = new System.Windows.Media.SolidColorBrush(t));
            FontWeight.NotNull(t => run.FontWeight = t);
            FontFamily.NotNull(t => run.FontFamily = t);
            FontStyle.NotNull(t => run.FontStyle = t);
            FontSize.NotNull(t => run.FontSize = t);
            FontStretch.NotNull(t => run.FontStretch = t);
            TextAlignment.NotNull(t => run.BaselineAlignment = t);
            // Decorations are added after the other properties; the flags are independent, so any
            // combination of underline, strikethrough and overline can be restored.
            if (Underline)
                run.TextDecorations.Add(System.Windows.TextDecorations.Underline);
            if (Strikethrough)
                run.TextDecorations.Add(System.Windows.TextDecorations.Strikethrough);
            if (OverLine)
                run.TextDecorations.Add(System.Windows.TextDecorations.OverLine);

            return run;
        }
    }
}
