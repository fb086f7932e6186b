/*
 * Coordinates tracked IUserTool instances by listening to their events. When a tool raises
 * Activating, the current ActiveTool is asked to deactivate; if it refuses, the activation is
 * cancelled, and otherwise the manager waits for the tool's Activated event before recording it as
 * ActiveTool. When the active tool later deactivates on its own, the default tool is activated. A
 * tool that raises Disposing is dropped from tracking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PelsaVik.Desktop.Common.ToolManagement
{
    /// <summary>
    /// Base implementation to track when <see cref="IUserTool"/>'s become active and keep track of
    /// the current active tool.
    /// </summary>
    public class ToolManagerBase : IToolManager
    {
        private readonly List<IUserTool> _tools = new();

        public ToolManagerBase(IEnumerable<IUserTool> tools, IDefaultTool defaultTool)
        {
            foreach (var tool in tools)
            {
                StartTracking(tool);
            }
            DefaultTool = defaultTool;
            // If the default tool is also among the tracked tools, its Activating and Activated
            // events reach this manager here, so it becomes ActiveTool.
            DefaultTool?.Activate();
        }

        public IUserTool ActiveTool { get; private set; }

        /// <summary>
        /// Gets the default tool.
        /// </summary>
        /// <value>
        /// The default tool.
        /// </value>
        public IDefaultTool DefaultTool { get; }

        public void StartTracking(IUserTool tool)
        {
            // A duplicate registration is ignored, so handlers are never attached twice.
            if (_tools.Contains(tool))
            {
                return;
            }
            tool.Activating += ToolActivating;
            tool.Disposing += ToolDisposing;
            _tools.Add(tool);
        }

        public void StopTracking(IUserTool tool)
        {
            if (!_tools.Contains(tool))
            {
                return;
            }

            tool.Disposing -= ToolDisposing;
            tool.Activating -= ToolActivating;
            // Deactivated and Activated are attached only at certain moments, so both are removed
            // unconditionally; removing a handler that is not attached has no effect.
            tool.Deactivated -= ToolDeactivated;
            tool.Activated -= ToolActivated;
            _tools.Remove(tool);
        }

        private void SetActiveTool(IUserTool tool)
        {
            // Activated is handled once per approved activation: it is attached in ToolActivating
            // and removed here, so only a tool whose activation was approved is recorded.
            tool.Activated -= ToolActivated;
            ActiveTool = tool;
            // Listening for Deactivated only on the active tool lets the manager fall back to the
            // default tool when that tool deactivates.
            ActiveTool.Deactivated += ToolDeactivated;
        }

        private void ToolActivating(object sender, CancelEventArgs e)
        {
            var tool = sender as IUserTool;
            if (tool == ActiveTool)
            {
                return;
            }

            var result = true;

            if (ActiveTool != null)
            {
                // The handler is detached before Deactivate so that this manager-driven
                // deactivation does not activate the default tool in the middle of a switch.
                ActiveTool.Deactivated -= ToolDeactivated;
                result = ActiveTool.Deactivate();
            }

            if (result)
            {
                tool.Activated += ToolActivated;
            }
            else
            {
                // When the current tool refuses to deactivate, its Deactivated handler is restored
                // and the new activation is cancelled through e.Cancel.
                ActiveTool.Deactivated += ToolDeactivated;
                e.Cancel = true;
            }
        }

        private void ToolActivated(object sender, EventArgs e)
        {
            SetActiveTool(sender as IUserTool);
        }

        private void ToolDeactivated(object sender, EventArgs eventArgs)
        {
            DefaultTool?.Activate();
        }

        private void ToolDisposing(object sender, EventArgs e)
        {
            StopTracking(sender as IUserTool);
        }
    }
}
