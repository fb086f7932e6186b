/*
 * Tracks user tools, exposing the currently active one and a default tool.
 */
namespace PelsaVik.Desktop.Common.ToolManagement;

public interface IToolManager
{
    void StartTracking(IUserTool tool);

    void StopTracking(IUserTool tool);

    IUserTool ActiveTool { get; }

    IDefaultTool DefaultTool { get; }
}
