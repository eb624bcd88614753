// Stand-in: namespaces of outside libraries that part 006 names in using directives and takes
// nothing from. Compiled into the part (MFGInterop.csproj links it), as an empty namespace is
// only seen within its own assembly.
namespace AdUIWrapper { }
namespace MFGIProperties { }
namespace JalbeMex.Common.ClientWindow { }
namespace Autodesk.InventorAddins.Properties { }
namespace Autodesk.Forge.DesignAutomation.Inventor.Utils { }
namespace Autodesk.Forge.Dm.Client.Versions { }
namespace Autodesk.Forge.Dm.Client.Entities.Grt { }
namespace Autodesk.Forge.Dm.Client.Entities.Mfg { }
namespace Autodesk.WipDm.Connector.AsmWipDm { }
namespace Autodesk.WipDm.Connector.CommonWipDm { }
namespace Autodesk.WipDm.Client.Data { }
namespace Autodesk.WipDm.Client.Entities.Storage { }
namespace Autodesk.DesktopConnector.Storage { }
