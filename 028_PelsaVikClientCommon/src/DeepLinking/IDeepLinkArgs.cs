using System;

namespace PelsaVik.Client.DeepLinking
{
    /// <summary>
    /// Arguments parsed from a deep link, with the raw command line and URI they came from.
    /// </summary>
    public interface IDeepLinkArgs
    {
        string[] RawArgs { get; set; }

        Uri RawUri { get; set; }
    }
}
