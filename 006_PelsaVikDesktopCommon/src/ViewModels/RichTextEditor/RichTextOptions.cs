namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    /// <summary>
    /// Every flag defaults to false, so all toolbars are shown, but only while editing.
    /// </summary>
    public class RichTextOptions
    {
        /// <summary>
        /// Gets or sets whether to hide the justificatiion toolbar when output using <see cref="PelsaVik.Desktop.Common.Views.RichTextEditor.RichTextEditorView.ShowTools"/>
        /// </summary>
        public bool HideJustificationTools { get; set; }

        /// <summary>
        /// Gets or sets whether to hide the fill color toolbar when output using <see cref="PelsaVik.Desktop.Common.Views.RichTextEditor.RichTextEditorView.ShowTools"/>
        /// </summary>
        public bool HideFillColorTools { get; set; }

        /// <summary>
        /// Gets or sets whether to hide the border toolbar when output using <see cref="PelsaVik.Desktop.Common.Views.RichTextEditor.RichTextEditorView.ShowTools"/>
        /// </summary>
        public bool HideBorderTools { get; set; }

        /// <summary>
        /// Gets or sets whether to always show the toolbar even when not editing
        /// </summary>
        public bool AlwaysShowToolbar { get; set; }
    }
}
