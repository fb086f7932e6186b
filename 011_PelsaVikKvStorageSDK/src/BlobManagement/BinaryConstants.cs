/*
 * Byte-size units as powers of 1024; GiB is typed long.
 */
namespace PelsaVik.KvStorage.SDK.BlobManagement
{
    internal static class BinaryConstants
    {
        public const int KiB = 1024;
        public const int MiB = KiB * KiB;
        public const long GiB = KiB * KiB * KiB;
    }
}
