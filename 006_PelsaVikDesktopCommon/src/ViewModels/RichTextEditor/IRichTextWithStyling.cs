using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    /// <summary>
    /// Rich text that can fill a RichTextBox or be serialised to a string.
    /// </summary>
    public interface IRichTextWithStyling
    {
        /// <summary>
        /// Populates the <see cref="RichTextBox"/> control.
        /// </summary>
        void Populate(RichTextBox richText);

        /// <summary>
        /// Gets the rich text as <see cref="string"/> escaping all necessary characters.
        /// </summary>
        string ToJson();
    }
}
