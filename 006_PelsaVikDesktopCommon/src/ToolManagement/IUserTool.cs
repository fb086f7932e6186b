using System;
using System.ComponentModel;

namespace PelsaVik.Desktop.Common.ToolManagement;

/// <summary>
/// User tools manage one or more input interactions with the user.
/// </summary>
/// <remarks>
/// Implementations are responsible for choosing the proper event handler for whatever tool interaction(s) they use. In the most common case,
/// tools given map input decide to use the MapView's async event handlers via the extensions in IUserToolExtensions. Doing so will queue
/// these events on the Renderer. The user tool is responsible for kicking off a tool interaction and then finishing it. Essentially, from
/// spawn to fini.
/// </remarks>
public interface IUserTool : IDisposable
{
    /// <summary>
    /// True if this tool responds to user input.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// True if this tool is tracked by the ToolManager and was the most recent tool activated.
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Make this the active tool. Called in InteractiveTools.StartTracking.  Inheritors
    /// should do any needed user interface setup here.
    /// </summary>
    void Activate();

    /// <summary>
    /// Called by ToolManager when this tool is deactivated. Override to cancel and/or
    /// clean up any tool-specific state. Inheritors should do any needed user interface
    /// cleanup here.
    /// </summary>
    /// <remarks>
    /// This is called by the ToolManager when it is given a different tool to activate.
    /// When a tool wishes to deactivate itself, it may call the protected TryDeactivate'
    /// method which asks the ToolManager to use our fallback tool.
    /// </remarks>
    /// <returns>Return false if the tool wants to avoid deactivation.</returns>
    bool Deactivate();

    /// <summary>
    /// Called by ToolManager when a different tool is being activated. Returns true if the
    /// tool should cancel its interaction, false if interaction can continue. This method
    /// must not perform the cancellation. That operation must be performed later during deactivation.
    /// </summary>
    bool Cancel();

    /// <summary>
    /// Called by ToolManager before attempting to activate a tool.  Returns true if the
    /// tool is available for activation, false otherwise. When a tool is unable to activate
    /// itself, the ToolManager uses the default tool.
    /// </summary>
    bool CanActivate();

    /// <summary>
    /// Called by ToolManager before all other _Activating_ tools.
    /// Should not modify application state. By convention, if an instance wants to cancel activation,
    /// the instance should set CancelEventArgs.Cancel to true.
    /// </summary>
    event CancelEventHandler Activating;

    /// <summary>
    /// Called _after_ all other tools 1. are Canceled, 2. have been Deactivated, and 3. have received their Deactivated event. 
    /// </summary>
    event EventHandler Activated;

    /// <summary>
    /// Called immediately before a tool is Deactivated, so all other tools will not have been Canceled, and will not have been
    /// actually Deactivated. They will, however, have received the Deactivating event.
    /// </summary>
    event EventHandler Deactivated;

    /// <summary>
    /// Called when User Tool is fully deactivated, meaning no other tools have been activated. This should be called before Dispose.
    /// </summary>
    event EventHandler Disposing;
}
