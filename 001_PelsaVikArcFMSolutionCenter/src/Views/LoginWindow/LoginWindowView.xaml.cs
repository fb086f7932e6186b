using System.Windows;
using System.Windows.Controls;

using Caliburn.Micro;

using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.LoginWindow;

public partial class LoginWindowView : ModernWindow
{
    public LoginWindowView()
    {
        // Builds the window from its XAML; its named elements bind to view-model members of the
        // same names.
        InitializeComponent();
    }

}
