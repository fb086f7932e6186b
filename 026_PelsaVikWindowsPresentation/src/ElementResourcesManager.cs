using System.Windows;

namespace PelsaVik.WindowsPresentation
{
    /// <summary>
    /// Makes resource dictionaries of other assemblies part of the application's resources.
    /// </summary>
    public static class ElementResourcesManager
    {
        public static void Register(AssemblyIconResource resource)
        {
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = resource.Source });
        }
    }
}
