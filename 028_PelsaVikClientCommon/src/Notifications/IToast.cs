using System;

namespace PelsaVik.Client.Common.Notifications
{
    /// <summary>
    /// A toast shown by the toast service. Toasts with the same signature hash are merged, and
    /// <see cref="Count"/> counts the merged repeats.
    /// </summary>
    public interface IToast
    {
        int Count { get; set; }

        string SignatureHash { get; }

        event EventHandler Completed;

        void OnActivated();
    }
}
