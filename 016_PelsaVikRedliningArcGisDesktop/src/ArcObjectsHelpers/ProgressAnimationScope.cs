/*
 * Shows and plays the ArcMap status-bar progress animation for the span of a using block. The
 * static Start creates the scope and begins the animation, and Dispose stops and hides it.
 */
using System;
using ESRI.ArcGIS.Framework;

namespace PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers {

    internal sealed class ProgressAnimationScope : IDisposable {
        private readonly IApplication _app;

        private ProgressAnimationScope(IApplication app) {
            _app = app;
        }

        public void Dispose() {
            Stop();
        }

        private void Start() {
            var sb = _app.StatusBar;
            sb.ProgressAnimation.Show();
            sb.PlayProgressAnimation(true);
            // Pumps pending window messages so the status bar repaints while the calling UI thread
            // stays busy.
            System.Windows.Forms.Application.DoEvents();
        }

        private void Stop() {
            var sb = _app.StatusBar;
            sb.PlayProgressAnimation(false);
            sb.ProgressAnimation.Hide();
            System.Windows.Forms.Application.DoEvents();
        }

        public static ProgressAnimationScope Start(IApplication app) {
            var scope = new ProgressAnimationScope(app);
            scope.Start();
            return scope;
        }
    }
}
