/*
 * Holds the toolbar view models of the rich text editor and passes a shared RichTextBox and
 * container control to them. A toolbar hidden by a constructor flag is never created and stays
 * null. SetTarget and SetContainer skip null toolbars through null-conditional calls, so both work
 * for any mix of hidden tools.
 */
using Caliburn.Micro;
using PelsaVik.Desktop.Common.ViewModels.RichTextEditor.Tools;
using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    public class RichTextEditorToolsViewModel : PropertyChangedBase
    {
        public FormatTextToolBarViewModel FormatTextToolBar { get; }
        public FontToolBarViewModel FontToolBar { get; }
        public BorderToolBarViewModel BorderToolBar { get; }
        public FillColorToolBarViewModel FillColorToolBar { get; }
        public JustificationToolBarViewModel JustificationToolBar { get; }

        /// <summary>
        /// The justification toolbar is always created here; only the RichTextOptions constructor
        /// can leave it out.
        /// </summary>
        public RichTextEditorToolsViewModel(bool hideBorderTools = false, bool hideFillColorTool = false)
        {
            FormatTextToolBar = new FormatTextToolBarViewModel();
            FontToolBar = new FontToolBarViewModel();
            if (!hideFillColorTool)
            {
                FillColorToolBar = new FillColorToolBarViewModel();
            }

            if (!hideBorderTools)
            {
                BorderToolBar = new BorderToolBarViewModel();
            }

            JustificationToolBar = new JustificationToolBarViewModel();
        }

        public RichTextEditorToolsViewModel(RichTextOptions options)
        {
            FormatTextToolBar = new FormatTextToolBarViewModel();
            FontToolBar = new FontToolBarViewModel();
            if (!options.HideFillColorTools)
            {
                FillColorToolBar = new FillColorToolBarViewModel();
            }

            if (!options.HideBorderTools)
            {
                BorderToolBar = new BorderToolBarViewModel();
            }

            if (!options.HideJustificationTools)
            {
                JustificationToolBar = new JustificationToolBarViewModel();
            }
        }

        /// <summary>
        /// Gives each existing toolbar the same text box, so all of them act on that one box.
        /// </summary>
        public void SetTarget(RichTextBox textBox)
        {
            this.FormatTextToolBar?.SetTarget(textBox);
            this.FontToolBar?.SetTarget(textBox);
            FillColorToolBar?.SetTarget(textBox);
            BorderToolBar?.SetTarget(textBox);
            JustificationToolBar?.SetTarget(textBox);
        }

        /// <summary>
        /// Only the fill colour and border toolbars take a container; the other toolbars get just
        /// the text box through SetTarget.
        /// </summary>
        public void SetContainer(Control container)
        {
            FillColorToolBar?.SetContainer(container);
            BorderToolBar?.SetContainer(container);
        }
    }
}
