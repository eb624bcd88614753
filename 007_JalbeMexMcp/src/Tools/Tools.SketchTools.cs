/*
 * Exposes MCP tools that add 2D geometry (rectangle, circle, line, arc, point) to a planar sketch
 * in the active Inventor part document, plus one tool that leaves sketch edit mode. Each geometry
 * tool runs inside InventorContext.Invoke and checks for an active part document. It then gets a
 * sketch from GetOrCreateSketch and converts millimetre inputs to centimetres by dividing by 10.
 * After adding the geometry, it can add dimension constraints through the matching
 * Add...Dimensions helper, and it returns a Result<SketchFeature> describing the request. The
 * shared state is the sketch left in edit mode: later calls without newSketch add to it, and
 * exit_sketch_edit ends it. Exceptions are caught and returned as a failed Result, while dimension
 * failures are only logged as warnings.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Inventor;
using ModelContextProtocol.Server;
using JalbeMex.Mcp.Schema.SketchTools;
using JalbeMex.McpFramework.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.Mcp.Utilities;
using Microsoft.Extensions.Logging;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Sketch tools for creating 2D sketch geometry
/// </summary>
[McpServerToolType]
[InvMcpToolQualifier("PMxPartSketchEnvironment")]
internal sealed class SketchTools
{
    /// <summary>
    /// The Description text is what the MCP client reads, so it is part of the tool's contract.
    /// Sizes and start coordinates are in millimetres; a negative width or height just places the
    /// second corner left of or below the first.
    /// </summary>
    [McpServerTool(Name = "create_sketch_rectangle")]
    [Description(@"Create a 2D rectangle sketch that can be extruded into 3D parts. Perfect for creating structural components, brackets, flanges, and custom parts.

COMMON USE CASES:
• L Brackets: Create rectangle for main body, then another rectangle positioned for the flange
• Mounting Plates: Base rectangles with holes
• Structural Components: Beams, angles, channels

CORRECT L-BRACKET POSITIONING (CRITICAL):
BOTH rectangles must SHARE THE SAME CORNER VERTEX to form proper L-bracket!

**CORRECT L-Bracket Method (shares corner at 0,0):**
1. Horizontal base: width=100, height=50, start_x=0, start_y=0
2. Vertical arm: width=50, height=100, start_x=0, start_y=0 <- SAME CORNER!

PRO TIPS:
• Sketch stays in edit mode so you can add more shapes before extruding
• Dimensions are automatically added for easy editing later
• Multiple shapes in one sketch will be treated as one solid when extruded
• Position shapes by specifying coordinates in millimeters from origin (0,0)")]
    public static Result<SketchFeature> CreateSketchRectangle(
        [Description("Width of the rectangle in millimeters")] double width,
        [Description("Height of the rectangle in millimeters")] double height,
        [Description("X coordinate of the starting corner in millimeters (default: 0)")] double startX = 0.0,
        [Description("Y coordinate of the starting corner in millimeters (default: 0)")] double startY = 0.0,
        [Description("Work plane to sketch on: XY, XZ, or YZ (default: XY)")] string plane = "XY",
        [Description("Whether to automatically add dimensions (default: true)")] bool addDimensions = true,
        [Description("Create as construction geometry (default: false)")] bool construction = false,
        [Description("Force creation of new sketch (default: false, reuses existing edit sketch)")] bool newSketch = false)
    {
        // All Inventor access happens inside the lambda given to InventorContext.Invoke; the
        // lambda receives the application object, and its return value becomes the tool's result.
        return InventorContext.Invoke<Result<SketchFeature>>(invApp =>
        {
            try
            {
                // FeatureType and Plane echo the request, and Plane keeps the caller's string as
                // given, even when GetWorkPlane falls back to XY or an already-editing sketch on
                // another plane is reused.
                var featureObj = new SketchFeature { FeatureType = "rectangle", Plane = plane };

                // Get active document
                var partDoc = invApp.ActiveDocument as PartDocument;
                // The as cast yields null both when no document is open and when the active
                // document is not a part, so either case returns a failure before any sketch is
                // touched.
                if (partDoc == null)
                {
                    return new Result<SketchFeature>
                    {
                        Success = false,
                        Message = "No active part document found",
                        Data = null
                    };
                }

                // TransientGeometry makes the Point2d values the sketch collections take as input;
                // they are bare coordinates until passed to an Add method.
                var compDef = partDoc.ComponentDefinition;
                var transientGeom = invApp.TransientGeometry;

                // Get or create sketch on specified plane
                var sketch = GetOrCreateSketch(compDef, plane, newSketch);

                // Convert mm to cm (Inventor's internal unit)
                var width_cm = width / 10.0;
                var height_cm = height / 10.0;
                var startX_cm = startX / 10.0;
                var startY_cm = startY / 10.0;

                // Create rectangle corners
                var point1 = transientGeom.CreatePoint2d(startX_cm, startY_cm);
                // The opposite corner is the start plus the size, so width=100, height=50 at start
                // (0,0) gives corners (0,0) and (10,5) in centimetres.
                var point2 = transientGeom.CreatePoint2d(startX_cm + width_cm, startY_cm + height_cm);

                // Add rectangle to sketch
                var rectangleLines = sketch.SketchLines.AddAsTwoPointRectangle(point1, point2);

                // Mark as construction if requested
                if (construction)
                {
                    // The collection returned by AddAsTwoPointRectangle is indexed from 1, so the
                    // loop runs 1..Count and marks every line of the new rectangle.
                    for (int i = 1; i <= rectangleLines.Count; i++)
                    {
                        rectangleLines[i].Construction = true;
                    }
                }

                // Add dimensions if requested
                if (addDimensions && !construction)
                {
                    // Construction geometry never gets dimensions, even when addDimensions is
                    // true; an error inside the helper is logged and does not turn this call into
                    // a failure.
                    AddRectangleDimensions(sketch, rectangleLines, transientGeom);
                }

                // The message reports the millimetre values as passed, not the converted
                // centimetres, and its suffixes follow the requested flags.
                var message = $"Created {width}mm x {height}mm rectangle";
                if (addDimensions) message += " with dimensions";
                if (construction) message += " (construction)";

                // Both counts are read from the whole sketch after the add, so a reused sketch
                // includes geometry from earlier calls; a fresh sketch holding one rectangle
                // reports four lines.
                featureObj.GeometryCount = sketch.SketchLines.Count;
                featureObj.ProfileCount = sketch.Profiles.Count;
                featureObj.DimensionsAdded = addDimensions;
                // Details stores the original millimetre inputs, so a caller can see exactly what
                // was requested.
                featureObj.Details["width"] = width;
                featureObj.Details["height"] = height;
                featureObj.Details["startX"] = startX;
                featureObj.Details["startY"] = startY;
                featureObj.Details["construction"] = construction;

                // The message-template placeholders are filled from the following arguments by
                // position.
                LoggerService.Get("SketchTools").LogInformation("Created rectangle: {Width}x{Height} at ({StartX}, {StartY})", width, height, startX, startY);
                return new Result<SketchFeature>
                {
                    Success = true,
                    Message = message,
                    Data = featureObj
                };
            }
            catch (Exception ex)
            {
                // Any exception raised above lands here and is returned as Success false with null
                // Data. This includes a null plane string reaching ToUpper when a new sketch is
                // created.
                var errorMsg = $"Exception while creating sketch rectangle: {ex.Message}";
                LoggerService.Get("SketchTools").LogError(ex, errorMsg);
                return new Result<SketchFeature>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// Same flow as the rectangle tool, but the circle is placed by its centre and sized by its
    /// diameter.
    /// </summary>
    [McpServerTool(Name = "create_sketch_circle")]
    [Description(@"Create a 2D circle sketch that can be extruded into 3D parts. Perfect for creating pipes, tubes, and cylindrical components.

COMMON USE CASES:
• Pipes/Tubes: Circles that will be extruded
• Mounting Holes: Circles for bolt clearance
• Shafts: Cylindrical components

PRO TIPS:
• Specify diameter in millimeters
• Position by center point coordinates
• Can be extruded to create cylinders")]
    public static Result<SketchFeature> CreateSketchCircle(
        [Description("Diameter of the circle in millimeters")] double diameter,
        [Description("X coordinate of the center point in millimeters (default: 0)")] double centerX = 0.0,
        [Description("Y coordinate of the center point in millimeters (default: 0)")] double centerY = 0.0,
        [Description("Work plane to sketch on: XY, XZ, or YZ (default: XY)")] string plane = "XY",
        [Description("Whether to automatically add dimensions (default: true)")] bool addDimensions = true,
        [Description("Create as construction geometry (default: false)")] bool construction = false,
        [Description("Force creation of new sketch (default: false, reuses existing edit sketch)")] bool newSketch = false)
    {
        // The work runs inside InventorContext.Invoke, exactly as in the rectangle tool.
        return InventorContext.Invoke<Result<SketchFeature>>(invApp =>
        {
            try
            {
                // Plane records the requested string, not necessarily the plane the geometry ends
                // up on.
                var featureObj = new SketchFeature { FeatureType = "circle", Plane = plane };

                // Get active document
                var partDoc = invApp.ActiveDocument as PartDocument;
                // A missing or non-part active document returns a failure before any geometry is
                // created.
                if (partDoc == null)
                {
                    return new Result<SketchFeature>
                    {
                        Success = false,
                        Message = "No active part document found",
                        Data = null
                    };
                }

                var compDef = partDoc.ComponentDefinition;
                var transientGeom = invApp.TransientGeometry;

                // Get or create sketch on specified plane
                var sketch = GetOrCreateSketch(compDef, plane, newSketch);

                // Convert mm to cm and get radius
                var radius_cm = (diameter / 10.0) / 2.0;
                // The radius is the converted diameter halved, so diameter=20 mm becomes 2 cm and
                // a radius of 1 cm; the centre coordinates are only divided by 10.
                var centerX_cm = centerX / 10.0;
                var centerY_cm = centerY / 10.0;

                // Create circle center point
                var centerPoint = transientGeom.CreatePoint2d(centerX_cm, centerY_cm);

                // Add circle to sketch
                var circle = sketch.SketchCircles.AddByCenterRadius(centerPoint, radius_cm);
                // The flag is assigned directly, so false explicitly leaves the circle as normal
                // geometry.
                circle.Construction = construction;

                // Add dimensions if requested
                if (addDimensions && !construction)
                {
                    // Construction circles skip dimensioning; a failure in the helper is only
                    // logged.
                    AddCircleDimensions(sketch, circle, transientGeom);
                }

                var message = $"Created circle with {diameter}mm diameter";
                if (addDimensions) message += " with dimension";
                if (construction) message += " (construction)";

                // Here GeometryCount counts every circle in the sketch and no other entity type,
                // so its meaning depends on which tool filled it.
                featureObj.GeometryCount = sketch.SketchCircles.Count;
                featureObj.ProfileCount = sketch.Profiles.Count;
                featureObj.DimensionsAdded = addDimensions;
                featureObj.Details["diameter"] = diameter;
                featureObj.Details["centerX"] = centerX;
                featureObj.Details["centerY"] = centerY;
                featureObj.Details["construction"] = construction;

                LoggerService.Get("SketchTools").LogInformation("Created circle: diameter {Diameter}mm at ({CenterX}, {CenterY})", diameter, centerX, centerY);
                return new Result<SketchFeature>
                {
                    Success = true,
                    Message = message,
                    Data = featureObj
                };
            }
            catch (Exception ex)
            {
                // Exceptions from the Inventor calls become a failed Result with null Data rather
                // than propagating.
                var errorMsg = $"Exception while creating sketch circle: {ex.Message}";
                LoggerService.Get("SketchTools").LogError(ex, errorMsg);
                return new Result<SketchFeature>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// Places a single segment between two millimetre points; the line is not joined to any
    /// existing geometry.
    /// </summary>
    [McpServerTool(Name = "create_sketch_line")]
    [Description(@"Create a 2D line sketch for structural components and custom profiles.

COMMON USE CASES:
• Structural beams and supports
• Custom profiles for extrusion
• Construction lines for reference

PRO TIPS:
• Specify start and end points in millimeters
• Use construction lines for reference geometry
• Multiple lines can form complex profiles")]
    public static Result<SketchFeature> CreateSketchLine(
        [Description("X coordinate of the start point in millimeters")] double startX,
        [Description("Y coordinate of the start point in millimeters")] double startY,
        [Description("X coordinate of the end point in millimeters")] double endX,
        [Description("Y coordinate of the end point in millimeters")] double endY,
        [Description("Work plane to sketch on: XY, XZ, or YZ (default: XY)")] string plane = "XY",
        [Description("Whether to automatically add dimensions (default: true)")] bool addDimensions = true,
        [Description("Create as construction geometry (default: false)")] bool construction = false,
        [Description("Force creation of new sketch (default: false, reuses existing edit sketch)")] bool newSketch = false)
    {
        // The Inventor work again runs inside InventorContext.Invoke and returns its Result.
        return InventorContext.Invoke<Result<SketchFeature>>(invApp =>
        {
            try
            {
                var featureObj = new SketchFeature { FeatureType = "line", Plane = plane };

                // Get active document
                var partDoc = invApp.ActiveDocument as PartDocument;
                // Without an active part document the call stops here with a failure.
                if (partDoc == null)
                {
                    return new Result<SketchFeature>
                    {
                        Success = false,
                        Message = "No active part document found",
                        Data = null
                    };
                }

                var compDef = partDoc.ComponentDefinition;
                var transientGeom = invApp.TransientGeometry;

                // Get or create sketch on specified plane
                var sketch = GetOrCreateSketch(compDef, plane, newSketch);

                // Convert mm to cm and get points
                var startPoint = transientGeom.CreatePoint2d(startX / 10.0, startY / 10.0);
                // Both end points are divided by 10 inline, so (0,0)-(100,0) mm becomes
                // (0,0)-(10,0) cm.
                var endPoint = transientGeom.CreatePoint2d(endX / 10.0, endY / 10.0);

                // Add line to sketch
                var line = sketch.SketchLines.AddByTwoPoints(startPoint, endPoint);
                // Construction is set from the flag whether it is true or false.
                line.Construction = construction;

                // Add dimensions if requested
                if (addDimensions && !construction)
                {
                    // Only non-construction lines receive the length dimension.
                    AddLineDimensions(sketch, line, transientGeom);
                }

                var message = $"Created line from ({startX}, {startY}) to ({endX}, {endY})";
                if (addDimensions) message += " with dimension";
                if (construction) message += " (construction)";

                // This counts every line in the sketch, including rectangle edges from earlier
                // calls. This tool never sets ProfileCount.
                featureObj.GeometryCount = sketch.SketchLines.Count;
                featureObj.DimensionsAdded = addDimensions;
                featureObj.Details["startX"] = startX;
                featureObj.Details["startY"] = startY;
                featureObj.Details["endX"] = endX;
                featureObj.Details["endY"] = endY;
                featureObj.Details["construction"] = construction;

                LoggerService.Get("SketchTools").LogInformation("Created line from ({StartX}, {StartY}) to ({EndX}, {EndY})", startX, startY, endX, endY);
                return new Result<SketchFeature>
                {
                    Success = true,
                    Message = message,
                    Data = featureObj
                };
            }
            catch (Exception ex)
            {
                // Errors are logged with the exception and returned as a failed Result.
                var errorMsg = $"Exception while creating sketch line: {ex.Message}";
                LoggerService.Get("SketchTools").LogError(ex, errorMsg);
                return new Result<SketchFeature>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// The arc is defined by its centre, radius and two angles in degrees; the end points are
    /// computed here rather than taken from the caller.
    /// </summary>
    [McpServerTool(Name = "create_sketch_arc")]
    [Description(@"Create a 2D arc sketch for rounded corners, curved brackets, and smooth transitions.

COMMON USE CASES:
• Corner Fillets: Arcs to create smooth transitions
• Curved Brackets: Arcs for smooth, flowing structural components
• Slots & Cutouts: Arcs for rounded slots, keyways, and relief cuts

PRO TIPS:
• Center point and radius in millimeters
• Angles in degrees (0-360)
• Arc example: 90° corner fillet = center=(50,50), radius=10, start_angle=0, end_angle=90")]
    public static Result<SketchFeature> CreateSketchArc(
        [Description("X coordinate of the arc center in millimeters")] double centerX,
        [Description("Y coordinate of the arc center in millimeters")] double centerY,
        [Description("Radius of the arc in millimeters")] double radius,
        [Description("Start angle in degrees")] double startAngle,
        [Description("End angle in degrees")] double endAngle,
        [Description("Work plane to sketch on: XY, XZ, or YZ (default: XY)")] string plane = "XY",
        [Description("Whether to automatically add dimensions (default: true)")] bool addDimensions = true,
        [Description("Create as construction geometry (default: false)")] bool construction = false,
        [Description("Force creation of new sketch (default: false, reuses existing edit sketch)")] bool newSketch = false)
    {
        // Same InventorContext.Invoke wrapper as the other geometry tools.
        return InventorContext.Invoke<Result<SketchFeature>>(invApp =>
        {
            try
            {
                var featureObj = new SketchFeature { FeatureType = "arc", Plane = plane };

                // Get active document
                var partDoc = invApp.ActiveDocument as PartDocument;
                // A missing or non-part active document returns a failure before any geometry is
                // created.
                if (partDoc == null)
                {
                    return new Result<SketchFeature>
                    {
                        Success = false,
                        Message = "No active part document found",
                        Data = null
                    };
                }

                var compDef = partDoc.ComponentDefinition;
                var transientGeom = invApp.TransientGeometry;

                // Get or create sketch on specified plane
                var sketch = GetOrCreateSketch(compDef, plane, newSketch);

                // Convert mm to cm and get values
                var centerPoint = transientGeom.CreatePoint2d(centerX / 10.0, centerY / 10.0);
                // The radius is converted to centimetres once here, and the end-point formulas
                // below reuse it.
                var arcRadius = radius / 10.0;

                // Convert degrees to radians and calculate start/end points on circle
                var startAngleRad = (startAngle * Math.PI) / 180.0;
                // Degrees become radians because Math.Cos and Math.Sin take radians; for example
                // 90° becomes π/2.
                var endAngleRad = (endAngle * Math.PI) / 180.0;

                // Each end point is centre + r·(cos θ, sin θ) in centimetres. With centre (50,50)
                // mm, radius 10 mm and angles 0° to 90°, the start is (6,5) cm and the end is
                // about (5,6) cm; the X value differs from 5 only by floating-point residue of
                // cos(π/2).
                var startPointX = (centerX / 10.0) + (arcRadius * Math.Cos(startAngleRad));
                var startPointY = (centerY / 10.0) + (arcRadius * Math.Sin(startAngleRad));
                var startPoint = transientGeom.CreatePoint2d(startPointX, startPointY);

                var endPointX = (centerX / 10.0) + (arcRadius * Math.Cos(endAngleRad));
                var endPointY = (centerY / 10.0) + (arcRadius * Math.Sin(endAngleRad));
                var endPoint = transientGeom.CreatePoint2d(endPointX, endPointY);

                // Add arc to sketch
                var arc = sketch.SketchArcs.AddByCenterStartEndPoint(centerPoint, startPoint, endPoint);
                // The construction flag applies to the arc only, not to its centre point.
                arc.Construction = construction;

                // Add dimensions if requested
                if (addDimensions && !construction)
                {
                    // Construction arcs skip the radius dimension; helper errors are only logged.
                    AddArcDimensions(sketch, arc, transientGeom);
                }

                var message = $"Created arc with radius {radius}mm from {startAngle}° to {endAngle}°";
                if (addDimensions) message += " with dimensions";
                if (construction) message += " (construction)";

                // This counts all arcs in the sketch, including arcs added by earlier calls on a
                // reused sketch.
                featureObj.GeometryCount = sketch.SketchArcs.Count;
                featureObj.DimensionsAdded = addDimensions;
                featureObj.Details["centerX"] = centerX;
                featureObj.Details["centerY"] = centerY;
                featureObj.Details["radius"] = radius;
                featureObj.Details["startAngle"] = startAngle;
                featureObj.Details["endAngle"] = endAngle;
                featureObj.Details["construction"] = construction;

                LoggerService.Get("SketchTools").LogInformation("Created arc: center ({CenterX}, {CenterY}), radius {Radius}mm, angles {StartAngle}°-{EndAngle}°", centerX, centerY, radius, startAngle, endAngle);
                return new Result<SketchFeature>
                {
                    Success = true,
                    Message = message,
                    Data = featureObj
                };
            }
            catch (Exception ex)
            {
                // Any exception from the calls above is turned into a failed Result with null
                // Data.
                var errorMsg = $"Exception while creating sketch arc: {ex.Message}";
                LoggerService.Get("SketchTools").LogError(ex, errorMsg);
                return new Result<SketchFeature>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// A point has no size, so this tool takes no addDimensions parameter and never adds
    /// constraints.
    /// </summary>
    [McpServerTool(Name = "create_sketch_point")]
    [Description(@"Create a 2D point sketch for marking precise locations, drill centers, and reference points.

COMMON USE CASES:
• **Drill Centers**: Points for marking precise hole locations before drilling
• **Reference Points**: Points for construction references and coordinate systems
• Assembly alignment marks

PRO TIPS:
• Points for drilling: Create points first to mark hole centers, then use create_hole tool
• Point example: point_x=25, point_y=50 marks drill center at 25mm right, 50mm up")]
    public static Result<SketchFeature> CreateSketchPoint(
        [Description("X coordinate of the point in millimeters")] double pointX,
        [Description("Y coordinate of the point in millimeters")] double pointY,
        [Description("Work plane to sketch on: XY, XZ, or YZ (default: XY)")] string plane = "XY",
        [Description("Create as construction geometry (default: false)")] bool construction = false,
        [Description("Force creation of new sketch (default: false, reuses existing edit sketch)")] bool newSketch = false)
    {
        // Runs inside InventorContext.Invoke like the other geometry tools.
        return InventorContext.Invoke<Result<SketchFeature>>(invApp =>
        {
            try
            {
                var featureObj = new SketchFeature { FeatureType = "point", Plane = plane };

                // Get active document
                var partDoc = invApp.ActiveDocument as PartDocument;
                // Without an active part document no sketch is created or reused.
                if (partDoc == null)
                {
                    return new Result<SketchFeature>
                    {
                        Success = false,
                        Message = "No active part document found",
                        Data = null
                    };
                }

                var compDef = partDoc.ComponentDefinition;
                var transientGeom = invApp.TransientGeometry;

                // Get or create sketch on specified plane
                var sketch = GetOrCreateSketch(compDef, plane, newSketch);

                // Convert mm to cm and create point
                var point = transientGeom.CreatePoint2d(pointX / 10.0, pointY / 10.0);
                // The converted location becomes a sketch point; for example (25,50) mm becomes
                // (2.5,5) cm.
                var sketchPoint = sketch.SketchPoints.Add(point);
                sketchPoint.Construction = construction;

                var message = $"Created point at ({pointX}, {pointY})";
                if (construction) message += " (construction)";

                // This counts every sketch point in the sketch, which can include points that
                // other geometry added.
                featureObj.GeometryCount = sketch.SketchPoints.Count;
                featureObj.Details["pointX"] = pointX;
                featureObj.Details["pointY"] = pointY;
                featureObj.Details["construction"] = construction;

                LoggerService.Get("SketchTools").LogInformation("Created point at ({PointX}, {PointY})", pointX, pointY);
                return new Result<SketchFeature>
                {
                    Success = true,
                    Message = message,
                    Data = featureObj
                };
            }
            catch (Exception ex)
            {
                // Failures come back as Success false with null Data.
                var errorMsg = $"Exception while creating sketch point: {ex.Message}";
                LoggerService.Get("SketchTools").LogError(ex, errorMsg);
                return new Result<SketchFeature>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// Ends the sketch edit that GetOrCreateSketch starts, so the next geometry call without
    /// newSketch opens a fresh sketch.
    /// </summary>
    [McpServerTool(Name = "exit_sketch_edit")]
    [Description(@"Exit sketch editing mode to finish 2D work and prepare for 3D operations.

🎯 WHAT IT DOES:
Ends sketch editing mode and returns to the 3D modeling environment. Think of it as 'finishing' your 2D drawing.

🔧 WHEN TO USE:
• After completing all 2D sketch work
• Before creating 3D features (extrude, revolve, etc.)
• When switching between multiple sketches
• To finalize sketch geometry and dimensions

📝 WHAT HAPPENS:
• Sketch editing tools become unavailable
• 3D modeling tools become available  
• Sketch appears as completed geometry
• Ready for extrusion or other 3D operations

💡 TYPICAL WORKFLOW:
1. Create sketch geometry (rectangles, circles, etc.)
2. Add dimensions if needed
3. Exit sketch edit mode (this tool)
4. Create 3D features (extrude, cut, etc.)

⚡ NOTE: Most 3D operations (like extrude_sketch) automatically exit sketch mode, so you usually don't need to call this manually.")]
    public static Result<bool> ExitSketchEdit()
    {
        return InventorContext.Invoke<Result<bool>>(invApp =>
        {
            // Only a PlanarSketch as the active edit object is exited; any other edit object is
            // left alone and reported as no sketch in edit mode.
            try
            {
                // Check if in sketch edit mode
                if (invApp.ActiveEditObject is PlanarSketch activeSketch)
                {
                    // Exit sketch edit mode
                    activeSketch.ExitEdit();
                    // ExitEdit has returned by this point, so the sketch is no longer the active
                    // edit object.
                    LoggerService.Get("SketchTools").LogInformation("Exited sketch edit mode");
                    return new Result<bool>
                    {
                        Success = true,
                        Message = "Success",
                        Data = true
                    };
                }
                else
                {
                    LoggerService.Get("SketchTools").LogInformation("No sketch in edit mode");
                    // Having nothing to exit still counts as success with Data true, so a caller
                    // can invoke this tool unconditionally.
                    return new Result<bool>
                    {
                        Success = true,
                        Message = "No sketch in edit mode",
                        Data = true 
                    };
                }
            }
            catch (Exception ex)
            {
                var errorMsg = $"Exception while exiting sketch edit mode: {ex.Message}";
                LoggerService.Get("SketchTools").LogError(ex, errorMsg);
                // Only an exception gives Success false together with Data false.
                return new Result<bool>
                {
                    Success = false,
                    Message = errorMsg,
                    Data = false
                };
            }
        });
    }

    /// <summary>
    /// Gets or creates a sketch on the specified plane
    /// </summary>
    private static PlanarSketch GetOrCreateSketch(PartComponentDefinition compDef, string planeName, bool forceNew)
    {
        // When forceNew is false, whatever sketch is in edit is reused regardless of its plane, so
        // planeName is ignored in that case; this is how consecutive tool calls build up one
        // sketch.
        if (!forceNew)
        {
            try
            {
                var doc = compDef.Document as PartDocument;
                if (doc != null)
                {
                    // The document's Parent is cast to the application in order to read
                    // ActiveEditObject. The empty catch below turns any failure in this lookup
                    // into the create-new path.
                    var app = (global::Inventor.Application)doc.Parent;
                    // Get the active edit object from the application
                    if (app.ActiveEditObject is PlanarSketch existing)
                    {
                        return existing;
                    }
                }
            }
            catch
            {
                // No sketch in edit mode, continue to create new one
            }
        }

        // Create new sketch on specified plane
        WorkPlane workPlane = GetWorkPlane(compDef, planeName);
        // A new sketch is added whenever forceNew is true or no PlanarSketch is in edit.
        var sketch = compDef.Sketches.Add(workPlane);
        // Start editing the sketch
        sketch.Edit();
        // Edit was called above, so this sketch is now the active edit object that the next call
        // without newSketch will find and reuse.
        return sketch;
    }

    /// <summary>
    /// Gets the specified work plane
    /// </summary>
    private static WorkPlane GetWorkPlane(PartComponentDefinition compDef, string planeName)
    {
        // Matching is case-insensitive through ToUpper, and any unrecognised name falls to the
        // default. A null name throws here, and the calling tool's catch handles it. The indices
        // are 1-based positions in the part's WorkPlanes collection.
        switch (planeName.ToUpper())
        {
            case "XY":
                return compDef.WorkPlanes[3]; // XY plane
            case "XZ":
                return compDef.WorkPlanes[2]; // XZ plane
            case "YZ":
                return compDef.WorkPlanes[1]; // YZ plane
            default:
                return compDef.WorkPlanes[3]; // Default to XY
        }
    }

    /// <summary>
    /// Adds dimensions to a rectangle sketch
    /// </summary>
    private static void AddRectangleDimensions(PlanarSketch sketch, dynamic rectangleLines, TransientGeometry transientGeom)
    {
        // rectangleLines is dynamic, so the indexing and the SketchLine casts are checked only at
        // run time; any failure there is caught below and only logged.
        try
        {
            // Get the bottom line (first line) for horizontal dimension
            var bottomLine = (SketchLine)rectangleLines[1];

            // Get the fourth line for vertical dimension
            var sideLine = (SketchLine)rectangleLines[4];

            // Add dimension to bottom line
            var horizontalPoint = transientGeom.CreatePoint2d(
                (bottomLine.StartSketchPoint.Geometry.X + bottomLine.EndSketchPoint.Geometry.X) / 2,
                bottomLine.StartSketchPoint.Geometry.Y - 1.0 // Place dimension below the line
            );
            // The text point sits at the X midpoint of item 1, 1 cm (10 mm) below its start point;
            // for the 100×50 mm example that is (5,-1) cm. kAlignedDim measures the true distance
            // between the two end points.
            sketch.DimensionConstraints.AddTwoPointDistance(
                bottomLine.StartSketchPoint,
                bottomLine.EndSketchPoint,
                DimensionOrientationEnum.kAlignedDim,
                horizontalPoint);

            // Add dimension to side line
            var verticalPoint = transientGeom.CreatePoint2d(
                sideLine.StartSketchPoint.Geometry.X - 1.0, // Place dimension to the left of the line
                (sideLine.StartSketchPoint.Geometry.Y + sideLine.EndSketchPoint.Geometry.Y) / 2
            );
            // The second dimension uses item 4, which shares a corner with item 1, so together the
            // two dimensions size both sides. Its text goes 1 cm left of that line's start X, at
            // its Y midpoint.
            sketch.DimensionConstraints.AddTwoPointDistance(
                sideLine.StartSketchPoint,
                sideLine.EndSketchPoint,
                DimensionOrientationEnum.kAlignedDim,
                verticalPoint);
        }
        catch (Exception ex)
        {
            // A failed dimension leaves the rectangle in place without dimensions, and the tool
            // still reports success.
            LoggerService.Get("SketchTools").LogWarning(ex, "Could not add rectangle dimensions");
        }
    }

    /// <summary>
    /// Adds dimensions to a circle sketch
    /// </summary>
    private static void AddCircleDimensions(PlanarSketch sketch, SketchCircle circle, TransientGeometry transientGeom)
    {
        // The text point is 0.5 cm (5 mm) past the circle's right edge on its horizontal centre
        // line; a 1 cm radius at the origin gives (1.5, 0). Radius comes from the sketch entity,
        // so it is already in centimetres.
        try
        {
            // Add diameter dimension to the circle
            var dimensionPoint = transientGeom.CreatePoint2d(
                circle.CenterSketchPoint.Geometry.X + circle.Radius + 0.5,
                circle.CenterSketchPoint.Geometry.Y);

            sketch.DimensionConstraints.AddDiameter(circle, dimensionPoint);
        }
        catch (Exception ex)
        {
            // Dimension errors are logged as warnings and never reach the tool's Result.
            LoggerService.Get("SketchTools").LogWarning(ex, "Could not add circle dimensions");
        }
    }

    /// <summary>
    /// Adds dimensions to a line sketch
    /// </summary>
    private static void AddLineDimensions(PlanarSketch sketch, SketchLine line, TransientGeometry transientGeom)
    {
        // The dimension is placed relative to the line's actual sketch points, not the caller's
        // millimetre inputs.
        try
        {
            // Place the dimension just above the line midpoint
            var midX = (line.StartSketchPoint.Geometry.X + line.EndSketchPoint.Geometry.X) / 2;
            var midY = (line.StartSketchPoint.Geometry.Y + line.EndSketchPoint.Geometry.Y) / 2;

            // The text goes 0.5 cm (5 mm) straight up from the midpoint whatever the line's
            // direction; for (0,0)-(10,0) cm that is (5, 0.5).
            var dimensionPoint = transientGeom.CreatePoint2d(midX, midY + 0.5);

            // Aligned orientation makes the value the line's length rather than its horizontal or
            // vertical extent.
            sketch.DimensionConstraints.AddTwoPointDistance(
                line.StartSketchPoint,
                line.EndSketchPoint,
                DimensionOrientationEnum.kAlignedDim,
                dimensionPoint);
        }
        catch (Exception ex)
        {
            // Dimension errors are logged as warnings, so the line tool still returns success.
            LoggerService.Get("SketchTools").LogWarning(ex, "Could not add line dimensions");
        }
    }

    /// <summary>
    /// Adds dimensions to an arc sketch
    /// </summary>
    private static void AddArcDimensions(PlanarSketch sketch, SketchArc arc, TransientGeometry transientGeom)
    {
        // The text point is half a radius right and half a radius up from the centre; radius 1 cm
        // at centre (5,5) gives (5.5,5.5).
        try
        {
            // Add radius dimension to the arc
            var dimensionPoint = transientGeom.CreatePoint2d(
                arc.CenterSketchPoint.Geometry.X + arc.Radius / 2,
                arc.CenterSketchPoint.Geometry.Y + arc.Radius / 2);

            // A radius dimension is used here, while circles get a diameter dimension.
            sketch.DimensionConstraints.AddRadius(arc, dimensionPoint);
        }
        catch (Exception ex)
        {
            // As with the other helpers, a failure only produces a warning and the arc stays
            // undimensioned.
            LoggerService.Get("SketchTools").LogWarning(ex, "Could not add arc dimensions");
        }
    }
}
