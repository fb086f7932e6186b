using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PelsaVik.Desktop.Common.Views.EditSelections
{
    /// <summary>
    /// Interaction logic for EditSelectionsView.xaml
    /// </summary>
    public class EditSelectionsView : UserControl, IComponentConnector
    {
        internal DockPanel CanEdit;
        internal Button AddNew;
        private bool _contentLoaded;

        public EditSelectionsView()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.8.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/PelsaVik.Desktop.Common;component/views/editselections/editselectionsview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.8.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    CanEdit = (DockPanel)target;
                    break;
                case 2:
                    AddNew = (Button)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
