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
        // Builds the window from its XAML; the Back button binds to a view-model member of the
        // same name.
        InitializeComponent();
    }

}
