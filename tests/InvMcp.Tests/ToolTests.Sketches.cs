/*
 * Calls each sketch tool through the server on Plate, a millimetre part with one sketch, and
 * checks the in-memory sketch it changes. EditSketch subscribes OnEnvironmentChange before
 * entering the sketch. The handler re-registers the server's tools for each environment entered,
 * which is how the sketch tools become listed and, after exit_sketch_edit, disappear again.
 * Lengths go in as millimetres and are stored in centimetres, a factor of 10. Each tool reports
 * geometry and profile counts and, unless told otherwise, adds dimensions that appear as
 * parameters.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Inventor.InMemory;
using Xunit;

namespace InvMcp.Tests;

/// <summary>
/// The sketch tools, offered once the user edits a part's sketch (the server takes the tools of
/// each environment entered, as the assistant add-in has it do), each called through the server.
/// </summary>
public sealed partial class ToolTests
{
    /// <summary>Opens a part in millimetres with the sketch "Sketch1" and edits the sketch.</summary>
    private Inventor.PartDocument EditSketch()
    {
        // The handler has to be attached before the sketch is edited; otherwise entering the
        // sketch environment would not register the sketch tools.
        app.UserInterfaceManager.UserInterfaceEvents.OnEnvironmentChange += OnEnvironmentChange;
        var plate = (Inventor.PartDocument)Open("Plate.ipt",
            "{ \"UnitsOfMeasure\": { \"LengthUnits\": \"kMillimeterLengthUnits\" }, \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Sketch1\" } ] } }");
        plate.ComponentDefinition.Sketches["Sketch1"].Edit();
        return plate;
    }

    /// <summary>
    /// Registers tools only once the change has happened, with no parallel environments, and
    /// reports the event as not handled.
    /// </summary>
    private void OnEnvironmentChange(Inventor.Environment environment, Inventor.EnvironmentStateEnum state, Inventor.EventTimingEnum timing,
        Inventor.NameValueMap context, out Inventor.HandlingCodeEnum handling)
    {
        handling = Inventor.HandlingCodeEnum.kEventNotHandled;
        if (timing == Inventor.EventTimingEnum.kAfter)
            server.RegisterEnvironmentTools(environment.InternalName, null);
    }

    private string[] ToolNames()
    {
        // ++id gives each request its own JSON-RPC id.
        server.HandleMessageAsync((++id).ToString(), $"{{\"jsonrpc\":\"2.0\",\"id\":{id},\"method\":\"tools/list\"}}", out string reply);
        return JsonNode.Parse(reply)!["result"]!["tools"]!.AsArray().Select(tool => (string)tool!["name"]!).ToArray();
    }

    private static Inventor.PlanarSketch Sketch(Inventor.PartDocument part, string name) => part.ComponentDefinition.Sketches[name];

    /// <summary>
    /// Lists each parameter as "name = expression" in the collection's order, which is where the
    /// tools' dimensions show up.
    /// </summary>
    private static string[] Dimensions(Inventor.PartDocument part) =>
        part.ComponentDefinition.Parameters.Cast<Inventor.Parameter>().Select(parameter => $"{parameter.Name} = {parameter.Expression}").ToArray();

    [Fact]
    public void CreateSketchRectangleDrawsAClosedRectangleInCentimetresWithItsWidthAndHeightDimensioned()
    {
        var plate = EditSketch();

        // A 100 by 50 mm rectangle from (10, 20) mm spans (1, 2) to (11, 7) cm. Its four lines run
        // along the bottom, up the right side, back along the top and down the left, closing one
        // profile. d0 and d1 dimension its width and height.
        var rectangle = Call("create_sketch_rectangle", new { width = 100, height = 50, startX = 10, startY = 20 })["data"]!;

        var corners = Sketch(plate, "Sketch1").SketchLines.Cast<Inventor.SketchLine>()
            .Select(line => (line.StartSketchPoint.Geometry.X, line.StartSketchPoint.Geometry.Y, line.EndSketchPoint.Geometry.X, line.EndSketchPoint.Geometry.Y));
        Assert.Equal(new[] { (1.0, 2.0, 11.0, 2.0), (11.0, 2.0, 11.0, 7.0), (11.0, 7.0, 1.0, 7.0), (1.0, 7.0, 1.0, 2.0) }, corners);
        Assert.Equal((4, 1, true), ((int)rectangle["geometryCount"]!, (int)rectangle["profileCount"]!, (bool)rectangle["dimensionsAdded"]!));
        Assert.Equal(new[] { "d0 = 100 mm", "d1 = 50 mm" }, Dimensions(plate));
    }

    [Fact]
    public void CreateSketchCircleDrawsACircleOfHalfTheDiameterAndDimensionsItUnlessItIsConstruction()
    {
        var plate = EditSketch();

        // Diameter 20 mm at (50, 25) mm gives a circle of radius 1 cm at (5, 2.5) cm. The
        // construction circle of diameter 8 has radius 0.4 cm and adds neither a profile nor a
        // dimension, yet counts as geometry.
        var circle = Call("create_sketch_circle", new { diameter = 20, centerX = 50, centerY = 25 })["data"]!;
        var construction = Call("create_sketch_circle", new { diameter = 8, construction = true })["data"]!;

        var circles = Sketch(plate, "Sketch1").SketchCircles.Cast<Inventor.SketchCircle>().ToList();
        Assert.Equal((5.0, 2.5, 1.0), (circles[0].CenterSketchPoint.Geometry.X, circles[0].CenterSketchPoint.Geometry.Y, circles[0].Radius));
        Assert.Equal((true, 0.4), (circles[1].Construction, circles[1].Radius));
        Assert.Equal((2, 1), ((int)construction["geometryCount"]!, (int)construction["profileCount"]!));
        Assert.Equal(1, (int)circle["profileCount"]!);
        Assert.Equal(new[] { "d0 = 20 mm" }, Dimensions(plate));
    }

    [Fact]
    public void CreateSketchLineOnANewSketchDrawsItOnThePlaneAskedForAndEditsThatSketch()
    {
        var plate = EditSketch();

        // newSketch with plane xz creates Sketch2 on the XZ Plane and makes it the edited object.
        // The line to (30, 40) mm ends at (3, 4) cm, and its 50 mm dimension is the hypotenuse of
        // 30 and 40.
        var line = Call("create_sketch_line", new { startX = 0, startY = 0, endX = 30, endY = 40, plane = "xz", newSketch = true })["data"]!;

        var sketch = Sketch(plate, "Sketch2");
        var drawn = sketch.SketchLines.Cast<Inventor.SketchLine>().Single();
        Assert.Same(sketch, app.ActiveEditObject);
        Assert.Equal("XZ Plane", ((PlanarSketch)sketch).Plane);
        Assert.Equal((3.0, 4.0), (drawn.EndSketchPoint.Geometry.X, drawn.EndSketchPoint.Geometry.Y));
        Assert.Equal(("xz", 1), ((string)line["plane"]!, (int)line["geometryCount"]!));
        Assert.Equal(new[] { "d0 = 50 mm" }, Dimensions(plate));
    }

    [Fact]
    public void CreateSketchArcDrawsTheArcBetweenItsAnglesAndDimensionsItsRadius()
    {
        var plate = EditSketch();

        // The sketch points are the centre at (5, 5) cm, the start at 0 degrees (6, 5) and the end
        // at 90 degrees (5, 6). The ends are compared to 9 decimals because they come from cosine
        // and sine. An open arc makes no profile.
        var arc = Call("create_sketch_arc", new { centerX = 50, centerY = 50, radius = 10, startAngle = 0, endAngle = 90 })["data"]!;

        var drawn = Sketch(plate, "Sketch1").SketchArcs.Cast<Inventor.SketchArc>().Single();
        var ends = Sketch(plate, "Sketch1").SketchPoints.Cast<Inventor.SketchPoint>().Select(point => (point.Geometry.X, point.Geometry.Y)).ToList();
        Assert.Equal((5.0, 5.0), ends[0]);
        Assert.Equal(6.0, ends[1].X, 9);
        Assert.Equal(6.0, ends[2].Y, 9);
        Assert.Equal(1.0, drawn.Radius, 9);
        Assert.Equal((1, 0), ((int)arc["geometryCount"]!, (int)arc["profileCount"]!));
        Assert.Equal(new[] { "d0 = 10 mm" }, Dimensions(plate));
    }

    [Fact]
    public void CreateSketchPointMarksThePlaceAndCountsEveryPointOfTheSketch()
    {
        var plate = EditSketch();
        Call("create_sketch_line", new { startX = 0, startY = 0, endX = 10, endY = 0, addDimensions = false });

        // geometryCount 3 matches the line's two end points plus the new point. With addDimensions
        // false on the line and no dimension for a point, no parameters exist.
        var point = Call("create_sketch_point", new { pointX = 25, pointY = 50, construction = true })["data"]!;

        var marked = Sketch(plate, "Sketch1").SketchPoints.Cast<Inventor.SketchPoint>().Last();
        Assert.Equal((2.5, 5.0, true), (marked.Geometry.X, marked.Geometry.Y, marked.Construction));
        Assert.Equal(3, (int)point["geometryCount"]!);
        Assert.Empty(Dimensions(plate));
    }

    [Fact]
    public void ExitSketchEditLeavesTheSketchAndItsEnvironmentWhoseToolsAreThenWithdrawn()
    {
        EditSketch();
        Call("create_sketch_line", new { startX = 0, startY = 0, endX = 10, endY = 0 });

        // Leaving the sketch returns to PMxPartEnvironment. The handler then registers that
        // environment's tools, which no longer include the sketch tools.
        var exited = Call("exit_sketch_edit", new { });

        Assert.True((bool)exited["data"]!);
        Assert.Null(app.ActiveEditObject);
        Assert.Equal("PMxPartEnvironment", ((UserInterfaceManager)app.UserInterfaceManager).ActiveEnvironment.InternalName);
        Assert.DoesNotContain("create_sketch_line", ToolNames());
    }

    [Fact]
    public void ClosedChainsOfLinesAndArcsAreProfilesAndOpenOnesOrConstructionAreNot()
    {
        EditSketch();

        // The line from (0, 0) to (20, 0) and the half circle around (10, 0) meet at both ends and
        // close one profile. The line from 50 to 60 mm stays open, and the construction rectangle
        // adds no profile.
        Call("create_sketch_line", new { startX = 0, startY = 0, endX = 20, endY = 0 });
        Call("create_sketch_arc", new { centerX = 10, centerY = 0, radius = 10, startAngle = 0, endAngle = 180 });
        Call("create_sketch_line", new { startX = 50, startY = 0, endX = 60, endY = 0 });
        var construction = Call("create_sketch_rectangle", new { width = 5, height = 5, startX = 100, construction = true })["data"]!;

        // geometryCount 6 matches the sketch's lines: the two drawn before plus the rectangle's
        // four, with the arc not among them.
        Assert.Equal((1, 6), ((int)construction["profileCount"]!, (int)construction["geometryCount"]!));
    }
}
