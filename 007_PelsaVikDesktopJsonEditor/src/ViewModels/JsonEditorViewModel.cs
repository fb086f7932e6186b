/*
 * Drives an editor that shows one JSON value as raw text, as a schema-generated web form in
 * WebView2, or as both. Value is the single source of truth: the text view writes it, form edits
 * arrive as web messages and write it, and each change copies it into Editor and re-renders the
 * form. Schema changes re-arm validation with the new schema and load the form page once the web
 * view exists. That can happen either when the schema is set or later in OnViewAttached, so both
 * paths call UpdateUiFromSchema. SetEditingView turns the slider position, the allowed editors and
 * the WebView2 runtime check into the visibility flags.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Nito.Mvvm;
using NJsonSchema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.Desktop.JsonEditor.Validation;
using PelsaVik.Desktop.JsonEditor.Views;

namespace PelsaVik.Desktop.JsonEditor.ViewModels
{
    /// <summary>
    /// Validation errors come from Validation; the INotifyDataErrorInfo members below only forward
    /// to it.
    /// </summary>
    public class JsonEditorViewModel : Screen, INotifyDataErrorInfo
    {
        /// <summary>
        /// Root from which the form page index.html is read.
        /// </summary>
        private readonly EmbeddedResourceLoader _loader = EmbeddedResourceLoader.For<JsonEditorViewModel>("Website/Result");
        private readonly INotificationService _notificationService;
        private readonly bool _allowFormEditor;
        private readonly bool _allowJsonEditor;
        private TextHolder _textHolder = new TextHolder();
        
        private string _value;
        private string _schema;
        private WebView2 _editorWebView;
        private bool _formEditorVisible;
        private bool _jsonEditorVisible;
        private int _visibilitySliderValue;
        private bool _showSlider;
        /// <summary>
        /// Latches true the first time Schema is non-blank and never resets, so SetEditingView
        /// stops forcing the default editor once a schema has appeared.
        /// </summary>
        private bool _schemaHasBeenSet;
        private readonly EditorType _defaultEditorType ;
        /// <summary>
        /// Set once a load of the form page has been attempted, so the page is navigated at most
        /// once per instance.
        /// </summary>
        private bool _formLoaded;
        private bool _showInstallationButton;
        /// <summary>
        /// True only after CoreWebView2 exists and the page has been navigated; until then
        /// UpdateWebView runs no script.
        /// </summary>
        private bool _editorWebViewIsInitialized;

        public ValidationWithChangeTracking<JsonEditorViewModel> Validation { get; }

        /// <summary>
        /// Throws when both editors are disallowed. ShowInstallationButton is set before Schema
        /// because the Schema setter calls SetEditingView, which reads it to force JSON mode when
        /// no runtime is present.
        /// </summary>
        public JsonEditorViewModel(string initialJson, string schema, INotificationService notificationService, bool allowFormEditor = true, bool allowJsonEditor = true, EditorType defaultEditorType = EditorType.Form)
        {
            if (!allowFormEditor && !allowJsonEditor)
            {
                throw new ArgumentException(@"Must allow at least one editor");
            }

            Validation = new ValidationWithChangeTracking<JsonEditorViewModel>(this);
            // These are static events, so every instance hides or shows its own web view whenever
            // any code raises them.
            WebViewVisibilityManagerBase.Hide += WebViewVisibilityManager_Hide;
            WebViewVisibilityManagerBase.Show += WebViewVisibilityManager_Show;

            _notificationService = notificationService;
            _allowFormEditor = allowFormEditor;
            _allowJsonEditor = allowJsonEditor;
            _defaultEditorType = defaultEditorType;
            // Any exception from the runtime probe is swallowed and leaves the version null. A
            // null or blank version means no WebView2 runtime, which shows the install button when
            // the form editor is allowed.
            string versionString = null;
            try
            {
                versionString = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch { }
            if (_allowFormEditor)
            {
                ShowInstallationButton = string.IsNullOrWhiteSpace(versionString);
            }
            // Schema is assigned before Value so the form render that Value starts already sees
            // the schema.
            Schema = schema;
            Value = initialJson;
        }
        /// <summary>
        /// Visibility is changed through the dispatcher because the events may be raised off the UI
        /// thread.
        /// </summary>
        private void WebViewVisibilityManager_Show(object sender, EventArgs e)
        {
            if (_editorWebView != null)
            {
                Application.Current.Dispatcher.Invoke(() => _editorWebView.Visibility = Visibility.Visible);
            }
        }
        private void WebViewVisibilityManager_Hide(object sender, EventArgs e)
        {
            if (_editorWebView != null)
            {
                Application.Current.Dispatcher.Invoke(() => _editorWebView.Visibility = Visibility.Hidden);
            }
        }
        /// <summary>
        /// A change is pushed into Editor and announced as "Editor", which is the name the views
        /// listen for to refresh their text, and then the form is re-rendered. Assigning the same
        /// string again does none of this.
        /// </summary>
        public string Value
        {
            get => _value;
            set
            {
                if (Set(ref _value, value))
                {
                    Editor.Text = value;
                    NotifyOfPropertyChange(() => Editor);
                    NotifyTask.Create(UpdateWebView);
                }
            }
        }

        [KeyValueStorageStringJson]
        public TextHolder Editor 
        {
            get => _textHolder;
            set => Set(ref _textHolder, value);
        }

        [ChangeTrackedProperty]
        public string Schema
        {
            get => _schema;
            set
            {
                if (Set(ref _schema, value))
                {
                    // Only a non-blank schema sets the latch; clearing Schema later does not undo
                    // it.
                    if (!_schemaHasBeenSet && !string.IsNullOrWhiteSpace(_schema))
                    {
                        _schemaHasBeenSet = true;
                    }
                    // Notify that HasSchema has changed
                    NotifyOfPropertyChange(() => HasSchema);
                    // Rebuilds validation and the form in the background without awaiting.
                    NotifyTask.Create(UpdateUiFromSchema());
                }
                // Runs even when the value is unchanged, so assigning the same schema still
                // recomputes the visibility flags.
                SetEditingView();
            }
        }

        /// <summary>
        /// The schema is stored for the validation attribute before ValidateAllAsync, so the
        /// revalidation uses the new schema. The page is loaded only when the form editor is
        /// allowed, a schema exists, no earlier attempt was made and the view has supplied the web
        /// view.
        /// </summary>
        private async Task UpdateUiFromSchema()
        {
            await SetValidationAttribute();
            await Validation.ValidateAllAsync();
            if (_allowFormEditor && HasSchema && !_formLoaded && _editorWebView != null)
            {
                string siteText;

                using (var stream = _loader.LoadEmbeddedStream("index.html"))
                using (var reader = new StreamReader(stream))
                {
                    siteText = await reader.ReadToEndAsync();
                }
                // Without a runtime nothing is navigated. _formLoaded still becomes true, so the
                // page is not retried, and _editorWebViewIsInitialized stays false, so no script
                // runs.
                if (!ShowInstallationButton)
                {
                    await Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        _editorWebView.Visibility = Visibility.Visible;
                        // CoreWebView2 is null until this completes. The handlers are removed
                        // before being added so that a repeat of this block cannot attach them
                        // twice.
                        await _editorWebView.EnsureCoreWebView2Async();
                        _editorWebView.CoreWebView2.DOMContentLoaded -= CoreWebView2_DOMContentLoaded;
                        _editorWebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;

                        _editorWebView.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                        _editorWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                        _editorWebView.NavigateToString(siteText);
                        _editorWebViewIsInitialized = true;
                    });
                }

                _formLoaded = true;
            }

            // Runs on every path; it renders only if the page was initialized.
            await UpdateWebView();
        }

        /// <summary>
        /// Blank or whitespace schema text counts as no schema.
        /// </summary>
        public bool HasSchema => !string.IsNullOrWhiteSpace(Schema);

        public int VisibilitySliderValue
        {
            get => _visibilitySliderValue;
            set
            {
                if (Set(ref _visibilitySliderValue, value))
                {
                    SetEditingView();
                }
            }
        }

        public bool JsonEditorVisible
        {
            get => _jsonEditorVisible;
            set
            {
                if (Set(ref _jsonEditorVisible, value))
                {
                    NotifyOfPropertyChange(() => BothVisible);
                }
            }
        }

        /// <summary>
        /// Recomputed from the two flags; their setters raise its notification.
        /// </summary>
        public bool BothVisible
        {
            get => JsonEditorVisible && FormEditorVisible;
        }

        public bool FormEditorVisible
        {
            get => _formEditorVisible;
            set
            {
                if (Set(ref _formEditorVisible, value))
                {
                    NotifyOfPropertyChange(() => BothVisible);
                }
            }
        }

        public bool ShowSlider
        {
            get => _showSlider;
            set => Set(ref _showSlider, value);
        }

        /// <summary>
        /// The slider is disabled whenever the install button is shown.
        /// </summary>
        public bool SliderEnabled => !ShowInstallationButton;

        public bool ShowInstallationButton
        {
            get => _showInstallationButton;
            set
            {
                if (Set(ref _showInstallationButton, value))
                {
                    NotifyOfPropertyChange(() => SliderEnabled);
                }
            }
        }

        /// <summary>
        /// Opens the runtime download page through the shell, which means the default browser.
        /// </summary>
        public void WebViewInstall()
        {
            var process = System.Diagnostics.Process.Start(new ProcessStartInfo("https://go.microsoft.com/fwlink/p/?LinkId=2124703") { UseShellExecute = true });
        }

        /// <summary>
        /// Example: both editors allowed, a schema present and the slider on Both gives ShowSlider
        /// true and both editors visible. With no schema and the slider on Form, the Form case
        /// shows the JSON editor and hides the form. The fields are written directly, and
        /// VisibilitySliderValue is announced by hand, so the setter does not call back into this
        /// method.
        /// </summary>
        private void SetEditingView()
        {
            if (!_schemaHasBeenSet)
            {
                // Before any schema has appeared, the slider is reset to the default editor type
                // on every call.
                _visibilitySliderValue = (int)_defaultEditorType;
                NotifyOfPropertyChange(nameof(VisibilitySliderValue));
            }

            // With no runtime, or with no form editor, only the JSON editor can be shown.
            if (!_allowFormEditor || ShowInstallationButton)
            {
                // Applied after the default, so a missing runtime or a disallowed form editor
                // always wins.
                _visibilitySliderValue = (int)EditorType.Json;
                NotifyOfPropertyChange(nameof(VisibilitySliderValue));
            }
            ShowSlider = _allowFormEditor && _allowJsonEditor && HasSchema;
            // A slider value that matches no EditorType member reaches the default branch and
            // throws.
            switch ((EditorType)Enum.ToObject(typeof(EditorType), VisibilitySliderValue))
            {
                case EditorType.Form:
                    JsonEditorVisible = !HasSchema;
                    FormEditorVisible = HasSchema;
                    break;
                case EditorType.Both:
                    JsonEditorVisible = true;
                    FormEditorVisible = HasSchema;
                    break;
                case EditorType.Json:
                    JsonEditorVisible = true;
                    FormEditorVisible = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The web view is taken from the attached JsonEditorView on the UI thread, and then
        /// UpdateUiFromSchema runs again, since the page could not be loaded before the view
        /// existed.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (view is JsonEditorView jev)
                {
                    _editorWebView = jev.EditorWebView;
                }
            });
            // The form page could not load before the web view existed, so try again now.
            NotifyTask.Create(UpdateUiFromSchema());
            base.OnViewAttached(view, context);
        }

        /// <summary>
        /// Once the page's DOM is ready, this removes the root margin and defines the global
        /// onChange that the rendered form calls. That function posts each change back to the host,
        /// and the form is then rendered with the current data. Failures are reported through the
        /// notification service instead of being thrown from this async void handler.
        /// </summary>
        private async void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var script = @"document.getElementById(""root"").style.margin = ""0px"";
                               var onChange = changes => {{ window.chrome.webview.postMessage(changes); }};";
                    await _editorWebView.ExecuteScriptAsync(script);
                    await UpdateWebView();
                }
                catch (Exception ex)
                {
                    _notificationService.AddMessage(new ErrorNotificationViewModel(ex, nameof(CoreWebView2_DOMContentLoaded)), true);
                }
            });
        }

        /// <summary>
        /// Renders the form again with the current Schema and Value. Each is turned into a
        /// JavaScript string literal by JsonConvert.ToString, so JSON.parse receives the text
        /// intact instead of it being spliced into the script as code. The form validates live and
        /// shows no error list.
        /// </summary>
        private async Task UpdateWebView()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var script = $@"
                    var schema = JSON.parse({JsonConvert.ToString(Schema)});
                    var formData = JSON.parse({JsonConvert.ToString(Value)});
                    ReactDOM.render( 
                        React.createElement(Form, {{ onChange: onChange, schema: schema, formData: formData, children: true, liveValidate: true, showErrorList: false }}),
                        document.getElementById(""root""));";
                    // Before initialization the script is built but skipped.
                    if (_editorWebViewIsInitialized)
                    {
                        await _editorWebView.ExecuteScriptAsync(script);
                    }
                }
                catch (Exception ex)
                {
                    _notificationService.AddMessage(new ErrorNotificationViewModel(ex, nameof(UpdateWebView)), true);
                }
            });
        }

        /// <summary>
        /// Prefers the JSON form of the message and falls back to the plain string form when that
        /// is empty.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var json = e.WebMessageAsJson;
            if (String.IsNullOrEmpty(json))
            {
                json = e.TryGetWebMessageAsString();
            }

            ProcessFormJson(json);
        }

        /// <summary>
        /// For a message {"formData":{"a":1}}, Value becomes the indented text of {"a":1}, and its
        /// setter then refreshes Editor and the form. A message with no formData sets Value to
        /// null.
        /// </summary>
        private void ProcessFormJson(string json)
        {
            var job = JsonConvert.DeserializeObject<JObject>(json);
            var formDataJson = job["formData"];
            Value = formDataJson?.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// The schema is stored on the attribute type itself, so it is shared by every user of that
        /// attribute. Null or "{}" clears it; any other text is parsed, and a parse failure
        /// propagates to the caller.
        /// </summary>
        private async Task SetValidationAttribute()
        {
            if (Schema == null || Schema == "{}")
            {
                KeyValueStorageStringJsonAttribute.JsonSchema = null;
            }
            else
            {
                KeyValueStorageStringJsonAttribute.JsonSchema = await JsonSchema.FromJsonAsync(Schema);
            }
        }

        /// <summary>
        ///     Retrieves validation errors for a property or entity.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve validation errors for; or null or System.String.Empty to retrieve entity-level errors.</param>
        /// <returns>The validation errors for the property or entity.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            return Validation.GetErrors(propertyName);
        }

        /// <summary>
        ///     Gets a value that indicates whether the entity has validation errors.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the entity currently has validation errors; otherwise, <c>false</c>.
        /// </value>
        public bool HasErrors => Validation.HasErrors;

        /// <summary>
        ///     Occurs when the validation errors have changed for a property or for the entire entity.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add { Validation.ErrorsChanged += value; }
            remove { Validation.ErrorsChanged -= value; }
        }
    }
}
