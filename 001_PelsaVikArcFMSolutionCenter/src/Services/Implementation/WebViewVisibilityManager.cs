/*
 * Shared MEF export of the web view visibility manager with an empty importing constructor.
 * WebViewVisibilityManagerBase supplies all of its behaviour.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using PelsaVik.Desktop.JsonEditor.Services;
using Serilog;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation;

[Export(typeof(IWebViewVisibilityManager))]
[PartCreationPolicy(CreationPolicy.Shared)]
public sealed class WebViewVisibilityManager : WebViewVisibilityManagerBase
{
    [ImportingConstructor]
    public WebViewVisibilityManager()
    {
    }
}
