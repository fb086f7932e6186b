using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Views.EditSelections
{
    /// <summary>
    /// Interaction logic for AddNewSelectionView.xaml
    /// </summary>
    public class AddNewSelectionView : ModernWindow, IComponentConnector
    {
        internal Button SelectAll;
        internal Button ClearSelection;
        internal ItemsControl AvailableOptions;
        internal Button Cancel;
        internal Button Apply;
        private bool _contentLoaded;

        public AddNewSelectionView()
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
            Uri resourceLocator = new Uri("/PelsaVik.Desktop.Common;component/views/editselections/addnewselectionview.xaml", UriKind.Relative);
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
                    SelectAll = (Button)target;
                    break;
                case 2:
                    ClearSelection = (Button)target;
                    break;
                case 3:
                    AvailableOptions = (ItemsControl)target;
                    break;
                case 4:
                    Cancel = (Button)target;
                    break;
                case 5:
                    Apply = (Button)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
