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
    /// Interaction logic for InfoNotificationView.xaml
    /// </summary>
    public class InfoNotificationView : UserControl, IComponentConnector
    {
        internal MenuItem Copy;
        internal Button Close;
        private bool _contentLoaded;

        public InfoNotificationView()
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
            Uri resourceLocator = new Uri("/PelsaVik.Desktop.Common;component/views/notifications/infonotificationview.xaml", UriKind.Relative);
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
                    Copy = (MenuItem)target;
                    break;
                case 2:
                    Close = (Button)target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
