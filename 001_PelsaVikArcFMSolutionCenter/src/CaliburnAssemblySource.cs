/*
 * Adapts Caliburn.Micro's shared assembly list to the plugin-management IAssemblySource interface
 * by returning that list itself.
 */
using System.Collections.Generic;
using System.Reflection;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;

namespace PelsaVik.ArcFMSolutionCenter
{
    public class CaliburnAssemblySource : IAssemblySource
    {
        public ICollection<Assembly> Assemblies => Caliburn.Micro.AssemblySource.Instance;
    }
}
