using System.Windows;

// Control styles are in Themes/Generic.xaml of this assembly; there are no per-OS theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
