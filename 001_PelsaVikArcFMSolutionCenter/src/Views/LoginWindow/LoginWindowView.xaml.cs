using System.Windows;
using System.Windows.Controls;

using Caliburn.Micro;

using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Guide;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Tabs.Incident;

namespace PelsaVik.ArcFMSolutionCenter.Views.LoginWindow;

public partial class LoginWindowView : ModernWindow
{
    public LoginWindowView()
    {
        // Builds the window from its XAML; the Back button binds to a view-model member of the
        // same name.
        InitializeComponent();
    }

}
