/*
 * Gives the Squirrel library a new SquirrelLogger for each type that asks for logging.
 */
using System;
using Squirrel.SimpleSplat;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    public class SquirrelLogManager : ILogManager
    {
        /// <inheritdoc />
        public IFullLogger GetLogger(Type type)
        {
            return new SquirrelLogger(type);
        }
    }
}
