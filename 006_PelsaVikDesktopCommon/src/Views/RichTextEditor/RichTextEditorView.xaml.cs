/*
 * Hosts a rich text box and drives a toolbar adorner attached to this control, showing it with
 * per-call options that can hide the border and fill-color tools and hiding it on request.
 * IsMouseOverControlOrTools lets callers treat the editor and its floating toolbar as one area
 * when checking hover.
 */
using System.Windows.Controls;
using PelsaVik.Desktop.Common.Adorners;
using PelsaVik.Desktop.Common.ViewModels.RichTextEditor;

namespace PelsaVik.Desktop.Common.Views.RichTextEditor
{
    /// <summary>
    /// Interaction logic for RichTextEditorView.xaml
    /// </summary>
    public partial class RichTextEditorView : UserControl
    {
        private readonly RichTextToolBarAdorner _richTextToolBarAdorner;

        public RichTextEditorView()
        {
            InitializeComponent();

            _richTextToolBarAdorner = new RichTextToolBarAdorner(this);

        }

        public void ShowTools(bool hideBorderTools = false, bool hideFillColorTool = false)
        {
            var options = new RichTextOptions
            {
                HideBorderTools = hideBorderTools,
                HideFillColorTools = hideFillColorTool
            };
            this.ShowTools(options);
        }

        public void ShowTools(RichTextOptions options)
        {
            // The target text box is assigned before Show so the toolbar acts on this editor's
            // RichTextBox.
            this._richTextToolBarAdorner.TextBox = this.RichTextBox;
            this._richTextToolBarAdorner.Show(options);
        }

        public void Hidetools()
        {
            this._richTextToolBarAdorner.Hide();
        }

       public bool IsMouseOverControlOrTools 
        {
            get
            {
                if (this.IsMouseOver || this._richTextToolBarAdorner.IsMouseOver)
                    return true;

                return false;
            }
        }

    }
}
