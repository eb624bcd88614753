/*
 * Exposes Inventor document parameters as MCP server tools that list, create, edit and delete
 * parameters. Each tool resolves the target document from a file path and optional Model State
 * through DocumentUtil.FileName2Doc, then picks the parameter collection by document type. Part
 * and assembly parameters come from the component definition, drawing parameters from the document
 * itself. Every tool returns a Result carrying Success, Message and Data, and turns failures into
 * a failed Result instead of letting exceptions escape. Reads and edits run through
 * InventorContext.Invoke, while deletion runs through InventorContext.InvokeTransaction and
 * reports a transaction status alongside its result.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace JalbeMex.Mcp.Tools;

using Inventor = global::Inventor;

/// <summary>
/// Marks the class for discovery by the MCP server, which registers each McpServerTool-attributed
/// static method under its Name; the Description texts are what a client sees about the tool and
/// its arguments.
/// </summary>
[McpServerToolType]
internal sealed class ParameterTools
{
    /// <summary>
    /// Returns every parameter of the document, or just the one named by paramName, as
    /// ParameterInfo objects built by ObjectInfoUtil. A requested name that does not exist is not
    /// an error: the result is Success with an empty list.
    /// </summary>
    [McpServerTool(Name = "get_document_parameters")]
    [Description(
        "Gets all parameters from an Inventor document, or a specific parameter if paramName is provided. Supports optional Model State parameter.")]
    public static Result<List<ParameterInfo>> GetDocumentParameters(
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "",
        [Description(
            "Optional Model State name to query. If provided, returns parameters for the specified Model State. If empty or not provided, uses the currently active Model State. Model States allow different parameter configurations in the same document file.")]
        string modelStateName = "",
        [Description("The name of the parameter to retrieve. If empty, returns all parameters.")]
        string paramName = "")
    {
        // All Inventor access happens inside this lambda, and its Result is what the tool returns.
        return InventorContext.Invoke(invApp =>
        {
            try
            {
                // FileName2Doc receives both the path and the Model State name; a null document
                // ends the call here, and with an empty path the message reads "Document not
                // found: " with nothing after it.
                var invDoc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                if (invDoc == null)
                {
                    return new Result<List<ParameterInfo>>
                    {
                        Success = false, Message = $"Document not found: {filePath}", Data = null
                    };
                }

                Inventor.Parameters? parameters = null;
                // Parts and assemblies keep their parameters on the ComponentDefinition, drawings
                // directly on the document; any other document type is rejected with its
                // DocumentType in the message.
                switch (invDoc)
                {
                    case Inventor.PartDocument invPartDoc:
                        parameters = invPartDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.AssemblyDocument invAsmDoc:
                        parameters = invAsmDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.DrawingDocument invDrwDoc:
                        parameters = invDrwDoc.Parameters;
                        break;
                    default:
                        return new Result<List<ParameterInfo>>
                        {
                            Success = false,
                            Message = $"Unsupported document type: {invDoc.DocumentType}",
                            Data = null
                        };
                }

                var result = new List<ParameterInfo>();
                // A null, empty or whitespace-only paramName selects all parameters, so "  "
                // behaves like no filter at all.
                var all = string.IsNullOrWhiteSpace(paramName);

                foreach (Inventor.Parameter param in parameters)
                {
                    // The name match uses ordinary string inequality, so it is exact and
                    // case-sensitive: "length" does not select "Length".
                    if (!all && param.Name != paramName) continue;

                    // CreateParameterInfo can return null, and such parameters are silently left
                    // out of the list.
                    var paramInfo = ObjectInfoUtil.CreateParameterInfo(param);
                    if (paramInfo != null)
                    {
                        result.Add(paramInfo);
                    }

                    // In single-name mode the loop stops at the first match, even if its
                    // ParameterInfo was null, so at most one entry is returned.
                    if (!all) break; // single
                }

                // Sorting is skipped for zero or one entry; otherwise names are ordered
                // case-insensitively and ordinally, e.g. "D2", "d10", "Length" becomes "d10",
                // "D2", "Length" because '1' sorts before '2'.
                if (result.Count > 1)
                {
                    result.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                }

                return new Result<List<ParameterInfo>> { Success = true, Message = "Success", Data = result };
            }
            catch (Exception ex)
            {
                // Any exception from the document lookup, the enumeration or ParameterInfo
                // creation is logged with its stack and returned as a failed Result with the
                // exception text.
                var errorMessage = $"Exception while getting parameters: {ex.Message}";
                LoggerService.Get("ParameterTools").LogError(ex, errorMessage);
                return new Result<List<ParameterInfo>>
                {
                    Success = false, Message = errorMessage, Data = null
                };
            }
        });
    }

    /// <summary>
    /// Adds one user parameter, choosing how to create it from the text of value: a boolean
    /// literal, a plain number or else an expression. The name is either checked for uniqueness or
    /// generated, and the new parameter is returned as a ParameterInfo.
    /// </summary>
    [McpServerTool(Name = "create_user_parameter")]
    [Description(
        "Creates a new user parameter in an Inventor document and returns the operation result. " +
        "The value parameter accepts a string that can be a number (e.g., '10', '3.14'), a boolean (e.g., 'true', 'false'), " +
        "or an expression (e.g., 'd0 * 2', 'Length + Width'). Units must be specified (e.g., 'in', 'mm', 'deg'). " +
        "If parameter name is not provided, a default name will be generated (e.g., 'UserParam1', 'UserParam2'). " +
        "Returns a Result<ParameterInfo> with success status, message, and the created parameter information if successful. " +
        "Supports optional Model State parameter.")]
    public static Result<ParameterInfo> CreateUserParameter(
        [Description(
            "The value for the parameter as a string. Can be a number (e.g., '10', '3.14'), a boolean (e.g., 'true', 'false'), or an expression (e.g., 'd0 * 2', 'Length + Width').")]
        string value,
        [Description("The units for the parameter (e.g., 'in', 'mm', 'deg'). Required - must not be empty.")]
        string units,
        [Description(
            "The name of the parameter. If empty or not provided, a default name will be generated (e.g., 'UserParam1', 'UserParam2').")]
        string parameterName = "",
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "",
        [Description(
            "Optional Model State name. If provided, creates the parameter for the specified Model State. If empty or not provided, uses the currently active Model State.")]
        string modelStateName = "")
    {
        return InventorContext.Invoke(invApp =>
        {
            try
            {
                // Validate parameter
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Value and units are validated before any document lookup, so bad input fails
                    // fast without touching Inventor; whitespace-only strings count as empty.
                    var errorMessage = "Value parameter cannot be empty";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }

                // Validate units (required parameter)
                if (string.IsNullOrWhiteSpace(units))
                {
                    // Units are required for every value, including booleans, which later ignore
                    // them in favour of kBooleanUnits.
                    const string errorMessage = "Units parameter cannot be empty";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }

                // Get document
                var invDoc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                if (invDoc == null)
                {
                    var errorMessage = $"Document not found: {filePath}";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }

                // Same document-type mapping as in GetDocumentParameters; the UserParameters
                // member of the chosen collection is where the new parameter gets added.
                Inventor.Parameters? parameters = null;
                switch (invDoc)
                {
                    case Inventor.PartDocument invPartDoc:
                        parameters = invPartDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.AssemblyDocument invAsmDoc:
                        parameters = invAsmDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.DrawingDocument invDrwDoc:
                        parameters = invDrwDoc.Parameters;
                        break;
                }

                // The null-forgiving operator only silences the compiler; the check itself guards
                // against a collection that exposes no UserParameters.
                if (parameters!.UserParameters == null)
                {
                    const string errorMessage = "UserParameters collection is not available";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }

                // Auto-generate parameter name if not provided
                if (string.IsNullOrWhiteSpace(parameterName))
                {
                    // Generation starts one past the total parameter count and counts upward until
                    // a name is free: with 12 parameters it tries UserParam13, and if that exists,
                    // UserParam14, and so on.
                    var counter = parameters.Count + 1;
                    Inventor.Parameter? existingParam = null;
                    do
                    {
                        parameterName = $"UserParam{counter++}";
                        try
                        {
                            // A lookup that throws is taken as "name not in use", so the loop ends
                            // at the first candidate whose lookup fails or yields null.
                            existingParam = parameters[parameterName];
                        }
                        catch
                        {
                            existingParam = null;
                        }
                    } while (existingParam != null); // Keep incrementing until we find a unique name
                }
                else
                {
                    // Check if parameter already exists (only if name was provided)
                    Inventor.Parameter? existingParam = null;
                    try
                    {
                        // The lookup runs against the whole Parameters collection, so a supplied
                        // name clashing with a model or reference parameter is rejected as well,
                        // not just one clashing with a user parameter.
                        existingParam = parameters[parameterName];
                    }
                    catch
                    {
                        existingParam = null;
                    }

                    if (existingParam != null)
                    {
                        var msg = $"Parameter with name already exists: {parameterName}";
                        LoggerService.Get("ParameterTools").LogError(msg);
                        return new Result<ParameterInfo> { Success = false, Message = msg, Data = null };
                    }
                }

                // Try to parse value and determine type
                Inventor.UserParameter? newParameter = null;

                // The order of the checks decides the parameter kind: boolean literal first, then
                // a number in invariant culture, and everything else is handed over as an
                // expression.
                try
                {
                    // Try boolean first
                    if (bool.TryParse(value, out var boolValue))
                    {
                        // bool.TryParse ignores case and surrounding whitespace, so "TRUE" or "
                        // false " become boolean parameters; the caller's units are not used here.
                        newParameter = parameters.UserParameters.AddByValue(parameterName, boolValue,
                            Inventor.UnitsTypeEnum.kBooleanUnits);
                    }
                    // Try numeric
                    else if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture,
                                 out _))
                    {
                        // For numeric values, try to create as numeric parameter
                        var newValue = parameters.GetValueFromExpression(value, units!);
                        // A numeric string such as "10" with units "mm" is first turned into a
                        // value by GetValueFromExpression in those units, and that value is then
                        // added with the same units.
                        newParameter =
                            parameters.UserParameters.AddByValue(parameterName, newValue, units!);
                    }
                    // Treat as expression
                    else
                    {
                        // Text that is neither boolean nor numeric, such as "Length + Width", is
                        // stored as an expression, which can refer to other parameters by name.
                        newParameter =
                            parameters.UserParameters.AddByExpression(parameterName, value, units!);
                    }
                }
                catch (Exception ex)
                {
                    // The returned message holds only the exception text, while the structured log
                    // also records the name, value and units that were attempted.
                    var msg = $"Failed to add user parameter: {ex.Message}";
                    LoggerService.Get("ParameterTools").LogError(ex,
                        "Failed to add user parameter: ParameterName={ParameterName}, Value={Value}, Units={Units}",
                        parameterName, value, units);
                    return new Result<ParameterInfo> { Success = false, Message = msg, Data = null };
                }

                // A null return from the Add call is reported as a failure rather than passed on
                // as an empty success.
                if (newParameter == null)
                {
                    var msg = "Created parameter is null: " + parameterName;
                    LoggerService.Get("ParameterTools").LogError(msg);
                    return new Result<ParameterInfo> { Success = false, Message = msg, Data = null };
                }

                // Create ParameterInfo using ObjectInfoUtil
                ParameterInfo? paramInfo = ObjectInfoUtil.CreateParameterInfo((Inventor.Parameter)newParameter);

                // Success is reported even if CreateParameterInfo returned null, since the
                // parameter itself has already been added.
                return new Result<ParameterInfo>
                {
                    Success = true, Message = "Success", Data = paramInfo
                };
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner Add block, such as failures while
                // resolving the document or its parameter collection.
                var errorMessage = $"Exception while creating user parameter: {ex.Message}";
                LoggerService.Get("ParameterTools").LogError(ex, errorMessage);
                return new Result<ParameterInfo>
                {
                    Success = false, Message = errorMessage, Data = null
                };
            }
        });
    }

    /// <summary>
    /// Applies only the changes whose arguments were supplied to one existing parameter of any
    /// kind. Non-fatal skips are collected into the returned message. Edits run through Invoke
    /// without a transaction, so each setter takes effect as it runs.
    /// </summary>
    [McpServerTool(Name = "edit_parameter")]
    [Description("""
                 Edits properties of an existing parameter in an Inventor document.
                     NOTES:
                     - Only the specified properties are changed; unspecified properties remain unchanged. 
                     - Supports editing name, expression, value, units, comment, precision, IsKey flag, ExposedAsProperty flag, ModelValueType, DisplayFormat, and DisabledActionTypes. 
                     - Some properties may not be settable on certain parameter types (e.g., model parameters, derived parameters). 

                     RETURN VALUE:
                     A Result<ParameterInfo> with success status, message, and the changed parameter information if successful. 
                 """)]
    public static Result<ParameterInfo> EditParameter(
        [Description(
            "The name of the parameter to edit. Required - must match an existing parameter name.")]
        string parameterName,
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "",
        [Description(
            "Optional Model State name. If provided, edits the parameter for the specified Model State. If empty or not provided, uses the currently active Model State.")]
        string modelStateName = "",
        [Description(
            "New name for the parameter. If provided, the parameter will be renamed. Must be unique if specified.")]
        string newName = "",
        [Description(
            "New expression for the parameter. Can be a number, boolean, or expression string (e.g., '10', 'true', 'd0 * 2'). Setting this is equivalent to setting the Value with a constant string. May not be allowed on some parameter types.")]
        string expression = "",
        [Description("New units for the parameter (e.g., 'in', 'mm', 'deg'). May not be allowed on some parameter types.")]
        string? units = null,
        [Description("New comment for the parameter. Use an empty string to clean the comment")]
        string? comment = null,
        [Description(
            "New precision (number of decimal places) for the parameter. Used when applying standard tolerance.")]
        int? precision = null,
        [Description(
            "Whether this parameter is a key parameter. Key parameters are typically those that need to be easily accessed and are designated as key to be filtered out from the rest of the parameters.")]
        bool? isKey = null,
        [Description("Whether this parameter is exposed as a property of the document.")]
        bool? exposedAsProperty = null,
        [Description("The method used to compute the model value. Only applicable for numeric unit types.")]
        Inventor.ModelValueTypeEnum? modelValueType = null,
        [Description("The display format for the parameter.")]
        Inventor.ParameterDisplayFormatEnum? displayFormat = null,
        [Description("The action types that are disabled for this parameter.")]
        Inventor.ActionTypeEnum? disabledActionTypes = null)
    {
        return InventorContext.Invoke(invApp =>
        {
            try
            {
                // Validate input
                if (string.IsNullOrWhiteSpace(parameterName))
                {
                    // The parameter name is the only required argument; with nothing else supplied
                    // the call still succeeds and just returns the parameter's current info.
                    const string errorMessage = "Parameter name cannot be empty";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }


                // Get document
                var invDoc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                if (invDoc == null)
                {
                    var errorMessage = $"Document not found: {filePath}";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }

                // Left without an initializer because the default branch returns, so every path
                // that continues has assigned it.
                Inventor.Parameters? parameters;

                switch (invDoc)
                {
                    case Inventor.PartDocument invPartDoc:
                        parameters = invPartDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.AssemblyDocument invAsmDoc:
                        parameters = invAsmDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.DrawingDocument invDrwDoc:
                        parameters = invDrwDoc.Parameters;
                        break;
                    default:
                        var errorMessage = $"Document type does not support parameters: {invDoc.DocumentType}";
                        LoggerService.Get("ParameterTools").LogError(errorMessage);
                        return new Result<ParameterInfo>
                        {
                            Success = false, Message = errorMessage, Data = null
                        };
                }

                // Try to get the parameter
                Inventor.Parameter? foundParameter = null;
                try
                {
                    // The lookup searches the whole collection, so model, reference and user
                    // parameters can all be edited; a lookup that throws counts as not found.
                    foundParameter = parameters[parameterName];
                }
                catch
                {
                    foundParameter = null;
                }

                if (foundParameter == null)
                {
                    var errorMessage = $"Parameter not found: {parameterName}";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return new Result<ParameterInfo> { Success = false, Message = errorMessage, Data = null };
                }

                // Collects notes about skipped updates, each ending in CRLF; the out-of-date
                // notice is appended at the end.
                var message = "";
                try
                {
                    // Update name if specified
                    if (!string.IsNullOrWhiteSpace(newName) && newName != parameterName)
                    {
                        // Check if new name already exists
                        Inventor.Parameter? existingParam = null;
                        try
                        {
                            // Only runs when newName differs from the current name by exact,
                            // case-sensitive comparison; a lookup that throws means the name is
                            // free.
                            existingParam = parameters[newName];
                        }
                        catch
                        {
                            existingParam = null;
                        }

                        // A hit is rejected only if it is a different object from the parameter
                        // being edited, so a lookup that returns the same parameter does not block
                        // the rename.
                        if (existingParam != null && existingParam != foundParameter)
                        {
                            var msg = $"Parameter with new name already exists: {newName}";
                            LoggerService.Get("ParameterTools").LogError(msg);
                            return new Result<ParameterInfo> { Success = false, Message = msg, Data = null };
                        }

                        // The rename is applied before the other setters, and parameterName is
                        // switched to the new name so the failure log below names the parameter as
                        // it is now called.
                        foundParameter.Name = newName;
                        parameterName = newName; // Update for use in ParameterInfo
                    }

                    // Update the expression if specified
                    if (!string.IsNullOrWhiteSpace(expression))
                    {
                        // Reference parameters keep their expression and get a note in the message
                        // instead of an error; every other type gets the new expression assigned.
                        // Because of the whitespace check, an expression cannot be set to empty.
                        switch (foundParameter)
                        {
                            case Inventor.ReferenceParameter:
                                // Reference parameters may not allow expression changes
                                message += $"Expression update skipped: ReferenceParameters cannot be updated\r\n";
                                break;
                            default:
                                foundParameter.Expression = expression;
                                break;
                        }
                    }

                    // Update units if specified
                    if (units != null)
                    {
                        // Units are checked against null rather than emptiness, so an empty string
                        // does reach the setter; non-user parameters are skipped with a note.
                        if (foundParameter is Inventor.UserParameter)
                        {
                            foundParameter.Units = units;
                        }
                        else
                        {
                            message += $"Units update skipped: only UserParameters support unit changes\r\n";
                        }
                    }

                    // Update comment if specified
                    if (comment != null)
                    {
                        // Null leaves the comment alone while an empty string clears it, which is
                        // why comment is a nullable string rather than defaulting to "".
                        foundParameter.Comment = comment;
                    }

                    // Update precision if specified
                    if (precision.HasValue)
                    {
                        // Each remaining nullable argument is applied only when it has a value, in
                        // the order written; any setter may throw on a parameter type that rejects
                        // it.
                        foundParameter.Precision = precision.Value;
                    }

                    // Update IsKey if specified
                    if (isKey.HasValue)
                    {
                        foundParameter.IsKey = isKey.Value;
                    }

                    // Update ExposedAsProperty if specified
                    if (exposedAsProperty.HasValue)
                    {
                        foundParameter.ExposedAsProperty = exposedAsProperty.Value;
                    }

                    // Update ModelValueType if specified
                    if (modelValueType.HasValue)
                    {
                        foundParameter.ModelValueType = modelValueType.Value;
                    }

                    // Update DisplayFormat if specified
                    if (displayFormat.HasValue)
                    {
                        foundParameter.DisplayFormat = displayFormat.Value;
                    }

                    // Update DisabledActionTypes if specified
                    if (disabledActionTypes.HasValue)
                    {
                        foundParameter.DisabledActionTypes = disabledActionTypes.Value;
                    }
                }
                catch (Exception ex)
                {
                    // Changes applied before the failing setter are not undone here, so the
                    // parameter can be left partly edited, e.g. renamed but without the new
                    // expression.
                    var msg = $"Failed to update parameter: {ex.Message}";
                    LoggerService.Get("ParameterTools").LogError(ex, "Failed to update parameter: ParameterName={ParameterName}", parameterName);
                    return new Result<ParameterInfo> { Success = false, Message = msg, Data = null };
                }

                // Create ParameterInfo using ObjectInfoUtil
                var paramInfo = ObjectInfoUtil.CreateParameterInfo(foundParameter);
                // The notice is appended on every successful call, even when no argument changed
                // anything.
                message += $"The model is out of date due to parameter changes. Update the document to reflect the changes.";

                // Success stays true even if some updates were skipped, e.g. an expression on a
                // reference parameter plus units on a model parameter give two notes followed by
                // the notice.
                return new Result<ParameterInfo>
                {
                    Success = true, Message = message, Data = paramInfo
                };
            }
            catch (Exception ex)
            {
                var errorMessage = $"Exception while updating parameter: {ex.Message}";
                LoggerService.Get("ParameterTools").LogError(ex, errorMessage);
                return new Result<ParameterInfo>
                {
                    Success = false, Message = errorMessage, Data = null
                };
            }
        });
    }

    /// <summary>
    /// Deletes a list of user parameters in two passes: every name is validated and resolved first,
    /// then each resolved parameter is deleted. Paths that stop before any deletion report Cancel,
    /// while a failure during deletion or an unexpected exception reports Rollback.
    /// </summary>
    [McpServerTool(Name = "delete_parameters")]
    [Description("Deletes one or more user parameters from an Inventor document. Only user parameters can be deleted; model parameters, reference parameters,\r\n            and derived parameters are owned by features or external references and cannot be deleted directly.\r\n            BATCH OPERATIONS: Accepts an array of parameter names, allowing you to delete multiple parameters in a single call. \r\n            IMPORTANT - Error Handling: If ANY parameter fails to delete (not found, not a user parameter, or referenced by other expressions/features), \r\n            the entire operation fails and no deletions are committed. All parameter names are validated before any deletion begins. \r\n            IMPORTANT - Dependencies: If a parameter is referenced by other expressions or features, the delete will fail. \r\n            Use get_document_parameters first to check parameter dependents before attempting deletion. \r\n            Returns a list of deleted parameter names if all were successfully deleted.")]
    public static Result<List<string>> DeleteParameters(
        [Description(
            "Array of parameter names to delete. All must be existing user parameters. At least one name is required.")]
        List<string> parameterNames,
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "",
        [Description(
            "Optional Model State name. If provided, deletes parameters for the specified Model State. If empty or not provided, uses the currently active Model State.")]
        string modelStateName = "")
    {
        // The lambda returns a status and a Result as a tuple. The transaction name is computed in
        // DeleteParameters itself, outside the lambda, so MethodBase.GetCurrentMethod refers to
        // this tool method.
        return InventorContext.InvokeTransaction(invApp =>
        {
            try
            {
                // Validate parameter names list
                if (parameterNames == null || parameterNames.Count == 0)
                {
                    // An empty or null list is logged as a warning, unlike the other validation
                    // failures, and nothing has been touched yet, so the status is Cancel.
                    var errorMessage = "No parameter names provided for deletion";
                    LoggerService.Get("ParameterTools").LogWarning(errorMessage);
                    return (ETxnStatus.Cancel,
                        new Result<List<string>> { Success = false, Message = errorMessage, Data = null });
                }

                // Get document
                var invDoc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                if (invDoc == null)
                {
                    var errorMessage = $"Document not found: {filePath}";
                    LoggerService.Get("ParameterTools").LogError(errorMessage);
                    return (ETxnStatus.Cancel,
                        new Result<List<string>> { Success = false, Message = errorMessage, Data = null });
                }

                Inventor.Parameters? parameters = null;

                // Same document-type mapping as in the other tools, but an unsupported type
                // returns Cancel before any parameter is examined.
                switch (invDoc)
                {
                    case Inventor.PartDocument invPartDoc:
                        parameters = invPartDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.AssemblyDocument invAsmDoc:
                        parameters = invAsmDoc.ComponentDefinition.Parameters;
                        break;
                    case Inventor.DrawingDocument invDrwDoc:
                        parameters = invDrwDoc.Parameters;
                        break;
                    default:
                        var errorMessage = $"Document type does not support parameters: {invDoc.DocumentType}";
                        LoggerService.Get("ParameterTools").LogError(errorMessage);
                        return (ETxnStatus.Cancel,
                            new Result<List<string>>
                            {
                                Success = false, Message = errorMessage, Data = null
                            });
                }

                // First pass: Validate ALL parameters before deleting ANY
                // Only UserParameters can be deleted
                List<Inventor.UserParameter> parametersToDelete = [];

                // The first blank name or unresolvable name aborts the whole call with Cancel, so
                // a list like ["Width", "", "Height"] deletes nothing, not even Width.
                foreach (var paramName in parameterNames)
                {
                    if (string.IsNullOrWhiteSpace(paramName))
                    {
                        var msg = "Parameter name cannot be empty or whitespace";
                        LoggerService.Get("ParameterTools").LogError(msg);
                        return (ETxnStatus.Cancel,
                            new Result<List<string>> { Success = false, Message = msg, Data = null });
                    }

                    // Try to get the user parameter
                    Inventor.UserParameter? userParam = null;
                    try
                    {
                        // Looking the name up in UserParameters restricts deletion to user
                        // parameters; a lookup that throws is treated as no such user parameter.
                        userParam = parameters.UserParameters[paramName];
                    }
                    catch
                    {
                        userParam = null;
                    }

                    if (userParam == null)
                    {
                        // Check if it exists as a different parameter type
                        Inventor.Parameter? foundParam = null;
                        try
                        {
                            // This second lookup only decides which error text to give: the
                            // parameter exists but is not a user parameter, or it does not exist
                            // at all.
                            foundParam = parameters[paramName];
                        }
                        catch
                        {
                            foundParam = null;
                        }

                        var errorMsg = foundParam != null
                            ? $"Parameter '{paramName}' is not a user parameter and cannot be deleted. Only user parameters can be deleted."
                            : $"Parameter not found: {paramName}";

                        LoggerService.Get("ParameterTools").LogError(errorMsg);
                        return (ETxnStatus.Cancel,
                            new Result<List<string>> { Success = false, Message = errorMsg, Data = null });
                    }

                    // Names are not deduplicated, so a name listed twice is resolved and collected
                    // twice, and Delete is later called for each entry.
                    parametersToDelete.Add(userParam);
                }

                // Second pass: Delete all validated parameters
                List<string> deletedParamNames = [];

                // Deletion follows the order of the input list; the first Delete that throws stops
                // the loop and returns Rollback, and names deleted before it are dropped from the
                // result.
                foreach (var param in parametersToDelete)
                {
                    // The name is read before Delete so it is still available for the result list
                    // and the error message once the parameter has been removed.
                    var paramName = param.Name;
                    try
                    {
                        param.Delete();
                        deletedParamNames.Add(paramName);
                    }
                    catch (Exception ex)
                    {
                        var msg = $"Failed to delete parameter '{paramName}': {ex.Message}";
                        LoggerService.Get("ParameterTools").LogError(ex,
                            "Failed to delete parameter: ParameterName={ParameterName}", paramName);
                        return (ETxnStatus.Rollback,
                            new Result<List<string>> { Success = false, Message = msg, Data = null });
                    }
                }

                var deletedCount = deletedParamNames.Count;
                // The plural suffix is added only when more than one name was deleted: one gives
                // "deleted 1 parameter", three give "deleted 3 parameters".
                return (ETxnStatus.Ok,
                    new Result<List<string>>
                    {
                        Success = true,
                        Message =
                            $"Successfully deleted {deletedCount} parameter{(deletedCount > 1 ? "s" : "")}",
                        Data = deletedParamNames
                    });
            }
            catch (Exception ex)
            {
                // An unexpected exception anywhere in the lambda, including while resolving the
                // document, is reported with Rollback rather than Cancel.
                var errorMessage = $"Exception while deleting parameters: {ex.Message}";
                LoggerService.Get("ParameterTools").LogError(ex, errorMessage);
                return (ETxnStatus.Rollback,
                    new Result<List<string>> { Success = false, Message = errorMessage, Data = null });
            }
        }, InvMcpToolsUtil.GetToolTxnName(MethodBase.GetCurrentMethod())!); // Transaction wrapper
    }
}
