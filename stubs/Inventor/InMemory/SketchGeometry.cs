// Stand-in for the CAD host: transient geometry, a part's origin work planes (1 YZ, 2 XZ, 3 XY) and
// what its planar sketches hold: points, lines, circles, arcs and dimensions, in centimetres, kept
// in the part's JSON with the sketch, e.g.
//   { "Name": "Sketch2", "Plane": "XY Plane", "Points": [ { "$id": "1", "X": 0, "Y": 0 }, { "$id": "2", "X": 5, "Y": 0 } ],
//     "Lines": [ { "Start": { "$ref": "1" }, "End": { "$ref": "2" } } ],
//     "Dimensions": [ { "Kind": "TwoPointDistance", "Value": 5, "Parameter": "d0" } ] }
// A dimension that is not driven drives a new model parameter (d0, d1...) in the document's length
// units. The sketch's profiles are its closed loops: each circle, and each chain of lines and arcs
// whose every end meets another end at the same place (construction geometry left out). Editing a
// sketch enters the part's sketch environment; leaving it returns to the part environment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public Inventor.TransientGeometry TransientGeometry { get; } = new TransientGeometry();
    }

    public partial class TransientGeometry : Inventor.TransientGeometry
    {
        public Inventor.Point2d CreatePoint2d(double XCoord = 0, double YCoord = 0) => new Point2d { X = XCoord, Y = YCoord };
    }

    public partial class Point2d : Inventor.Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial class PartComponentDefinition
    {
        public Inventor.WorkPlanes WorkPlanes => new WorkPlanes(this);
    }

    public partial class WorkPlanes : Inventor.WorkPlanes
    {
        private readonly List<WorkPlane> planes;

        public WorkPlanes(PartComponentDefinition definition) =>
            planes = new[] { "YZ Plane", "XZ Plane", "XY Plane" }.Select(name => new WorkPlane(name, definition)).ToList();

        /// <summary>The plane at that 1-based place or of that name; another one fails.</summary>
        public Inventor.WorkPlane this[object Index] =>
            Index is int place ? planes[place - 1] : planes.FirstOrDefault(plane => plane.Name == (string)Index) ?? throw new ArgumentException($"No work plane is named '{Index}'.");

        public IEnumerator GetEnumerator() => planes.GetEnumerator();
    }

    public partial class WorkPlane : Inventor.WorkPlane
    {
        public WorkPlane(string name, PartComponentDefinition definition)
        {
            Name = name;
            Definition = definition;
        }

        public string Name { get; }
        internal PartComponentDefinition Definition { get; }
    }

    public partial class PlanarSketchList
    {
        public IEnumerator GetEnumerator() => sketches.GetEnumerator();

        /// <summary>A new sketch on the work plane, named with the first free number from the count of sketches on.</summary>
        public Inventor.PlanarSketch Add(object PlanarEntity, bool UseFaceEdges = false)
        {
            // Only a work plane is accepted here: any other planar entity fails the cast, unlike
            // Inventor, which also takes a planar face; UseFaceEdges is ignored.
            var plane = (WorkPlane)PlanarEntity;
            var number = sketches.Count + 1;
            while (sketches.Any(sketch => sketch.Name == $"Sketch{number}"))
                number++;
            var added = new PlanarSketch { Name = $"Sketch{number}", Plane = plane.Name, Document = plane.Definition.Owner };
            sketches.Add(added);
            return added;
        }
    }

    public partial class PlanarSketch
    {
        /// <summary>The name of the work plane that the sketch is on.</summary>
        [JsonProperty(Order = 1, NullValueHandling = NullValueHandling.Ignore)]
        public string Plane { get; internal set; }

        [JsonProperty("Points", Order = 2)]
        internal readonly List<SketchPoint> points = new List<SketchPoint>();

        [JsonProperty("Lines", Order = 3)]
        internal readonly List<SketchLine> lines = new List<SketchLine>();

        [JsonProperty("Circles", Order = 4)]
        internal readonly List<SketchCircle> circles = new List<SketchCircle>();

        [JsonProperty("Arcs", Order = 5)]
        internal readonly List<SketchArc> arcs = new List<SketchArc>();

        [JsonProperty("Dimensions", Order = 6)]
        private readonly List<DimensionConstraint> dimensions = new List<DimensionConstraint>();

        public Inventor.SketchLines SketchLines => new SketchLines(this);
        public Inventor.SketchCircles SketchCircles => new SketchCircles(this);
        public Inventor.SketchArcs SketchArcs => new SketchArcs(this);
        public Inventor.SketchPoints SketchPoints => new SketchPoints(this);
        public Inventor.Profiles Profiles => new Profiles(ClosedLoops());
        public Inventor.DimensionConstraints DimensionConstraints => new DimensionConstraints(this);

        public new void Edit()
        {
            base.Edit();
            EnterEnvironment("PMxPartSketchEnvironment");
        }

        public void ExitEdit()
        {
            Document.ActiveEditObject = null;
            EnterEnvironment("PMxPartEnvironment");
        }

        private void EnterEnvironment(string internalName) =>
            ((UserInterfaceManager)Document.Documents.Application.UserInterfaceManager).ActivateEnvironment(internalName);

        /// <summary>The sketch point given, or a new one at the place a Point2d gives.</summary>
        internal SketchPoint PointAt(object point)
        {
            if (point is SketchPoint sketchPoint)
                return sketchPoint;
            var place = (Inventor.Point2d)point;
            var added = new SketchPoint { X = place.X, Y = place.Y };
            points.Add(added);
            return added;
        }

        internal DimensionConstraint AddDimension(string kind, double value, bool driven)
        {
            var dimension = new DimensionConstraint { Kind = kind, Value = value };
            if (!driven)
                dimension.Parameter = ((Parameters)((PartDocument)Document).ComponentDefinition.Parameters)
                    .AddModelParameter(value, Parameters.LengthUnitsName(Document.UnitsOfMeasure.LengthUnits)).Name;
            dimensions.Add(dimension);
            return dimension;
        }

        internal IEnumerable<DimensionConstraint> Dimensions => dimensions;

        /// <summary>Each circle, and each group of lines and arcs joined end to end in which every end meets another.</summary>
        private List<List<object>> ClosedLoops()
        {
            var curves = lines.Where(line => !line.Construction).Select(line => (Curve: (object)line, line.Start, line.End))
                .Concat(arcs.Where(arc => !arc.Construction).Select(arc => (Curve: (object)arc, arc.Start, arc.End))).ToList();
            (double, double) Place(SketchPoint point) => (Math.Round(point.X, 9), Math.Round(point.Y, 9));
            var joined = new Dictionary<(double, double), (double, double)>();
            var ends = new Dictionary<(double, double), int>();
            (double, double) Root((double, double) place)
            {
                while (!joined[place].Equals(place))
                    place = joined[place];
                return place;
            }
            foreach (var curve in curves)
            {
                foreach (var place in new[] { Place(curve.Start), Place(curve.End) })
                {
                    if (!joined.ContainsKey(place))
                        joined[place] = place;
                    ends[place] = ends.TryGetValue(place, out var count) ? count + 1 : 1;
                }
                joined[Root(Place(curve.Start))] = Root(Place(curve.End));
            }
            return curves.GroupBy(curve => Root(Place(curve.Start)))
                .Where(loop => ends.Keys.Where(place => Root(place).Equals(loop.Key)).All(place => ends[place] >= 2))
                .Select(loop => loop.Select(curve => curve.Curve).ToList())
                .Concat(circles.Where(circle => !circle.Construction).Select(circle => new List<object> { circle })).ToList();
        }
    }

    [JsonObject(MemberSerialization.OptIn, IsReference = true)]
    public partial class SketchPoint : Inventor.SketchPoint
    {
        [JsonProperty]
        public double X { get; set; }

        [JsonProperty]
        public double Y { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Construction { get; set; }

        public Inventor.Point2d Geometry => new Point2d { X = X, Y = Y };

        internal static double Distance(SketchPoint one, SketchPoint two) => Math.Sqrt(Math.Pow(two.X - one.X, 2) + Math.Pow(two.Y - one.Y, 2));
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class SketchLine : Inventor.SketchLine
    {
        [JsonProperty]
        internal SketchPoint Start { get; set; }

        [JsonProperty]
        internal SketchPoint End { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Construction { get; set; }

        public Inventor.SketchPoint StartSketchPoint => Start;
        public Inventor.SketchPoint EndSketchPoint => End;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class SketchCircle : Inventor.SketchCircle
    {
        [JsonProperty]
        internal SketchPoint Center { get; set; }

        [JsonProperty]
        public double Radius { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Construction { get; set; }

        public Inventor.SketchPoint CenterSketchPoint => Center;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class SketchArc : Inventor.SketchArc
    {
        [JsonProperty]
        internal SketchPoint Center { get; set; }

        [JsonProperty]
        internal SketchPoint Start { get; set; }

        [JsonProperty]
        internal SketchPoint End { get; set; }

        [JsonProperty]
        internal bool CounterClockwise { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Construction { get; set; }

        public Inventor.SketchPoint CenterSketchPoint => Center;

        /// <summary>The distance from the centre to the start; a new radius moves both ends along their lines from the centre.</summary>
        public double Radius
        {
            get => SketchPoint.Distance(Center, Start);
            set
            {
                var scale = value / Radius;
                foreach (var end in new[] { Start, End })
                {
                    end.X = Center.X + (end.X - Center.X) * scale;
                    end.Y = Center.Y + (end.Y - Center.Y) * scale;
                }
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class DimensionConstraint
    {
        [JsonProperty]
        public string Kind { get; set; }

        /// <summary>The dimension's value in centimetres.</summary>
        [JsonProperty]
        public double Value { get; set; }

        /// <summary>The model parameter that the dimension drives; none for a driven dimension.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Parameter { get; set; }
    }

    public partial class SketchLines : Inventor.SketchLines
    {
        private readonly PlanarSketch sketch;

        public SketchLines(PlanarSketch sketch) => this.sketch = sketch;

        public int Count => sketch.lines.Count;

        public Inventor.SketchLine AddByTwoPoints(object StartPoint, object EndPoint)
        {
            var line = new SketchLine { Start = sketch.PointAt(StartPoint), End = sketch.PointAt(EndPoint) };
            sketch.lines.Add(line);
            return line;
        }

        /// <summary>
        /// The four lines of the rectangle with these opposite corners, from the first corner along
        /// its horizontal side, each starting where the one before ends.
        /// </summary>
        public Inventor.SketchEntitiesEnumerator AddAsTwoPointRectangle(object PointOne, object PointTwo)
        {
            var one = PointOne as Inventor.Point2d ?? ((Inventor.SketchPoint)PointOne).Geometry;
            var two = PointTwo as Inventor.Point2d ?? ((Inventor.SketchPoint)PointTwo).Geometry;
            var corners = new[] { (one.X, one.Y), (two.X, one.Y), (two.X, two.Y), (one.X, two.Y) }
                .Select(corner => sketch.PointAt(new Point2d { X = corner.Item1, Y = corner.Item2 })).ToList();
            return new SketchEntitiesEnumerator(corners.Select((corner, i) => AddByTwoPoints(corner, corners[(i + 1) % 4])).ToList());
        }

        public IEnumerator GetEnumerator() => sketch.lines.ToList().GetEnumerator();
    }

    public partial class SketchCircles : Inventor.SketchCircles
    {
        private readonly PlanarSketch sketch;

        public SketchCircles(PlanarSketch sketch) => this.sketch = sketch;

        public int Count => sketch.circles.Count;

        public Inventor.SketchCircle AddByCenterRadius(object CenterPoint, double Radius)
        {
            var circle = new SketchCircle { Center = sketch.PointAt(CenterPoint), Radius = Radius };
            sketch.circles.Add(circle);
            return circle;
        }

        public IEnumerator GetEnumerator() => sketch.circles.ToList().GetEnumerator();
    }

    public partial class SketchArcs : Inventor.SketchArcs
    {
        private readonly PlanarSketch sketch;

        public SketchArcs(PlanarSketch sketch) => this.sketch = sketch;

        public int Count => sketch.arcs.Count;

        public Inventor.SketchArc AddByCenterStartEndPoint(object CenterPoint, object StartPoint, object EndPoint, bool CounterClockwise = true)
        {
            var arc = new SketchArc
            {
                Center = sketch.PointAt(CenterPoint), Start = sketch.PointAt(StartPoint), End = sketch.PointAt(EndPoint),
                CounterClockwise = CounterClockwise,
            };
            sketch.arcs.Add(arc);
            return arc;
        }

        public IEnumerator GetEnumerator() => sketch.arcs.ToList().GetEnumerator();
    }

    public partial class SketchPoints : Inventor.SketchPoints
    {
        private readonly PlanarSketch sketch;

        public SketchPoints(PlanarSketch sketch) => this.sketch = sketch;

        /// <summary>Every point of the sketch, the ends and centres of its curves too.</summary>
        public int Count => sketch.points.Count;

        /// <summary>
        /// HoleCenter is ignored in this stub, unlike Inventor, which marks the new point as a hole
        /// centre when it is true.
        /// </summary>
        public Inventor.SketchPoint Add(Inventor.Point2d Point, bool HoleCenter = false) => sketch.PointAt(Point);

        public IEnumerator GetEnumerator() => sketch.points.ToList().GetEnumerator();
    }

    /// <summary>Sketch entities, 1-based.</summary>
    public partial class SketchEntitiesEnumerator : ObjectsEnumerator, Inventor.SketchEntitiesEnumerator
    {
        public SketchEntitiesEnumerator(IEnumerable<Inventor.SketchEntity> entities) : base(entities)
        {
        }

        Inventor.SketchEntity Inventor.SketchEntitiesEnumerator.this[int Index] => (Inventor.SketchEntity)this[Index];
    }

    public partial class Profiles : ObjectsEnumerator, Inventor.Profiles
    {
        public Profiles(List<List<object>> loops) : base(loops)
        {
        }
    }

    public partial class DimensionConstraints : Inventor.DimensionConstraints
    {
        private readonly PlanarSketch sketch;

        public DimensionConstraints(PlanarSketch sketch) => this.sketch = sketch;

        /// <summary>The distance between the points along the orientation (aligned: straight across).</summary>
        public object AddTwoPointDistance(Inventor.SketchPoint PointOne, Inventor.SketchPoint PointTwo, DimensionOrientationEnum Orientation,
            Inventor.Point2d TextPoint, bool Driven = false)
        {
            // TextPoint is ignored in this stub, as it is in AddDiameter and AddRadius, unlike
            // Inventor, which places the dimension's text at that point.
            var across = Math.Abs(PointTwo.Geometry.X - PointOne.Geometry.X);
            var up = Math.Abs(PointTwo.Geometry.Y - PointOne.Geometry.Y);
            var value = Orientation == DimensionOrientationEnum.kHorizontalDim ? across
                : Orientation == DimensionOrientationEnum.kVerticalDim ? up : Math.Sqrt(across * across + up * up);
            return sketch.AddDimension("TwoPointDistance", value, Driven);
        }

        public object AddDiameter(Inventor.SketchEntity Entity, Inventor.Point2d TextPoint, bool Driven = false) =>
            sketch.AddDimension("Diameter", 2 * Radius(Entity), Driven);

        public object AddRadius(Inventor.SketchEntity Entity, Inventor.Point2d TextPoint, bool Driven = false) =>
            sketch.AddDimension("Radius", Radius(Entity), Driven);

        private static double Radius(Inventor.SketchEntity entity) =>
            entity is Inventor.SketchCircle circle ? circle.Radius : ((Inventor.SketchArc)entity).Radius;

        public IEnumerator GetEnumerator() => sketch.Dimensions.ToList().GetEnumerator();
    }

    public partial class Parameters
    {
        /// <summary>A model parameter of the value (in database units) in those units, named with the first free dN.</summary>
        internal Parameter AddModelParameter(double databaseValue, string units)
        {
            var number = 0;
            while (All.Any(parameter => parameter.Name == $"d{number}"))
                number++;
            var parameter = new ModelParameter { Name = $"d{number}", Units = units, Owner = this };
            parameter.Expression = Format(databaseValue, units);
            model.Add(parameter);
            return parameter;
        }

        internal static string LengthUnitsName(UnitsTypeEnum units)
        {
            switch (units)
            {
                case UnitsTypeEnum.kMillimeterLengthUnits: return "mm";
                case UnitsTypeEnum.kMeterLengthUnits: return "m";
                case UnitsTypeEnum.kInchLengthUnits: return "in";
                case UnitsTypeEnum.kFootLengthUnits: return "ft";
                default: return "cm";
            }
        }
    }
}
