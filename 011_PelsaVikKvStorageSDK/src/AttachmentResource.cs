using System;
using System.IO;
using System.Net.Http.Headers;

namespace PelsaVik.KvStorage.SDK
{
    /// <summary>
    /// Describes an upload by a stream factory, file path, name and content type; only FromFilePath
    /// fills in the first three.
    /// </summary>
    public class AttachmentResource
    {
        /// <summary>
        /// Gets or sets a factory callback to create the attachment stream. The
        /// client will call this function after serializing the resource, and provide
        /// an opportunity for the caller to successfully dispose the stream after
        /// the operation completes.
        /// </summary>
        public Func<Stream> AttachmentStreamFactory { get; set; }

        /// <summary>
        /// Gets or sets the file path to the attachment.
        /// </summary>
        public string AttachmentFilePath { get; set; }

        /// <summary>
        /// Gets or sets the name the attachment should receive and be persisted with.
        /// </summary>
        public string AttachmentName { get; set; }

        /// <summary>
        /// Gets or sets the attachment content type.
        /// </summary>
        public MediaTypeHeaderValue ContentType { get; set; }

        /// <summary>
        /// Create an attachment from a file on disk
        /// </summary>
        /// <param name="path">the path to the file</param>
        /// <returns></returns>
        public static AttachmentResource FromFilePath(string path)
        {
            // The file is opened lazily and anew on each factory call, so a missing file only
            // fails when the stream is requested. ContentType stays null.
            return new AttachmentResource
            {
                AttachmentStreamFactory = () => File.OpenRead(path),
                AttachmentFilePath = path,
                AttachmentName = Path.GetFileName(path)
            };
        }
    }
}
