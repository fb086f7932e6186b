/*
 * Provides the Updates stage, which shows the running application version from IAppUpdate and
 * opens the release notes page in the shell. It is exported both as a plain IStage and under the
 * "Updates" contract name.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows.Input;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Update;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Stages
{
    // Shared, so the header's Updates icon shows the very stage the shell's stage manager hosts.
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(Desktop.Common.Interfaces.IStage))]
    [Name(UpdateStageName)]
    [Export(UpdateStageName, typeof(Desktop.Common.Interfaces.IStage))]
    public sealed class UpdateStageViewModel : StageViewModelBase
    {
        public const string UpdateStageName = "Updates";
        public const string ReleaseNotes=@"https://support.example/articles/solution-center-release-notes";
        private readonly IAppUpdate _appUpdate;


        [ImportingConstructor]
        public UpdateStageViewModel(IAppUpdate appUpdate)
        {
            _appUpdate = appUpdate;
            OpenReleaseNodesCommand = new RelayCommand(p => OpenReleaseNotes());
        }

        public string ReleaseNotesUri => ReleaseNotes;

        /// <summary>
        /// Queries IAppUpdate again on each read rather than caching the version.
        /// </summary>
        public string CurrentVersion => _appUpdate.CurrentVersion().ToString();

        public ICommand OpenReleaseNodesCommand { get; }


        public void OpenReleaseNotes()
        {
            // UseShellExecute lets the operating system open the address with its registered
            // handler instead of treating it as an executable.
            Process.Start(new ProcessStartInfo(ReleaseNotesUri) { UseShellExecute = true });
        }
    }
}
