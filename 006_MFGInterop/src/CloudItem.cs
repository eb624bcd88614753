/*
 * Turns data-management SDK objects (file versions, files, folders, hubs, projects) into a
 * hierarchy of tree items and compares those items by identity. NewItemFromWIP picks the item
 * class by runtime type tests. Each IsEqualTo override calls its base first, so every level adds
 * its own identifier check on top of an exact type match. Folders, hubs and projects start with an
 * empty Children collection ready to be filled.
 */
using Autodesk.Forge.Dm.Client.Entities.Generic;
using Autodesk.WipDm.Client.Entities;
using System;
using System.Collections.ObjectModel;

namespace MFGInterop
{
	public class CloudItem
	{
		public string Text { get; set; }
		public CloudItem Parent { get; set; }
		public bool IsSelected { get; set; }

		/// <summary>
		/// Requires the exact same runtime type, so a FileItem never equals a VersionedFileItem;
		/// null yields false.
		/// </summary>
		public virtual bool IsEqualTo(CloudItem other)
		{
			if (other == null)
				return false;
			return GetType() == other.GetType();
		}

		/// <summary>
		/// Returns null for any unrecognised object, so callers must handle that. The parent folder
		/// URN is applied only to files; folders take theirs from the SDK object, and hubs and
		/// projects ignore it.
		/// </summary>
		public static CloudItem NewItemFromWIP(object obj, string parentFolderUrn = null)
		{
			if (obj is VersionAndLineage wipVersion)
			{
				// A version-and-lineage wrapper is unwrapped to its versioned file, giving the
				// same kind of item as the VersionedFile branch below.
				var wipVersionedFile = wipVersion.VersionedFile;
				return new VersionedFileItem
				{
					Text = wipVersionedFile.Title,
					FileType = wipVersionedFile.FileType,
					VersionUrn = wipVersionedFile.Urn,
					LineageUrn = wipVersionedFile.LineageUrn,
					ParentUrn = parentFolderUrn
				};
			}
			if (obj is VersionedFile wipFile)
			{
				return new VersionedFileItem
				{
					Text = wipFile.Title,
					FileType = wipFile.FileType,
					VersionUrn = wipFile.Urn,
					LineageUrn = wipFile.LineageUrn,
					ParentUrn = parentFolderUrn
				};
			}
			if (obj is Folder wipFolder)
			{
				return new FolderItem
				{
					Text = wipFolder.Title,
					ParentUrn = wipFolder.ParentFolderUrn,
					FolderUrn = wipFolder.Urn,
					Hidden = wipFolder.Hidden ?? false,
					Children = new ObservableCollection<CloudItem>()
				};
			}
			if (obj is Hub wipHub)
			{
				return new HubItem
				{
					Text = wipHub.Name,
					Id = wipHub.Id,
					Region = wipHub.Region,
					Children = new ObservableCollection<CloudItem>()
				};
			}
			if (obj is Project wipProject)
			{
				return new ProjectItem
				{
					Text = wipProject.Name,
					Id = wipProject.Id,
					RootFolderUrn = wipProject.RootFolderUrn.ToString(),
					Children = new ObservableCollection<CloudItem>()
				};
			}

			return null;
		}
	}

	public class NodeItem : CloudItem
	{
		public string ParentUrn { get; set; }

		public override bool IsEqualTo(CloudItem other)
		{
			// The cast cannot fail here because the base check has already required an identical
			// type.
			return base.IsEqualTo(other) && ParentUrn == (other as NodeItem)?.ParentUrn;
		}
	}

	public class FileItem : NodeItem
	{
		public string FileType { get; set; }
		public long? FileSize { get; set; }

	}
	public sealed class VersionedFileItem : FileItem
	{
		public string VersionUrn { get; set; }			// Now used as Version Urn (Versioned File). 
		public string LineageUrn { get; set; }			// Lineage Urn (Unversioned File) way to do back to unversioned file.
		public string StorageUrn { get; set; }

		public override bool IsEqualTo(CloudItem other)
		{
			// Matches on both lineage and version, so two versions of the same file are unequal;
			// StorageUrn and FileType are ignored.
			return base.IsEqualTo(other) &&
				LineageUrn == (other as VersionedFileItem)?.LineageUrn &&
				VersionUrn == (other as VersionedFileItem)?.VersionUrn;
		}
	}

	public class ContainerItem : NodeItem
	{
		public ObservableCollection<CloudItem> Children { get; set; }
		public bool IsExpanded { get; set; }
		public bool HasWritePermission { get; set; }
	}

	public sealed class FolderItem : ContainerItem
	{
		public string FolderUrn { get; set; }
		public bool Hidden { get; set; }

		public override bool IsEqualTo(CloudItem other)
		{
			return base.IsEqualTo(other) && FolderUrn == (other as FolderItem)?.FolderUrn;
		}
	}

	public class ForgeEntityItem : ContainerItem
	{
		public string Id { get; set; }
	}

	public sealed class HubItem : ForgeEntityItem
	{
		public string Region { get; set; }
	}

	public sealed class ProjectItem : ForgeEntityItem
	{
		public string RootFolderUrn { get; set; }

		public override bool IsEqualTo(CloudItem other)
		{
			return base.IsEqualTo(other) && RootFolderUrn == (other as ProjectItem)?.RootFolderUrn;
		}
	}
}
