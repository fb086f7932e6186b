/*
 * Builds a link string for the active pane by handing the host's ActiveDeepLink to
 * DeepLinkUrlCreator. Both are held lazily, so neither is resolved until CreateDeepLinkUri is
 * first called.
 */
using System.ComponentModel.Composition;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    /// <summary>
    /// The deep link of the pane on screen now.
    /// </summary>
    [Export(typeof(ActiveScreenLinkProvider))]
    public class ActiveScreenLinkProvider
    {
        private readonly Lazy<ISolutionCenterView> _solutionCenterView;
        private readonly Lazy<DeepLinkUrlCreator> _deepLinkUrlCreator;

        [ImportingConstructor]
        public ActiveScreenLinkProvider(Lazy<ISolutionCenterView> solutionCenterView, Lazy<DeepLinkUrlCreator> deepLinkUrlCreator)
        {
            _solutionCenterView = solutionCenterView;
            _deepLinkUrlCreator = deepLinkUrlCreator;
        }

        /// <summary>
        /// ActiveDeepLink is read at call time, so the link follows the pane on screen at that
        /// moment.
        /// </summary>
        public string CreateDeepLinkUri() => _deepLinkUrlCreator.Value.CreateDeepLinkUri(_solutionCenterView.Value.ActiveDeepLink);
    }
}
