/*
 * Contract for objects that can report a Uri for downloadable content.
 */
using System;

namespace PelsaVik.Services.Common
{
    public interface IReferencesDownloadableContent
    {
        Uri GetDownloadableContentUri();
    }
}
