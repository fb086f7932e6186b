/*
 * Converts Azure DataMovement progress reports into BlobTransferProgressChangedEventArgs for the
 * caller's progress sink. Speed, remaining time and percentage come from one
 * BlobTransferCalculator created with the adapter, so timing starts when the adapter is built.
 */
using System;
using Azure.Storage.DataMovement;

namespace PelsaVik.KvStorage.SDK.BlobManagement
{
    internal class UploadProgressAdapter : IProgress<DataTransferProgress>
    {
        private readonly IProgress<BlobTransferProgressChangedEventArgs> _target;
        private readonly long _streamLength;
        private readonly BlobTransferCalculator _calculator;

        public UploadProgressAdapter(IProgress<BlobTransferProgressChangedEventArgs> target, long streamLength)
        {
            _target = target;
            _streamLength = streamLength;
            _calculator = new BlobTransferCalculator(streamLength);
        }

        public void Report(DataTransferProgress value)
        {
            // A null BytesTransferred counts as 0, which makes the calculator fall back to its
            // default speed.
            var (speed, timeRemaining) = _calculator.Calculate(value.BytesTransferred.GetValueOrDefault());
            var percentComplete = _calculator.PercentComplete(value.BytesTransferred.GetValueOrDefault());

            // A null target is allowed; reports are then dropped.
            _target?.Report(new BlobTransferProgressChangedEventArgs(
                bytesSent: value.BytesTransferred.GetValueOrDefault(),
                totalBytesToSend: _streamLength,
                progressPercentage: percentComplete,
                speed: speed,
                timeRemaining: timeRemaining));
        }
    }
}
