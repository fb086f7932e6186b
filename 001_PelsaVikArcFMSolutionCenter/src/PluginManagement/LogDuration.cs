/*
 * Times a block from construction to disposal and writes an information log only when it took over
 * one second, tagging the message with the managed id of the thread that created it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Serilog;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement
{
    internal class LogDuration: IDisposable
    {
        private readonly string _message;
        private Stopwatch _stopwatch;

        public LogDuration(string message)
        {
            _message = $"{message} ThreadId: {Thread.CurrentThread.ManagedThreadId}";
            _stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            // Strict comparison: a block taking exactly 1000 ms is not logged.
            if (_stopwatch.ElapsedMilliseconds > 1000)
            {
                Log.Logger.Information($"Took {_stopwatch.Elapsed} to {_message}");
            }
        }
    }
}
