using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace PelsaVik.Desktop.Common.Views.Notifications
{
    /// <summary>
    /// Interaction logic for AlertHeaderView.xaml
    /// </summary>
    public class AlertHeaderView : UserControl, IComponentConnector
    {
        internal Button Show;
        private bool _contentLoaded;

        public AlertHeaderView()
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
            Uri resourceLocator = new Uri("/PelsaVik.Desktop.Common;component/views/notifications/alertheaderview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.8.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                Show = (Button)target;
            }
            else
            {
                _contentLoaded = true;
            }
        }
    }
}
