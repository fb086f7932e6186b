using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.LoginWindow.Incident.IncidentCard
{
    /// <summary>
    ///     Interaction logic for IncidentCard.xaml
    /// </summary>
    public partial class IncidentCard : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IncidentCard" /> class.
        /// </summary>
        public IncidentCard()
        {
            // Loads the XAML; it names no elements, so no member of the view model binds by name
            // here.
            InitializeComponent();
        }
    }
}
