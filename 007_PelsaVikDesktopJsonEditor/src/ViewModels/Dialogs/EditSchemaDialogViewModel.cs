/*
 * Dialog view model for picking a JSON schema from a list of options or typing one by hand.
 * SetSelectionFromJsonSchema keeps the Schema text, the Editor text holder and SelectedSchema in
 * step, and a flag stops their setters from re-entering it. The Editor text is checked through the
 * SchemaStringJson attribute. Validation error changes refresh CanCreate and are passed on through
 * INotifyDataErrorInfo. Confirm sets Confirmed and closes the dialog, while Cancel closes it and
 * leaves Confirmed false.
 */
using Caliburn.Micro;
using PelsaVik.Desktop.Common;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.JsonEditor.Validation;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;

namespace PelsaVik.Desktop.JsonEditor.ViewModels.Dialogs
{
    public class EditSchemaDialogViewModel : DialogBase, INotifyDataErrorInfo
    {
        #region Private members

        private string _caption;
        private string _confirmText;
        private string _cancelText;
        private string _schema;
        /// <summary>
        /// Holds validation state for this view model, and CanCreate, HasErrors, GetErrors and
        /// ErrorsChanged all read from it.
        /// </summary>
        public readonly Client.Common.Validation.ValidationWithChangeTracking<EditSchemaDialogViewModel> Validation;

        #endregion Private members


        #region Properties

        public EditSchemaDialogViewModel(bool inherited, string inheritedSchema, string schema, bool setDirectly)
        {
            _caption = "Specify Schema";
            _confirmText = "Ok";
            _cancelText = "Cancel";
            _schema = schema;
            // The fields are set directly because the Schema setter would run the selection logic,
            // which needs AvailableSchemaOptions, and that list is not built yet.
            Editor.Text = schema;

            // setDirectly decides whether only inherited options, or only non-inherited ones, can
            // match the initial text.
            SetSchemaOptions(inherited, inheritedSchema, schema, setDirectly);

            Validation = new Client.Common.Validation.ValidationWithChangeTracking<EditSchemaDialogViewModel>(this);
            // Each error change refreshes CanCreate, which reads Validation.IsValid.
            Validation.ErrorsChanged += (s, e) => { StateChanged(e.PropertyName); };
            Validation.InitChangesTracking();
        }

        public virtual void StateChanged(string propertyName)
        {
            NotifyOfPropertyChange(() => CanCreate);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return Validation.GetErrors(propertyName);
        }

        public bool HasErrors
        {
            get { return Validation.HasErrors; }
        }
        #endregion Properties

        #region INotifyDataErrorInfo

        /// <summary>
        /// Handlers are attached straight to the validation helper, so the helper raises this event
        /// itself.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add { Validation.ErrorsChanged += value; }
            remove { Validation.ErrorsChanged -= value; }
        }

        #endregion INotifyDataErrorInfo

        #region Properties

        private BindableCollection<SchemaOption> _availableSchemaOptions;
        public BindableCollection<SchemaOption> AvailableSchemaOptions
        {
            get { return _availableSchemaOptions; }
            set { Set(ref _availableSchemaOptions, value); }
        }


        public string Caption
        {
            get { return _caption; }
            set { Set(ref _caption, value); }
        }

        public string ConfirmText
        {
            get { return _confirmText; }
            set { Set(ref _confirmText, value); }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set { Set(ref _cancelText, value); }
        }

        public bool Confirmed { get; set; }

        public bool CanCreate
        {
            get { return Validation.IsValid; }
        }

        public string Schema
        {
            get { return _schema; }
            set
            {
                // Only a real change syncs Editor and the selection; assigning the same text does
                // nothing.
                if (Set(ref _schema, value))
                {
                    Editor.Text = _schema;
                    // Passing true lets only non-inherited options match, so typed text that
                    // equals the inherited schema selects a non-inherited option with that text,
                    // or Custom.
                    SetSelectionFromJsonSchema(_schema, true);

                    NotifyOfPropertyChange(() => Editor);
                    NotifyOfPropertyChange(() => CanCreate);
                }
            }
        }

        private TextHolder _textHolder = new TextHolder();

        /// <summary>
        /// The editor text must be blank or a loadable JSON Schema.
        /// </summary>
        [SchemaStringJson]
        public TextHolder Editor
        {
            get { return _textHolder; }
            set
            {
                Set(ref _textHolder, value);
            }
        }

        private SchemaOption _selectedSchema;

        public SchemaOption SelectedSchema
        {
            get { return _selectedSchema; }
            set
            {
                if (Set(ref _selectedSchema, value))
                {
                    // An inherited option is matched by text among inherited options only, so the
                    // selection stays on it.
                    if (_selectedSchema.Id == SchemaType.Inherited)
                    {
                        SetSelectionFromJsonSchema(_selectedSchema.Schema, false);
                        return;
                    }

                    SetSelectionFromJsonSchema(_selectedSchema.Schema, true);
                }
            }
        }

        #endregion Properties



        #region Methods

        public void Confirm()
        {
            Confirmed = true;
            Close();
        }

        public void Cancel()
        {
            Close(true);
        }

        public void CloseDialog()
        {
            Cancel();
        }

        #endregion Methods

        #region Helpers

        private void SetSchemaOptions(bool inherited, string inheritedSchema, string schema, bool setDirectly)
        {
            AvailableSchemaOptions = new BindableCollection<SchemaOption>(SchemaOption.CreateAvailableOptions(inherited, inheritedSchema, schema));

            SetSelectionFromJsonSchema(schema, setDirectly);
        }

        /// <summary>
        /// Setting Schema and SelectedSchema inside SetSelectionFromJsonSchema calls back into it
        /// through their setters, and this flag ends those nested calls at once.
        /// </summary>
        private bool _isSettingSelection;

        private void SetSelectionFromJsonSchema(string schema, bool setDirectly)
        {
            if (_isSettingSelection)
            {
                return;
            }

            _isSettingSelection = true;

            // Blank text clears Schema and selects the NotSpecified option, or null if the list
            // has none.
            if (string.IsNullOrWhiteSpace(schema))
            {
                Schema = null;
                SelectedSchema = AvailableSchemaOptions.FirstOrDefault(s => s.Id == SchemaType.NotSpecified);
            }
            else
            {
                // Example: with setDirectly false, text equal to the inherited option's text
                // selects that option. With true, the same text can match only a non-inherited
                // option and otherwise falls back to Custom.
                var found = AvailableSchemaOptions.FirstOrDefault(s => s.Schema == schema
                    && ((setDirectly && s.Id != SchemaType.Inherited)
                        || (!setDirectly && s.Id == SchemaType.Inherited)));
                if (found == null)
                {
                    found = AvailableSchemaOptions.FirstOrDefault(s => s.Id == SchemaType.Custom);
                }

                SelectedSchema = found;
                if (SelectedSchema != null)
                {
                    // The Custom option keeps the latest text that matched no other option as its
                    // own Schema.
                    if (SelectedSchema.Id == SchemaType.Custom)
                    {
                        SelectedSchema.Schema = schema;
                    }

                    // This assignment also updates Editor through the setter, whose call back into
                    // this method is stopped by the flag.
                    Schema = schema;
                }
            }

            _isSettingSelection = false;
        }

        #endregion Helpers
    }
}
