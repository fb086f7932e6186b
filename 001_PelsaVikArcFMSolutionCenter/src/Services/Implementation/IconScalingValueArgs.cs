/*
 * Event payload carrying an icon scaling value as a plain integer.
 */
using System;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    public class IconScalingValueArgs : EventArgs
    {
        public int IconScaling { get; }

        public IconScalingValueArgs(int iconScaling)
        {
            IconScaling = iconScaling;
        }
    }
}
