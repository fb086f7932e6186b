using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.LoginWindow.Incident.IncidentCard
{
    /// <summary>
    ///     Interaction logic for IncidentDetail.xaml
    /// </summary>
    public partial class IncidentDetail : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IncidentDetail" /> class.
        /// </summary>
        public IncidentDetail()
        {
            // The ItemsControl named Comments binds by name to a view-model member of the same
            // name.
            InitializeComponent();
        }
    }
}
