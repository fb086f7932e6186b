/*
 * Wraps a KnownProductDocument for display, exposing its name, its search text, an icon resolved
 * from application resources and an Include flag the view can toggle.
 */
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Models;
using System.Windows;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    public class KnownProductViewModel : PropertyChangedBase
    {
        readonly string _iconId;
        bool _include = true;

        public KnownProductViewModel(KnownProductDocument document)
        {
            DisplayName = document.DisplayName;
            SearchString = document.SearchString;
            // A missing icon id becomes an empty string, so the resource lookup in ProductIcon
            // never gets a null key.
            _iconId = document.IconId ?? string.Empty;
        }

        public string DisplayName { get; }
        public string SearchString { get; }

        /// <summary>
        /// Looked up on every read: if no resource matches the id (including the empty id), the
        /// "GenericAppLogoPath" resource is used instead.
        /// </summary>
        public object ProductIcon => Application.Current.Resources[_iconId] ?? Application.Current.Resources["GenericAppLogoPath"];

        public bool Include
        {
            get { return _include; }
            set
            {
                Set(ref _include, value);
            }
        }
    }
}
