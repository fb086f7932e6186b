/*
 * Reads bold, italic and underline state from a rich-text selection and deep-copies flow
 * documents. Bold and italic compare the value WPF reports for the whole selection. Underline
 * climbs from the selection's start position until an ancestor carries a non-empty decoration
 * collection. Cloning writes the document to XAML and parses it back.
 */
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using TextBlock = System.Windows.Controls.TextBlock;

namespace PelsaVik.Desktop.Common.Extensions;

public static class DocumentExtensions
{
    public static bool IsBold(this TextSelection textSelection)
    {
        // A selection with mixed weights yields an unset value from WPF, so it reads as not bold.
        return textSelection != null && IsPropertySet(textSelection, TextElement.FontWeightProperty, FontWeights.Bold);
    }

    public static bool IsItalic(this TextSelection textSelection)
    {
        return textSelection != null && IsPropertySet(textSelection, TextElement.FontStyleProperty, FontStyles.Italic);
    }

    public static bool IsUnderlined(this TextSelection textSelection)
    {
        return HasDecoration(textSelection, TextDecorations.Underline);
    }

    /// <summary>
    /// Clones the incoming document.
    /// </summary>
    /// <param name="flowDocument"></param>
    /// <returns></returns>
    public static FlowDocument Clone(this FlowDocument flowDocument)
    {
        FlowDocument returnValue = null;

        if (flowDocument != null)
        {
            using StringReader stringReader = new StringReader(XamlWriter.Save(flowDocument));

            using XmlReader xmlReader = XmlReader.Create(stringReader);

            // The XAML round trip builds a separate element tree, so the copy can be edited or
            // hosted without touching the source.
            returnValue = (FlowDocument)XamlReader.Load(xmlReader);
        }

        return returnValue;
    }

    private static bool IsPropertySet(TextRange selection, DependencyProperty property, object value)
    {
        return Equals(selection.GetPropertyValue(property), value);
    }

    private static bool HasDecoration(TextSelection textSelection, TextDecorationCollection textDecorationCollection)
    {
        // True if any decoration in the given collection is present at the selection start.
        return textDecorationCollection.Any(textDecoration => HasDecoration(textSelection, textDecoration));
    }

    private static bool HasDecoration(TextSelection textSelection, TextDecoration textDecoration)
    {
        if (textSelection == null) return false;

        return GetPropertyValue(textSelection, Inline.TextDecorationsProperty) is TextDecorationCollection textDecorationCollection &&
                textDecorationCollection.Contains(textDecoration);
    }

    private static object GetPropertyValue(TextRange textRange, DependencyProperty formattingProperty)
    {
        object value = null;
        TextPointer pointer = textRange.Start;
        bool keepLooping = true;

        // A TextBlock is not a TextElement, so reaching one ends the walk after its value is read.
        for (DependencyObject element = pointer.Parent as TextElement; keepLooping && (element is Inline || element is Paragraph || element is TextBlock); element = ((FrameworkContentElement)(element as TextElement))?.Parent)
        {
            value = element.GetValue(formattingProperty);
            // The walk keeps climbing on null or empty collections. For a Run inside an Underline
            // span, the Run's empty collection is skipped and the span's underline is returned.
            keepLooping = value is not IEnumerable enumerable ? value is null : !enumerable.Cast<object>().Any();
        }

        return value;
    }
}
