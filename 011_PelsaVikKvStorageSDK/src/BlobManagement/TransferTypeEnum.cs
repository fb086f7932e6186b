/*
 * Names a transfer direction; the type carries an Obsolete marker.
 */
using System;

namespace PelsaVik.KvStorage.SDK.BlobManagement
{
    [Obsolete("This type is no longer used.")]
    public enum TransferTypeEnum
    {
        Download,
        Upload
    }
}
