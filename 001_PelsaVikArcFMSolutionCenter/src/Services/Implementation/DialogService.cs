/*
 * Exports the shared dialog service for composition, handing the base class a lazy shell reference
 * rather than a ready shell instance.
 */
using System;
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;


namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(IDialogService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class DialogService : DialogServiceBase
    {
        [ImportingConstructor]
        public DialogService(Lazy<IShell> shellFactory) : base(shellFactory)
        {
        }
    }
}
