/*
 * Registers one shared input manager under two contracts, IInputManager and the client module
 * interface, with all behaviour inherited from InputManagerBase.
 */
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(IInputManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PelsaVik.Client.Common.IModule))]
    [Name("InputManager")]
    [Order("","")]
    internal sealed class InputManager : InputManagerBase
    {
    }
}
