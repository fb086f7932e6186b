namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// The header items on the left of the shell, side by side, each shown through its own view.
    /// </summary>
    public partial class LeftHeaderView
    {
        public LeftHeaderView()
        {
            InitializeComponent();
        }
    }
}
