/*
 * Code-behind for the feedback window that moves keyboard focus to the Message element once the
 * window has loaded.
 */
using System.Windows;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// Interaction logic for FeedbackView.xaml
    /// </summary>
    public partial class FeedbackView : ModernWindow
    {
        public FeedbackView()
        {
            InitializeComponent();

            // Focus is set in Loaded because the element only accepts focus once it is in the
            // visual tree.
            Loaded += FeedbackView_Loaded;
        }

        private void FeedbackView_Loaded(object sender, RoutedEventArgs e)
        {
            Message.Focus();
        }
    }
}
