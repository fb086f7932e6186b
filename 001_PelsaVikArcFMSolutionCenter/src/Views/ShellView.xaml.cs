/*
 * Code-behind for the application's root window, which attaches ShellClosing to the window's
 * Closing event when the window is constructed.
 */
using System.ComponentModel;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// The shell view (root view) for Solution Center.
    /// </summary>
    public partial class ShellView : ModernWindow
    {
        private bool _skipExitCheck;

        public ShellView()
        {
            InitializeComponent();

            Closing += ShellClosing;
        }

        private void ShellClosing(object sender, CancelEventArgs e)
        {
            // The discard only reads the flag; e.Cancel is left unchanged, so the window still
            // closes.
            _ = _skipExitCheck;
        }
    }
}
