// Stand-in for the CAD host's API: the further members that part 007's tools on files, projects,
// documents, properties, parameters and materials call.
using System.Collections;

namespace Inventor
{
    public partial interface UnitsOfMeasure
    {
        UnitsTypeEnum AngleUnits { get; set; }
        UnitsTypeEnum MassUnits { get; set; }
        UnitsTypeEnum TimeUnits { get; set; }
    }

    public partial interface Parameter
    {
        /// <summary>The value in the host's database units (centimetres, radians), or a bool.</summary>
        object Value { get; }
    }

    public partial interface Property
    {
        int PropId { get; }
        string Expression { get; set; }
    }

    public partial interface PropertySet
    {
        Property Add(object PropValue, object Name = null, object PropId = null);
    }

    public partial interface DesignProjectManager
    {
        DesignProjects DesignProjects { get; }
    }

    public partial interface DesignProjects : IEnumerable
    {
        DesignProject AddExisting(string FullFileName);
    }

    public partial interface Asset
    {
        string DisplayName { get; }
        AssetTypeEnum AssetType { get; }
        string CategoryName { get; }
        string Description { get; }
        Asset CopyTo(object Target, bool ReplaceExisting = false);
    }
}
