/*
 * Shared MEF export of the toast service, registered under the fully qualified IToastService name.
 * It hands ToastServiceBase a lazy shell factory, so the base class decides when the shell is
 * resolved.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services.Implementation;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation;

[Export(typeof(PelsaVik.Desktop.Common.Services.IToastService))]
[PartCreationPolicy(CreationPolicy.Shared)]
public sealed class ToastService : ToastServiceBase
{
    [ImportingConstructor]
    public ToastService(Lazy<IShell> shellFactory)
        : base(shellFactory)
    {
    }
}
