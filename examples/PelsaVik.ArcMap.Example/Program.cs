using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.SystemUI;
using PelsaVik.Redlining.ArcGisDesktop.AppExtensions;
using PelsaVik.Redlining.ArcGisDesktop.Commands;

namespace PelsaVik.ArcMap.Example
{
    /// <summary>
    /// ArcMap's part, played by the ArcObjects stand-in's application: it starts the redlining
    /// extension, creates the add-in's three commands, hooks them to itself and clicks them.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new ApplicationClass();
            IExtension extension = new RedliningExtension();
            object initializationData = application;
            extension.Startup(ref initializationData);

            var commands = new ICommand[] { new ArcFmSigninCommand(), new ArcFmSignoutCommand(), new ShowRedlinesCommand() };
            foreach (var command in commands)
            {
                command.OnCreate(application);
                Console.WriteLine($"{command.Caption}: enabled {command.Enabled}, checked {command.Checked}");
            }
            foreach (var command in commands)
            {
                command.OnClick();
                Console.WriteLine($"{command.Caption} clicked; status bar: {application.StatusBar.Message[0]}");
            }

            extension.Shutdown();
        }
    }
}
