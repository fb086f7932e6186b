/*
 * Event payload carrying the new background bitmap, which may be null.
 */
using System;
using System.Windows.Media.Imaging;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    public class BackgroundImageChangedArgs : EventArgs
    {
        public BitmapImage? BitmapImage { get; }

        public BackgroundImageChangedArgs(BitmapImage? bitmapImage)
        {
            BitmapImage = bitmapImage;
        }
    }
}
