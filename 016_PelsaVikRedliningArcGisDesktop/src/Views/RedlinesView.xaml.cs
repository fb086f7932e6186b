/*
 * Code-behind of the RedlinesView XAML; it only loads the markup.
 */
namespace PelsaVik.Redlining.ArcGisDesktop.Views
{
    public partial class RedlinesView
    {
        public RedlinesView()
        {
            InitializeComponent();
        }
    }
}
