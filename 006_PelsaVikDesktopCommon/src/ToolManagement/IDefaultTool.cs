namespace PelsaVik.Desktop.Common.ToolManagement;

/// <summary>
/// The tool that is active when no other tool is.
/// </summary>
public interface IDefaultTool : IUserTool
{
}
