// Stand-in for Azure.Storage.DataMovement's local file resources (not served).
using System;

namespace Azure.Storage.DataMovement
{
    public class LocalFilesStorageResourceProvider
    {
        public StorageResource FromFile(string filePath) => new LocalFileStorageResource(filePath);
    }

    internal class LocalFileStorageResource : StorageResource
    {
        public LocalFileStorageResource(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }

        public override Uri Uri => new Uri(Path);
    }
}
