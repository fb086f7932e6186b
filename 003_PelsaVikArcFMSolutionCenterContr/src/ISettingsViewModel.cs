/*
 * Settings entries supply a deep link name, text header, category and visibility flag.
 */
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface ISettingsViewModel: IHaveDeepLinkName
{
    TextHeaderViewModel Header { get; }
    
    string Category { get; }
    bool IsVisible { get; }
}
