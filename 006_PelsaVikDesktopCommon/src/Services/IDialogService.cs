/*
 * Shows IDialog instances, optionally attached to a target view-aware view model, and queries the
 * active dialogs; the generic Show awaits as a Task of the dialog's own type.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.Win32;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IDialogService
    {
        Task<T> Show<T>(IViewAware targetViewModel, T dialog)
            where T : IDialog;

        Task<T> Show<T>(T dialog)
            where T : IDialog;

        bool IsShowingDialog(IViewAware targetViewModel);

        bool IsAnyDialogActive();

        IDialog GetActiveDialog(IViewAware targetViewModel);

        /// <summary>
        /// Win32 common dialogs complete with a bool result.
        /// </summary>
        Task<bool> Show(CommonDialog dialog);
    }
}
