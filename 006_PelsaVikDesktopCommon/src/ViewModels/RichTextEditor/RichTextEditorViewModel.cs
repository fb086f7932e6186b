/*
 * Backs the rich text editor view by holding content and settings given before the view exists and
 * applying them to the view's RichTextBox once it loads. Until then RtfDocument, ReplaceText and
 * AppendText store their input in fields. OnViewLoaded populates the box from those fields,
 * applies read-only, border and spell check settings, and hooks the window's mouse presses. After
 * load the same members act on the box directly. The toolbar appears on a click in the editor or
 * on Activate and hides on a click outside it, and showing it for an editable box starts text
 * change notifications that raise DocumentJson changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Views.RichTextEditor;
using System.Text;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    /// <summary>
    /// View model for <see cref="RichTextEditorView"/>
    /// </summary>
    public class RichTextEditorViewModel : Screen
    {
        /// <summary>
        /// Decides which toolbars ShowTools displays and whether the toolbar stays visible
        /// regardless of ShowToolbar.
        /// </summary>
        private readonly RichTextOptions _options;

        /// <summary>
        /// Null until OnViewLoaded finds the view's box; most members check it to choose between
        /// storing input and acting on the box.
        /// </summary>
        private RichTextBox _richTextBox;
        private bool _showToolbar;
        private string _document;
        private string _text;
        /// <summary>
        /// Text from AppendText calls made before load, concatenated, e.g. "a" then "b" gives "ab";
        /// ReplaceText before load clears it.
        /// </summary>
        private string _appendedText;
        private RichTextEditorView _view;

        public RichTextEditorViewModel()
        {
            _options = new RichTextOptions();
        }

        public RichTextEditorViewModel(bool hideBorderTools = false, bool hideFillColorToolbar = false)
        {
            _options = new RichTextOptions() { HideBorderTools = hideBorderTools, HideFillColorTools = hideFillColorToolbar };
        }

        public RichTextEditorViewModel(RichTextOptions options)
        {
            _options = options;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // A view of another type leaves the box null, so content and settings stay stored,
            // though activation at the end still runs.
            _view = view as RichTextEditorView;
            if (_view != null)
            {
                _richTextBox = _view.RichTextBox;
                this.NotifyOfPropertyChange("RichTextBox");
                if (_richTextBox != null)
                {
                    //Populate with current content if set
                    if (_rtfDocument != null)
                    {
                        _rtfDocument.Populate(_richTextBox);
                    }

                    // Text from ReplaceText given before load replaces the last block's text,
                    // which runs after Populate so it overwrites that block. Text from AppendText
                    // given after it is then appended.
                    if (_text != null)
                    {
                        var lastBlock = _richTextBox.Document.Blocks.LastBlock;
                        if (lastBlock != null)
                        {
                            var textRange = new TextRange(lastBlock.ContentStart, lastBlock.ContentEnd) { Text = _text };
                        }
                    }
                    if (_appendedText != null)
                    {
                        _richTextBox.AppendText(_appendedText);
                    }

                    // Setters change the box only when a view exists, so values set before load
                    // are applied here.
                    _richTextBox.IsReadOnly = IsReadOnly;
                    _richTextBox.BorderThickness = Border;
                    _richTextBox.SpellCheck.IsEnabled = IsSpellCheckEnabled;

                    UpdateToolbarVisibility();
                }

                // Hook up to main window preview mouse down to detect cliks outside the control.
                // this is used to hide the control toolbar
                var window = this.TryFindParent<Window>(_view);
                if (window != null)
                {
                    // WeakEventManager keeps the window from holding this view model alive through
                    // the handler.
                    WeakEventManager<Window, MouseButtonEventArgs>.AddHandler(window, "PreviewMouseDown", MainWindow_PreviewMouseDown);
                }
            }

            ((IActivate)this).ActivateAsync(CancellationToken.None);
        }

        /// <summary>
        /// Walks up from current using the visual parent, or the logical parent when there is none,
        /// until it meets a T. It returns null at the tree root or at a FixedDocument, where the
        /// search stops.
        /// </summary>
        private T TryFindParent<T>(DependencyObject current) where T : class
        {
            var parentObject = System.Windows.Media.VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            if (parentObject == null)
            {
                return default(T);
            }

            if (parentObject is FixedDocument)
            {
                return default(T);
            }

            var parent = parentObject as T;
            return parent ?? this.TryFindParent<T>(parentObject);
        }

        [Obsolete("Use property changed instead")]
        public event EventHandler<TextChangedEventArgs> TextChanged;

        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Subscribed in UpdateToolbarVisibility, so edits raise DocumentJson changes only
            // after the toolbar has been shown for an editable box.
            NotifyOfPropertyChange(() => DocumentJson);
            TextChanged?.Invoke(this, e);
        }

        private void MainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the toolbar only for a press outside both the text box and the view's controls
            // or tools, so clicks on a toolbar button keep it open.
            if (ShowToolbar && _richTextBox != null && _view != null && !_richTextBox.IsMouseOver && !_view.IsMouseOverControlOrTools)
            {
                ShowToolbar = false;
            }
        }

        private Thickness Border
        {
            // Border is 1 only for an editable box with DisplayBorderWhenEditable true; a
            // read-only box or the flag off gives 0.
            get { return IsReadOnly || !DisplayBorderWhenEditable ? new Thickness(0) : new Thickness(1); }
        }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // Set returns false for an unchanged value, so the box is touched only on a real
                // change after load; before load OnViewLoaded applies the stored value.
                if (Set(ref _isReadOnly, value) && _view != null)
                {
                    _view.RichTextBox.IsReadOnly = value;
                    _view.RichTextBox.BorderThickness = Border;
                    UpdateToolbarVisibility();
                }
            }
        }

        private bool _isSpellCheckEnabled = true;
        public bool IsSpellCheckEnabled
        {
            get { return _isSpellCheckEnabled; }
            set
            {
                if (Set(ref _isSpellCheckEnabled, value) && _view != null)
                {
                    _view.RichTextBox.SpellCheck.IsEnabled = value;
                }
            }
        }

        private bool _displayBorderWhenEditable = true;
        public bool DisplayBorderWhenEditable
        {
            get { return _displayBorderWhenEditable; }
            set
            {
                if (Set(ref _displayBorderWhenEditable, value) && _view != null)
                {
                    _view.RichTextBox.BorderThickness = Border;
                }
            }
        }

        /// <summary>
        /// Needs a loaded view, since _richTextBox is null before OnViewLoaded. Shows the toolbar,
        /// moves the caret to the end of the document and focuses the box.
        /// </summary>
        public void Activate()
        {
            ShowToolbar = true;
            _richTextBox.CaretPosition = _richTextBox.CaretPosition.DocumentEnd;
            _richTextBox.Focus();
        }

        public bool ShowToolbar
        {
            get { return _showToolbar; }
            set
            {
                // UpdateToolbarVisibility runs even when Set reports no change, so the view is
                // brought into line on every assignment.
                Set(ref _showToolbar, value);
                UpdateToolbarVisibility();
            }
        }

        private void UpdateToolbarVisibility()
        {
            // AlwaysShowToolbar overrides ShowToolbar, but a read-only box or a missing view still
            // hides the tools.
            if (ShowToolbar || _options.AlwaysShowToolbar)
            {
                if (!this.IsReadOnly && _view != null)
                {
                    _view.ShowTools(_options);
                    // Removing before adding keeps a single TextChanged subscription however often
                    // the toolbar is shown.
                    WeakEventManager<RichTextBox, TextChangedEventArgs>.RemoveHandler(_richTextBox, "TextChanged", RichTextBox_TextChanged);
                    WeakEventManager<RichTextBox, TextChangedEventArgs>.AddHandler(_richTextBox, "TextChanged", RichTextBox_TextChanged);
                    return;
                }
            }

            _view?.Hidetools();
        }

        public void OnMouseDown()
        {
            ShowToolbar = true;
        }

        private RtfDocument _rtfDocument;
        public RtfDocument RtfDocument
        {
            // After load each read builds a new RtfDocument snapshot from the live box, so edits
            // are included; before load it returns the stored document.
            get { return _richTextBox?.Document != null ? new RtfDocument(_richTextBox) : _rtfDocument; }
            set
            {
                // A null value is ignored and the current content is kept.
                if (value == null)
                {
                    return;
                }

                // Stored even after load, so a later load of the view populates from it again.
                _rtfDocument = value;

                if (_richTextBox?.Document != null)
                {
                    value.Populate(_richTextBox);
                }
            }
        }

        public RichTextBox RichTextBox
        {
            get { return _richTextBox; }
        }

        [Required]
        public string DocumentJson
        {
            // Serializes a fresh snapshot on each read after load; null when no document was set
            // and the view has not loaded.
            get { return this.RtfDocument?.ToJson(); }
        }

        /// <summary>
        /// Property no longer supported, use DocumentJson instead to get rich text content
        /// </summary>
        [Obsolete("This is no longer supported. Use DocumentJson instead", true)]
        public string Document
        {
            // Marked obsolete as an error, so callers fail to compile. The getter saves the whole
            // box content as RTF and reads the bytes back as UTF-8; before load it returns the
            // stored string.
            get
            {
                var res = _document;
                if (_richTextBox?.Document != null)
                {
                    var textRange = new TextRange(_richTextBox.Document.ContentStart, _richTextBox.Document.ContentEnd);
                    using (var mem = new System.IO.MemoryStream())
                    {
                        textRange.Save(mem, System.Windows.DataFormats.Rtf);
                        res = Encoding.UTF8.GetString(mem.ToArray());
                    }
                }
                return res;
            }
            set
            {
                // After load the box content is replaced by the loaded RTF; before load the string
                // is only kept in _document.
                if (string.IsNullOrEmpty(value)) { return; }
                if (_richTextBox?.Document != null)
                {
                    _richTextBox.Document.Blocks.Clear();
                    using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(value)))
                    {
                        var textRange = new TextRange(_richTextBox.Document.ContentStart, _richTextBox.Document.ContentEnd);
                        textRange.Load(mem, System.Windows.DataFormats.Rtf);
                    }
                }
                else
                {
                    _document = value;
                }
            }
        }

        public void AppendText(string str)
        {
            if (_richTextBox?.Document != null)
            {
                this.RichTextBox.AppendText(str);
            }
            else
            {
                // Every string is kept until load, and appended then.
                _appendedText += str;
            }
        }

        public void ReplaceText(string str)
        {
            // After load the last block's text is replaced, or a new paragraph is added when the
            // document has no blocks.
            if (_richTextBox?.Document != null)
            {
                if (_richTextBox.Document.Blocks.Any())
                {
                    var lastBlock = _richTextBox.Document.Blocks.LastBlock;
                    var textRange = new TextRange(lastBlock.ContentStart, lastBlock.ContentEnd) { Text = str };
                }
                else
                {
                    _richTextBox.Document.Blocks.Add(new Paragraph(new Run(str)));
                }
            }
            else
            {
                // Before load the text waits in _text and earlier appended text is dropped, so
                // OnViewLoaded writes only this text plus later appends.
                _text = str;
                _appendedText = null;
            }
        }

        public void SetBackGroundColor(SolidColorBrush bcolor)
        {
            // Ignored before load, since there is no box to colour.
            if (RichTextBox != null)
            {
                RichTextBox.Background = bcolor;
            }
        }
    }
}
