// Stand-in for the vendor's add-in support library (AddinNETFramework), the members part 006
// calls: usage waypoints (a telemetry service, so plain: a waypoint is written to standard error
// instead of being sent) and the scaling of window sizes to the screen's DPI.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace AddinNETFramework
{
    /// <summary>A named state with its attributes, which may be null.</summary>
    public partial class CIPState
    {
        public CIPState(string name, Dictionary<string, string> attributes)
        {
            Name = name;
            Attributes = attributes;
        }

        public string Name { get; }
        public Dictionary<string, string> Attributes { get; }
    }

    public partial class CIPWaypoint
    {
        public CIPWaypoint(string name, CIPState state)
        {
            Name = name;
            State = state;
        }

        public string Name { get; }
        public CIPState State { get; }

        public void SendCIP(Inventor.Application application)
        {
            var attributes = State.Attributes?.Select(a => $" {a.Key}={a.Value}") ?? Enumerable.Empty<string>();
            Console.Error.WriteLine($"[waypoint] {Name} {State.Name}{string.Concat(attributes)}");
        }
    }
}

namespace AddinNETFramework.Web
{
    /// <summary>Scales sizes given at 96 DPI to the screen's DPI.</summary>
    public static partial class DPI
    {
        private static double Factor()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                return graphics.DpiX / 96.0;
        }

        public static void Scale(ref int width, ref int height)
        {
            var factor = Factor();
            width = (int)(width * factor);
            height = (int)(height * factor);
        }

        public static void Scale(ref double width, ref double height)
        {
            var factor = Factor();
            width *= factor;
            height *= factor;
        }
    }
}
