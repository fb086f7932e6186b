using System;
using System.IO;
using System.Threading;

namespace PelsaVik.Services.Common.SDK
{
    /// <summary>
    /// Passes writes and reads on to the inner stream, reporting the bytes moved so far and
    /// stopping when the token is cancelled.
    /// </summary>
    public class ProgressReportingStreamWrapper : Stream
    {
        private readonly Stream _inner;
        private readonly IProgress<long> _progress;
        private readonly CancellationToken _cancellationToken;
        private readonly bool _leaveOpen;
        private long _total;

        public ProgressReportingStreamWrapper(Stream inner, IProgress<long> progress, CancellationToken cancellationToken, bool leaveOpen)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _progress = progress;
            _cancellationToken = cancellationToken;
            _leaveOpen = leaveOpen;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => _inner.CanSeek;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set => _inner.Position = value;
        }

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);

        public override void SetLength(long value) => _inner.SetLength(value);

        public override int Read(byte[] buffer, int offset, int count)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var read = _inner.Read(buffer, offset, count);
            Report(read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            _inner.Write(buffer, offset, count);
            Report(count);
        }

        private void Report(int count)
        {
            _total += count;
            _progress?.Report(_total);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_leaveOpen)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
