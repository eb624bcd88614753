/*
 * Exposes one MCP tool that finds an Inventor design project by file path, optionally activates
 * it, and returns its details in a Result. All Inventor calls run inside the delegate passed to
 * InventorContext.Invoke. Exceptions inside that delegate come back as a Result with Success
 * false, while a failed activation is only logged.
 */
using System.ComponentModel;

using Microsoft.Extensions.Logging;

using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;

using JalbeMex.Mcp.Utilities;

using ModelContextProtocol.Server;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Provides MCP tools for querying and managing Inventor projects.
/// </summary>
[McpServerToolType]
internal sealed class ProjectTools
{
    /// <summary>
    /// With both parameters left at their defaults, a call queries the project without activating
    /// anything.
    /// </summary>
    [McpServerTool(Name = "get_project_info"), Description("Get information about the active Inventor project, or one specified by file path. Optionally activate the project if it is not already active. Note: Activating a project requires all documents to be closed in Inventor.")]
    public static Result<ProjectInfo> GetProjectInfo(
        [Description("The full path to the Inventor project. If empty, returns information about the active project. Can query information about any project by file path, whether it is currently active or not.")] string projectFilePath = "",
        [Description("If true, activates the project if it is not already active. This requires all documents to be closed in Inventor. Defaults to false.")] bool activate = false)
    {
        // Whatever the delegate returns becomes the method's result, so every branch below returns
        // a Result.
        return InventorContext.Invoke<Result<ProjectInfo>>(InvApp =>
        {
            try
            {
                // Handles the case where the project is not active
                var project = ProjectExtension.FileName2Project(projectFilePath);
                
                // The failure message depends on whether a path was supplied: an empty path
                // reports that no project is active, otherwise the path is echoed back.
                if (project is null)
                {
                    return new Result<ProjectInfo>
                    {
                        Success = false,
                        Message = string.IsNullOrEmpty(projectFilePath)
                            ? "No active project found"
                            : $"Project not found: {projectFilePath}",
                        Data = null
                    };
                }

                // Activate the project if requested and it's not already active
                if (activate && project != InvApp.DesignProjectManager.ActiveDesignProject)
                {
                    // Activation is tried only when requested and the project differs from the
                    // active one, so activate=true on the already active project skips this block.
                    try
                    {
                        project.Activate(activateDependents: true);
                    }
                    catch (Exception activateEx)
                    {
                        // Log the activation failure but continue with project info
                        var errorMsg = $"Failed to activate project: {activateEx.Message}";
                        // Only logged; the Result below still has Success true, so Success alone
                        // does not show whether activation happened.
                        LoggerService.Get("ProjectTools").LogError(activateEx, errorMsg);
                    }
                }

                // Create project info
                var projectInfo = ObjectInfoUtil.CreateProjectInfo(InvApp, project);

                return new Result<ProjectInfo>
                {
                    Success = true,
                    Message = "Success",
                    Data = projectInfo
                };
            }
            catch (Exception ex)
            {
                var errorMsg = $"Exception while getting project info: {ex.Message}";
                // Any other exception raised while resolving the project or building its info ends
                // here and is returned as Message, with Data null.
                LoggerService.Get("ProjectTools").LogError(ex, errorMsg);
                
                return new Result<ProjectInfo>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = null
                };
            }
        });
    }
}
