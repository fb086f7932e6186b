namespace PelsaVik.ArcFMSolutionCenter.Views.Stages
{
    /// <summary>
    /// The Updates stage: the installed version and a link to the release notes.
    /// </summary>
    public partial class UpdateStageView
    {
        public UpdateStageView()
        {
            InitializeComponent();
        }
    }
}
