// Stand-in for AuthenticodeExaminer's FileInspector, RevocationChecking and SignatureCheckResult
// (package not served). Verifying an Authenticode signature needs the Windows trust provider, which
// is not here, so Validate never reports Valid: a file whose PE header holds no certificate table
// is NoSignature, one that holds a signature is UnknownProvider (present but not verifiable).
using System.IO;

namespace AuthenticodeExaminer
{
    public enum RevocationChecking
    {
        None,
        Offline,
        Online
    }

    public enum SignatureCheckResult
    {
        Valid,
        NoSignature,
        UnknownProvider
    }

    public class FileInspector
    {
        private const int CertificateTableIndex = 4;
        private readonly string _filePath;

        public FileInspector(string filePath)
        {
            _filePath = filePath;
        }

        public SignatureCheckResult Validate(RevocationChecking revocationChecking = RevocationChecking.Online)
        {
            return HasCertificateTable() ? SignatureCheckResult.UnknownProvider : SignatureCheckResult.NoSignature;
        }

        /// <summary>
        /// Reads the PE optional header's certificate table entry; a file that is not a PE image has none.
        /// </summary>
        private bool HasCertificateTable()
        {
            using (var reader = new BinaryReader(File.OpenRead(_filePath)))
            {
                var stream = reader.BaseStream;
                if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
                {
                    return false;
                }
                stream.Position = 0x3C;
                var peHeader = reader.ReadInt32();
                if (peHeader < 0 || peHeader + 24 + 2 > stream.Length)
                {
                    return false;
                }
                stream.Position = peHeader;
                if (reader.ReadUInt32() != 0x00004550)
                {
                    return false;
                }
                var optionalHeader = peHeader + 24;
                stream.Position = optionalHeader;
                var magic = reader.ReadUInt16();
                var directories = optionalHeader + (magic == 0x20B ? 112 : 96);
                var entry = directories + CertificateTableIndex * 8;
                if (entry + 8 > stream.Length)
                {
                    return false;
                }
                stream.Position = entry;
                var address = reader.ReadUInt32();
                var size = reader.ReadUInt32();
                return address != 0 && size != 0;
            }
        }
    }
}
