/*
 * Code-behind for the schema dialog's AvalonEdit text editor. It sets up JSON highlighting from an
 * embedded definition and keeps the editor text in step with the dialog view model. Typing writes
 * Schema, and a view model "Editor" notification copies Editor.Text back into the control. The
 * _updating flag stops that copy while the view itself is writing Schema.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using PelsaVik.Desktop.JsonEditor.ViewModels.Dialogs;

namespace PelsaVik.Desktop.JsonEditor.Views.Dialogs
{
    /// <summary>
    ///     Interaction logic for EditSchemaDialogView.xaml
    /// </summary>
    public partial class EditSchemaDialogView : UserControl
    {
        private readonly EmbeddedResourceLoader _loader = EmbeddedResourceLoader.For<EditSchemaDialogView>("SyntaxHighlighting");
        private EditSchemaDialogViewModel _viewModel;
        /// <summary>
        /// True only while Editor_TextChanged is writing to the view model.
        /// </summary>
        private bool _updating = false;

        public EditSchemaDialogView()
        {
            InitializeComponent();
            SetupJsonEditor(Editor);
            DataContextChanged += OnDataContextChanged;
            // Covers a DataContext that is already present; later ones arrive through
            // OnDataContextChanged.
            if (DataContext is EditSchemaDialogViewModel viewmodel)
            {
                _viewModel = viewmodel;
                Editor.Text = viewmodel.Schema;
            }
        }

        private void SetupJsonEditor(TextEditor editor)
        {
            if (editor == null)
            {
                throw new ArgumentNullException(nameof(editor));
            }

            // Highlighting rules are read from the embedded JSON.xml. Two-space indentation and
            // spaces for tabs are then set on the editor.
            using (var stream = new XmlTextReader(_loader.LoadEmbeddedStream("JSON.xml")))
            {
                editor.SyntaxHighlighting = HighlightingLoader.Load(stream, HighlightingManager.Instance);
            }

            editor.Options.IndentationSize = 2;
            editor.Options.ConvertTabsToSpaces = true;
        }

        /// <summary>
        /// Unsubscribes from the previous view model before subscribing to the new one, so a
        /// replaced view model no longer drives this editor.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is EditSchemaDialogViewModel vmOld)
            {
                vmOld.PropertyChanged -= VmOnPropertyChanged;
            }

            if (e.NewValue is EditSchemaDialogViewModel vmNew)
            {
                _viewModel = vmNew;
                Editor.Text = _viewModel.Schema;
                vmNew.PropertyChanged += VmOnPropertyChanged;
            }
        }

        private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Editor" notifications are handled, and none that arrive while this view is
            // writing Schema.
            if (sender is EditSchemaDialogViewModel vmNew && e.PropertyName == "Editor" && !_updating)
            {
                Editor.Text = vmNew.Editor.Text;
            }
        }
        
        private void Editor_TextChanged(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                // The flag brackets the assignment so a notification raised during the write is
                // not copied back into the editor that is being typed in.
                _updating = true;
                _viewModel.Schema = Editor.Text;
                _updating = false;
            }
        }
    }
}
