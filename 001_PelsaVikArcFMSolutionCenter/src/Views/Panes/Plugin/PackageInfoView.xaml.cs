namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Plugin
{
    /// <summary>
    /// A plugin row: its name, versions, install and uninstall, and its shortcut.
    /// </summary>
    public partial class PackageInfoView
    {
        public PackageInfoView()
        {
            InitializeComponent();
        }
    }
}
