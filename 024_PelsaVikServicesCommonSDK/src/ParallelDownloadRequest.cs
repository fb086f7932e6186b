namespace PelsaVik.Services.Common.SDK
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Only Uri and FileInfo are required; FileBufferSize must be positive.
    /// </summary>
    public class ParallelDownloadRequest
    {
        /// <summary>
        /// URI of the file to be downloaded
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// File Output Information 
        /// </summary>
        public FileInfo FileInfo { get; set; }


        #region Optional Inputs

        /// <summary>
        /// When specified, downloaded files will be saved to this give Stream Object
        /// </summary>
        [Obsolete("This property will be removed in a future release. Please utilize the FileInfo property instead.")]
        public Stream OutputStream { get; set; }


        private int _partitions = 20;

        /// <summary>
        /// Number of file splits to be downloaded in parallel.
        /// </summary>
        [Obsolete("Please use the MaxRecommendedPartSize instead of this", true)]
        public int Partitions
        {
            set
            {
                // Capped at 999 to match the three-digit part file suffix.
                this._partitions = value > 999 
                    ? 999 // MAX_TPK_PARTITIONS
                    : value;
            }
            get => _partitions;
        }
        
        /// <summary>
        /// When specified, progress reported on this interface.
        /// </summary>
        public IProgress<TransferProgressChangedEventArgs> Progress { get; set; } =
            NullProgress<TransferProgressChangedEventArgs>.Shared.Value;

        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        /// <summary>
        /// byte buffer size when reading stream from source 
        /// </summary>
        public int FileBufferSize { get; set; } = 1048576; // 1MB

        public int Parallelism { get; set; } = 10;

        /// <summary>
        /// Maximum number of bytes that can be downloaded
        /// in parallel as a single file part.
        /// </summary>
        public int MaxRecommendedPartSize { get; set; } = 4194304; // 4MB

        #endregion Optional Inputs
    }
}
