using System;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Raised when a looping spinner passes its last (positive count) or first (negative count)
    /// item; the count says how many whole lengths were passed.
    /// </summary>
    public class LoopedPastEndEventArgs : EventArgs
    {
        public LoopedPastEndEventArgs(int loopsPastEnd)
        {
            LoopsPastEnd = loopsPastEnd;
        }

        public int LoopsPastEnd { get; }
    }

    /// <summary>
    /// Raised when a spinner turns to a new index by <see cref="Delta"/> steps.
    /// </summary>
    public class SpinnerSpunEventArgs : EventArgs
    {
        public SpinnerSpunEventArgs(int index, int delta)
        {
            Index = index;
            Delta = delta;
        }

        public int Index { get; }

        public int Delta { get; }
    }

    /// <summary>
    /// Side on which a label sits next to its field.
    /// </summary>
    public enum LabelPosition
    {
        Auto,
        Left,
        Right
    }
}
