// Stand-in for AvalonEdit's TextEditor (a text renderer, so a plain one): a monospaced multi-line TextBox
// with the editor's Text, TextChanged, ShowLineNumbers, Options and SyntaxHighlighting; it shows no line
// numbers or colours. Tab inserts Options.IndentationSize spaces when Options.ConvertTabsToSpaces is set.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions
    {
        public int IndentationSize { get; set; } = 4;

        public bool ConvertTabsToSpaces { get; set; }
    }

    public class TextEditor : ContentControl
    {
        private readonly TextBox _textBox = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            FontFamily = new FontFamily("Consolas"),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public TextEditor()
        {
            Content = _textBox;
            _textBox.TextChanged += (s, e) => TextChanged?.Invoke(this, EventArgs.Empty);
            _textBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Tab && Options.ConvertTabsToSpaces)
                {
                    // Any selection, even one spanning several lines, is replaced by these spaces,
                    // whereas AvalonEdit's Tab indents each selected line instead.
                    _textBox.SelectedText = new string(' ', Options.IndentationSize);
                    _textBox.CaretIndex = _textBox.SelectionStart + _textBox.SelectionLength;
                    _textBox.SelectionLength = 0;
                    e.Handled = true;
                }
            };
        }

        public event EventHandler TextChanged;

        public string Text
        {
            get => _textBox.Text;
            set => _textBox.Text = value ?? "";
        }

        public bool ShowLineNumbers { get; set; }

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }
}
