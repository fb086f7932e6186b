/*
 * Shows IToast notifications asynchronously, with a parameterless Clear.
 */
using System.Threading.Tasks;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IToastService
    {
        Task Show(IToast toast);

        void Clear();
    }
}
