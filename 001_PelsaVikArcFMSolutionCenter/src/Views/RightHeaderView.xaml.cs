namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// The header items on the right of the shell, side by side, each shown through its own view.
    /// </summary>
    public partial class RightHeaderView
    {
        public RightHeaderView()
        {
            InitializeComponent();
        }
    }
}
