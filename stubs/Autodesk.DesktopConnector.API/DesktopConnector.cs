// Stand-in for the vendor's desktop sync client API (Autodesk.DesktopConnector.API): the sync
// workspace is a local folder (the setting DESKTOP_CONNECTOR_FOLDER, an environment variable, by
// default DC in the user's home folder) that holds the files of the cloud as
// <hub>/<project>/<folders>/<file>. A file in the workspace is an item; it has a permanent id once
// the cloud (the data services' local folder, Autodesk.Http's LocalDataService) holds a file at
// that path, and its property SourceObjectId is that file's lineage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Http.Local;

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

        /// <summary>The sync workspace (setting DESKTOP_CONNECTOR_FOLDER).</summary>
        public static string WorkspaceFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("DESKTOP_CONNECTOR_FOLDER");
                return Path.GetFullPath(string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DC")
                    : folder);
            }
        }

        /// <summary>Each file in the workspace is an item, named by its path in the workspace.</summary>
        public IEnumerable<WorkspacePathToItemResult> GetItemsByWorkspacePaths(string[] workspacePaths) =>
            workspacePaths.Select(path =>
            {
                var full = Path.GetFullPath(path);
                var root = WorkspaceFolder + Path.DirectorySeparatorChar;
                if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(full))
                    return new WorkspacePathToItemResult { Result = Result.eFailure };
                var relative = full.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                return new WorkspacePathToItemResult { Result = Result.eSuccess, Item = new Item { Id = new ItemId { Id = relative }, RelativePath = relative } };
            }).ToList();

        /// <summary>An item has a permanent id once the cloud holds its file.</summary>
        public IEnumerable<PermanentIdResult> GetPermanentIds(ItemId[] itemIds) =>
            itemIds.Select(id => new PermanentIdResult { Result = LineageOf(id.Id) != null ? Result.eSuccess : Result.eFailure }).ToList();

        /// <summary>The items' properties asked for that they have: SourceObjectId, the cloud file's lineage.</summary>
        public PropertiesResult GetProperties(ItemId[] itemIds, string[] propertyNames) => new PropertiesResult
        {
            Values = itemIds.SelectMany(id => propertyNames.Where(name => name == "SourceObjectId" && LineageOf(id.Id) != null)
                .Select(name => new PropertyValue { Name = name, Value = LineageOf(id.Id) })).ToList(),
        };

        /// <summary>The lineage of the cloud's file at the path hub/project/folders/file, or null.</summary>
        private static string LineageOf(string relativePath)
        {
            var names = relativePath.Split('/');
            if (names.Length < 3)
                return null;
            return LocalDataService.Read(store =>
            {
                var folder = store.Hubs.FirstOrDefault(h => h.Name == names[0])?.Projects.FirstOrDefault(p => p.Name == names[1])?.RootFolderUrn;
                foreach (var name in names.Skip(2).Take(names.Length - 3))
                    folder = store.Folders.FirstOrDefault(f => folder != null && f.ParentFolderUrn == folder && f.Title == name)?.Urn;
                return store.Lineages.FirstOrDefault(l => folder != null && l.ParentFolderUrn == folder && l.Title == names.Last() && l.TipVersionUrn != null)?.Urn;
            });
        }

        public void Dispose()
        {
        }
    }
}
