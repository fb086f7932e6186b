using System.Windows;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;

namespace PelsaVik.Redlining.ArcGisDesktop.Views
{
    public partial class ShowRedlinesView
    {
        public ShowRedlinesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A filter box, once toggled (and its binding updated), lists the work again.
        /// </summary>
        private void OnFilterClick(object sender, RoutedEventArgs e)
        {
            (DataContext as ShowRedlinesViewModel)?.FilterClicked();
        }
    }
}
