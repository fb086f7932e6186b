/*
 * Event arguments that carry one Theme value, set in the constructor and exposed read-only.
 */
using System;
using PelsaVik.WindowsPresentation;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    public class ThemeValueArgs : EventArgs
    {
        public Theme Theme { get; }

        public ThemeValueArgs(Theme theme)
        {
            Theme = theme;
        }
    }
}
