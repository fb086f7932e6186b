namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// The notifications pane of the shell.
    /// </summary>
    public partial class ActionPaneView
    {
        public ActionPaneView()
        {
            InitializeComponent();
        }
    }
}
