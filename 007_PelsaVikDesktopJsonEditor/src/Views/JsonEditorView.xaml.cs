/*
 * Code-behind for the AvalonEdit text pane of JsonEditorView, with JSON highlighting loaded from
 * an embedded definition. Typing writes JsonEditorViewModel.Value. That setter raises "Editor",
 * which this view copies back into the control only when the change did not come from its own
 * typing, for example after a form edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using PelsaVik.Desktop.JsonEditor.ViewModels;

namespace PelsaVik.Desktop.JsonEditor.Views
{
    /// <summary>
    ///     Interaction logic for JsonEditorView.xaml
    /// </summary>
    public partial class JsonEditorView : UserControl
    {
        private readonly EmbeddedResourceLoader _loader = EmbeddedResourceLoader.For<JsonEditorView>("SyntaxHighlighting");
        private JsonEditorViewModel _viewModel;
        /// <summary>
        /// True only while Editor_TextChanged is writing Value.
        /// </summary>
        private bool _updating = false;
        public JsonEditorView()
        {
            InitializeComponent();
            SetupJsonEditor(Editor);
            DataContextChanged += OnDataContextChanged;
            // Covers a DataContext that is already present; later ones arrive through
            // OnDataContextChanged.
            if (DataContext is JsonEditorViewModel viewmodel)
            {
                _viewModel = viewmodel;
                Editor.Text = viewmodel.Value;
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
        /// Unsubscribes from the previous view model before subscribing to the new one.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is JsonEditorViewModel vmOld)
            {
                vmOld.PropertyChanged -= VmOnPropertyChanged;
            }

            if (e.NewValue is JsonEditorViewModel vmNew)
            {
                _viewModel = vmNew;
                Editor.Text = _viewModel.Value;
                vmNew.PropertyChanged += VmOnPropertyChanged;
            }
        }

        private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The text comes from Editor, which the Value setter fills before it raises this
            // notification.
            if (sender is JsonEditorViewModel vmNew && e.PropertyName == "Editor" && !_updating)
            {
                Editor.Text = vmNew.Editor.Text;
            }
        }

        private void Editor_TextChanged(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                // Value's setter raises "Editor" during this assignment; the flag keeps that echo
                // from resetting the editor text as it is typed.
                _updating = true;
                _viewModel.Value = Editor.Text;
                _updating = false;
            }
        }
    }
}
