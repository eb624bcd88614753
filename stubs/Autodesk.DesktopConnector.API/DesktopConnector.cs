// Stand-in for the vendor's desktop sync client API (Autodesk.DesktopConnector.API), declarations
// only: the look-up of a synced file's cloud item. It is filled in with the cloud jobs; until then
// the service answers nothing.
using System;
using System.Collections.Generic;

namespace Autodesk.DesktopConnector.API
{
    public enum Result { eSuccess, eFailure }

    public class ItemId
    {
        public string Id { get; set; }
    }

    public class Item
    {
        public ItemId Id { get; set; }
        public string RelativePath { get; set; }
    }

    public class WorkspacePathToItemResult
    {
        public Result Result { get; set; }
        public Item Item { get; set; }
    }

    public class PermanentIdResult
    {
        public Result Result { get; set; }
    }

    public class PropertyValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class PropertiesResult
    {
        public List<PropertyValue> Values { get; set; } = new List<PropertyValue>();
    }

    public class DesktopConnectorService : IDisposable
    {
        public DesktopConnectorService(IntPtr ownerWindow)
        {
        }

        public IEnumerable<WorkspacePathToItemResult> GetItemsByWorkspacePaths(string[] workspacePaths) => throw new NotImplementedException();

        public IEnumerable<PermanentIdResult> GetPermanentIds(ItemId[] itemIds) => throw new NotImplementedException();

        public PropertiesResult GetProperties(ItemId[] itemIds, string[] propertyNames) => throw new NotImplementedException();

        public void Dispose()
        {
        }
    }
}
