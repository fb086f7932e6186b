using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.LoginWindow.Incident
{
    /// <summary>
    ///     Interaction logic for IncidentCardView.xaml
    /// </summary>
    public partial class IncidentCardView : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IncidentCardView" /> class.
        /// </summary>
        public IncidentCardView()
        {
            // Loads the XAML; its named elements bind to the incident card's members of the same
            // names.
            InitializeComponent();
        }
    }
}
