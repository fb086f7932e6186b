/*
 * Shared MEF export of the stage manager. It is built from the input manager and every lazily
 * loaded IStage export with its name metadata, and StageManagerBase supplies all of its behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation;

[Export(typeof(IStageManager))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class StageManager : StageManagerBase
{
   [ImportingConstructor]
    public StageManager(IInputManager inputManager, [ImportMany] IEnumerable<Lazy<IStage, INamed>> stages)
         : base(inputManager, stages)
    {
    }
}
