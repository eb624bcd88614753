/*
 * Models a style library folder as a set of style collections, one for each non-empty file name in
 * the library metadata, which is read once from the host's styles manager and cached in static
 * fields. The constructor resolves the folder, builds the collections and rates their versions.
 * The status properties then combine each collection's read/write and version states into
 * library-wide answers for editing, migration and display text. Each edit (delete, rename, import)
 * follows the same order: load every style, take the library lock, change one collection, save all
 * collections, and release the lock in a finally block. Migrate hands the folder to the host's
 * migration call, then unloads, reloads and re-rates every collection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Autodesk.JalbeMex.StyleManager
{
	public class StyleLibrary
	{
		/// <summary>
		/// Loading progress: PreloadCollections reaches LoadedStyleCollections and LoadAllStyles
		/// reaches LoadedStyles, while Unloaded is what PreloadCollections returns after an
		/// exception.
		/// </summary>
		public enum LoadStatusEnum
		{
			Unknown,
			Unloaded,
			LoadedStyleCollections,
			LoadedStyles
		}

		public enum ReadWriteStatusEnum
		{
			Unknown,
			ReadOnlyFiles,
			ReadWriteFiles
		}

		/// <summary>
		/// Library-wide rating set by DetectVersionStatus. MixedVersion means at least one older
		/// and at least one newer collection.
		/// </summary>
		public enum VersionStatusEnum
		{
			Unknown,
			OlderVersion,
			CurrentVersion,
			NewerVersion,
			MixedVersion
		}

		private string _path;

		private ArrayList _styleCollections;

		private LoadStatusEnum _loadStatus;

		private VersionStatusEnum _versionStatus;

		/// <summary>
		/// Base folder for the template library, used when Utilities.IsDevelopment is true.
		/// </summary>
		private static string _templateStyleLibraryDevelopmentPath = @"R:\Application\App";

		private static string _templateStyleLibraryFolderName = "_NewStylesLibrary";

		/// <summary>
		/// Metadata cache shared by all instances. It is filled on the first read of
		/// StyleLibraryInfos, and nothing here sets the reload flag back to true.
		/// </summary>
		private static ArrayList _styleLibraryInfos = new ArrayList();

		private static bool _needToLoadStyleLibraryInfos = true;

		/// <summary>
		/// Stub collection file template, e.g. internal name X and version 5 give &lt;X Version="5"
		/// /&gt;.
		/// </summary>
		private static string _templateStyleFileContentFormat = "<{0} Version=\"{1}\" />";

		public static string TemplateStyleLibraryDevelopmentPath => _templateStyleLibraryDevelopmentPath;

		public static string TemplateStyleLibraryPath
		{
			get
			{
				try
				{
					string folder = string.Empty;
					// Outside development the template folder sits beside the executing assembly.
					// Any exception in building the path yields an empty string.
					folder = ((!Utilities.IsDevelopment) ? System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) : TemplateStyleLibraryDevelopmentPath);
					return System.IO.Path.Combine(folder, _templateStyleLibraryFolderName);
				}
				catch (Exception ex)
				{
					_ = ex;
					return string.Empty;
				}
			}
		}

		public static ArrayList StyleLibraryInfos
		{
			get
			{
				checked
				{
					// The styles manager is indexed from 1 to the count inclusive, and each index
					// adds one StyleLibraryInfo. If the server or manager is absent or a call
					// throws, the flag is still cleared, so whatever list was built, possibly
					// empty, stays cached.
					if (_needToLoadStyleLibraryInfos)
					{
						_styleLibraryInfos.Clear();
						try
						{
							if (Utilities.oInventorServer != null)
							{
								Inventor.StylesManager stylesManager = Utilities.oInventorServer.StylesManager;
								if (stylesManager != null)
								{
									int numberOfStyleLibraries;
									stylesManager.GetStyleLibraryCount(out numberOfStyleLibraries);
									for (int i = 1; i <= numberOfStyleLibraries; i++)
									{
										string StyleLibraryInternalName = null;
										string StyleLibraryFileName = null;
										int StyleLibraryVersion = 0;
										stylesManager.GetStyleLibraryMetaInfo(i, out StyleLibraryInternalName, out StyleLibraryFileName, out StyleLibraryVersion);
										_styleLibraryInfos.Add(new StyleLibraryInfo(ref StyleLibraryFileName, ref StyleLibraryInternalName, StyleLibraryVersion));
									}
								}
							}
						}
						catch (Exception ex)
						{
							_ = ex;
						}
						_needToLoadStyleLibraryInfos = false;
					}
					return _styleLibraryInfos;
				}
			}
		}

		public string Path => _path;

		public ArrayList StyleCollections => _styleCollections;

		public LoadStatusEnum LoadStatus => _loadStatus;

		public VersionStatusEnum VersionStatus => _versionStatus;

		/// <summary>
		/// Reports read-only as soon as any collection reports read-only files. With no collections
		/// it reports read-write.
		/// </summary>
		public ReadWriteStatusEnum ReadWriteStatus
		{
			get
			{
				IEnumerator enumerator = default(IEnumerator);
				try
				{
					enumerator = _styleCollections.GetEnumerator();
					while (enumerator.MoveNext())
					{
						if (((StyleCollection)enumerator.Current).ReadWriteStatus == StyleCollection.ReadWriteStatusEnum.ReadOnlyFiles)
						{
							return ReadWriteStatusEnum.ReadOnlyFiles;
						}
					}
				}
				finally
				{
					// Disposes the enumerator when it supports IDisposable, as a foreach loop
					// would.
					if (enumerator is IDisposable)
					{
						(enumerator as IDisposable).Dispose();
					}
				}
				return ReadWriteStatusEnum.ReadWriteFiles;
			}
		}

		/// <summary>
		/// Editing needs both a CurrentVersion rating and no read-only collection. Older, Newer,
		/// Mixed or Unknown ratings all block it.
		/// </summary>
		public bool EditingAllowed
		{
			get
			{
				bool isCurrentVersion = _versionStatus == VersionStatusEnum.CurrentVersion;
				bool isReadWrite = ReadWriteStatus == ReadWriteStatusEnum.ReadWriteFiles;
				if (isCurrentVersion)
				{
					return isReadWrite;
				}
				return false;
			}
		}

		/// <summary>
		/// Any newer collection ends the check with false. Otherwise it needs at least one older
		/// collection, a total migratable count equal to the older count, and no read-only files.
		/// For example, two older collections with only one migratable give 2 != 1, so false.
		/// </summary>
		public bool MigrationAllowed
		{
			get
			{
				checked
				{
					int olderCount = 0;
					int migratableCount = 0;
					foreach (StyleCollection styleCollection in _styleCollections)
					{
						if (styleCollection.VersionStatus == StyleCollection.VersionStatusEnum.NewerVersion)
						{
							return false;
						}
						if (styleCollection.VersionStatus == StyleCollection.VersionStatusEnum.OlderVersion)
						{
							olderCount++;
						}
						if (styleCollection.MigrationAllowed)
						{
							migratableCount++;
						}
					}
					if (olderCount != 0 && olderCount == migratableCount && ReadWriteStatus == ReadWriteStatusEnum.ReadWriteFiles)
					{
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Builds the text from resource lines. With older collections it starts with the
		/// migration-required line, adds the can-migrate line under the same rule as
		/// MigrationAllowed, and ends with the migrate-before-editing line. With none older, it
		/// adds only the read-only line, and only when a collection is read-only.
		/// </summary>
		public string StatusText
		{
			get
			{
				string result = string.Empty;
				checked
				{
					int olderCount = 0;
					int migratableCount = 0;
					bool hasNewerCollection = false;
					foreach (StyleCollection styleCollection in _styleCollections)
					{
						if (styleCollection.VersionStatus == StyleCollection.VersionStatusEnum.OlderVersion)
						{
							olderCount++;
						}
						if (styleCollection.MigrationAllowed)
						{
							migratableCount++;
						}
						if (styleCollection.VersionStatus == StyleCollection.VersionStatusEnum.NewerVersion)
						{
							hasNewerCollection = true;
						}
					}
					// A newer collection zeroes the migratable count, so the "can migrate" line is
					// then left out.
					if (hasNewerCollection)
					{
						migratableCount = 0;
					}
					if (olderCount != 0)
					{
						result += SafeLoadString("RequireMigrationStatus");
						if (olderCount == migratableCount && ReadWriteStatus == ReadWriteStatusEnum.ReadWriteFiles)
						{
							result = result + Environment.NewLine + SafeLoadString("CanMigrateStatus");
						}
					}
					else if (ReadWriteStatus == ReadWriteStatusEnum.ReadOnlyFiles)
					{
						result = result + Environment.NewLine + SafeLoadString("ReadOnlyLiteral");
					}
					if (olderCount != 0)
					{
						result = result + Environment.NewLine + SafeLoadString("MigrateBeforeEditingStatus");
					}
					return result;
				}
			}
		}

		/// <summary>
		/// A null path throws ArgumentNullException and a folder that doesn't exist throws
		/// ArgumentException. A failed preload surfaces as XmlException, and the version rating
		/// runs last because it needs the built collections.
		/// </summary>
		public StyleLibrary(ref string thePath)
		{
			_styleCollections = new ArrayList();
			_loadStatus = LoadStatusEnum.Unknown;
			_versionStatus = VersionStatusEnum.Unknown;
			if (thePath == null)
			{
				throw new ArgumentNullException();
			}
			if (!Directory.Exists(thePath))
			{
				throw new ArgumentException();
			}
			// The path is made absolute and trailing separators are trimmed, so "C:\Lib\" and
			// "C:\Lib" give the same _path.
			_path = System.IO.Path.GetFullPath(thePath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
			if (PreloadCollections() != LoadStatusEnum.LoadedStyleCollections)
			{
				throw new XmlException();
			}
			DetectVersionStatus();
		}

		/// <summary>
		/// Linear search by ordinal, case-sensitive internal name. It returns null when no
		/// collection matches.
		/// </summary>
		public StyleCollection GetStyleCollection(ref string internalName)
		{
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				if (string.CompareOrdinal(styleCollection.InternalName, internalName) == 0)
				{
					return styleCollection;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks up the same internal name in both libraries and passes the pair, either of which
		/// may be null, to StyleCollection.DetermineDifferences. Nothing is compared when either
		/// library is null, and the wait cursor is shown for the duration.
		/// </summary>
		public static void DetermineDifferences(ref string styleCollectionInternalName, ref StyleLibrary firstStyleLibrary, ref StyleLibrary secondStyleLibrary)
		{
			Cursor.Current = Cursors.WaitCursor;
			if (firstStyleLibrary != null && secondStyleLibrary != null)
			{
				StyleCollection theFirstStyleCollection = firstStyleLibrary.GetStyleCollection(ref styleCollectionInternalName);
				StyleCollection theSecondStyleCollection = secondStyleLibrary.GetStyleCollection(ref styleCollectionInternalName);
				StyleCollection.DetermineDifferences(ref theFirstStyleCollection, ref theSecondStyleCollection);
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Returns true only when loading, locking, the collection's delete and the save of all
		/// collections each succeed. An exception from the delete or the save is caught and leaves
		/// the result false.
		/// </summary>
		public bool DeleteStyle(ref Style theStyle)
		{
			bool result = default(bool);
			Cursor.Current = Cursors.WaitCursor;
			if (LoadAllStyles())
			{
				if (Lock())
				{
					try
					{
						if (theStyle.StyleCollection.DeleteStyle(ref theStyle))
						{
							if (Save())
							{
								result = true;
							}
						}
					}
					catch (Exception ex)
					{
						_ = ex;
					}
					finally
					{
						// Reached only after Lock has set the lock, so a cancelled lock prompt
						// never clears a lock this call did not take.
						Unlock();
					}
				}
			}
			Cursor.Current = Cursors.Default;
			return result;
		}

		/// <summary>
		/// Same load, lock, change, save and unlock order as DeleteStyle, with the rename done by
		/// the style's own collection.
		/// </summary>
		public bool RenameStyle(ref Style theStyle, ref string theNewName)
		{
			bool result = default(bool);
			Cursor.Current = Cursors.WaitCursor;
			if (LoadAllStyles())
			{
				if (Lock())
				{
					try
					{
						if (theStyle.StyleCollection.RenameStyle(ref theStyle, ref theNewName))
						{
							if (Save())
							{
								result = true;
							}
						}
					}
					catch (Exception ex)
					{
						_ = ex;
					}
					finally
					{
						Unlock();
					}
				}
			}
			Cursor.Current = Cursors.Default;
			return result;
		}

		public bool ImportStyle(ref Style theStyle, ref bool deepCopy)
		{
			bool result = default(bool);
			Cursor.Current = Cursors.WaitCursor;
			if (LoadAllStyles())
			{
				if (Lock())
				{
					try
					{
						// The style may come from another library, so the target collection in
						// this library is found by the source collection's internal name rather
						// than taken from the style itself.
						string internalName = theStyle.StyleCollection.InternalName;
						if (GetStyleCollection(ref internalName).ImportStyle(ref theStyle, ref deepCopy))
						{
							if (Save())
							{
								result = true;
							}
						}
					}
					catch (Exception ex)
					{
						_ = ex;
					}
					finally
					{
						Unlock();
					}
				}
			}
			Cursor.Current = Cursors.Default;
			return result;
		}

		public bool Migrate()
		{
			// The Yes/No prompt lists the first item's text for each migratable collection and
			// defaults to No. Declining returns true with nothing changed.
			string confirmMessage = SafeLoadString("ConfirmStyleLibraryMigrateMessage1");
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				if (styleCollection.MigrationAllowed)
				{
					confirmMessage = confirmMessage + Environment.NewLine + styleCollection[0].Text;
				}
			}
			confirmMessage = confirmMessage + Environment.NewLine + Environment.NewLine;
			confirmMessage += SafeLoadString("ConfirmStyleLibraryMigrateMessage2");
			string confirmCaption = SafeLoadString("ConfirmStyleLibraryMigrateCaption");
			if (MessageBox.Show(confirmMessage, confirmCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
			{
				return true;
			}
			// Stub files are written for listed collections whose file is absent, before loading,
			// so loading and the host's migration find a file for each one.
			CreateMissingStyleCollectionFiles();
			if (!LoadAllStyles())
			{
				return false;
			}
			string resultMessage = SafeLoadString("StyleLibraryMigrateFailedMessageN", _path) + Environment.NewLine + Environment.NewLine;
			string resultCaption = SafeLoadString("StyleLibraryMigrationResultCaption");
			Inventor.Application app = (Inventor.Application)Utilities.GetRunningInventor();
			string recoveryFile = string.Empty;
			long styleCollectionMigrationSuccessCount = 0L;
			bool failureShown = false;
			try
			{
				// Polls every 100 ms while pumping UI messages until the host reports Ready. The
				// migration call then returns a recovery text and the count of migrated
				// collections.
				while (!app.Ready)
				{
					System.Threading.Thread.Sleep(100);
					Application.DoEvents();
				}
				app._MigrateStylesLibrary(_path, out recoveryFile, out var styleCollectionHasBeenMigratedCount);
				styleCollectionMigrationSuccessCount = styleCollectionHasBeenMigratedCount;
			}
			catch (Exception ex)
			{
				_ = ex;
				resultMessage = resultMessage + SafeLoadString("StyleCollectionsMigrateSuccessMessageN", "0") ?? "";
				MessageBox.Show(resultMessage, resultCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				failureShown = true;
			}
			finally
			{
				// If the host is running silently, the reference is dropped and the process is
				// ended through Utilities.KillInventor.
				if (app != null && app.SilentOperation)
				{
					app = null;
					Utilities.KillInventor();
				}
			}
			// Literal backslash-n pairs in the recovery text become real line breaks.
			recoveryFile = recoveryFile.Replace("\\n", Environment.NewLine);
			// Four outcomes. With zero migrated, an error is shown unless the catch already showed
			// one. A count at least equal to the collection count shows success and rates the
			// library current. Otherwise, a non-empty recovery text is shown with the unmigrated
			// count (e.g. 5 collections with 3 migrated report 2). With no recovery text, the same
			// count goes into the add-in message.
			if (styleCollectionMigrationSuccessCount == 0)
			{
				if (!failureShown)
				{
					resultMessage = resultMessage + SafeLoadString("StyleCollectionsMigrateErrorMessageN", _styleCollections.Count.ToString()) ?? "";
					resultMessage = resultMessage + Environment.NewLine + recoveryFile;
					MessageBox.Show(resultMessage, resultCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			else if (styleCollectionMigrationSuccessCount >= _styleCollections.Count)
			{
				resultMessage = SafeLoadString("StyleLibraryMigrateCompleteMessageN", _path) + Environment.NewLine + Environment.NewLine;
				resultMessage = resultMessage + SafeLoadString("StyleCollectionsMigrateSuccessMessageN", _styleCollections.Count.ToString());
				foreach (StyleCollection styleCollection in _styleCollections)
				{
					resultMessage = resultMessage + Environment.NewLine + styleCollection[0].Text;
				}
				MessageBox.Show(resultMessage, resultCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				_versionStatus = VersionStatusEnum.CurrentVersion;
			}
			else if (string.CompareOrdinal(recoveryFile, string.Empty) != 0)
			{
				resultMessage = resultMessage + SafeLoadString("StyleCollectionsMigrateErrorMessageN", checked(_styleCollections.Count - styleCollectionMigrationSuccessCount).ToString()) ?? "";
				resultMessage = resultMessage + Environment.NewLine + recoveryFile;
				MessageBox.Show(resultMessage, resultCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			else
			{
				resultMessage = resultMessage + SafeLoadString("StyleCollectionsMigrateAddInMessageN", checked(_styleCollections.Count - styleCollectionMigrationSuccessCount).ToString()) ?? "";
				MessageBox.Show(resultMessage, resultCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			// Every collection is unloaded before any is reloaded. Afterwards the load status
			// drops back to collection level and the versions are rated again from the files as
			// they now stand.
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				styleCollection.Unload();
			}
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				styleCollection.Reload();
			}
			_loadStatus = LoadStatusEnum.LoadedStyleCollections;
			DetectVersionStatus();
			return true;
		}

		public void Dump()
		{
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				styleCollection.Dump();
			}
		}

		/// <summary>
		/// Creates one collection for each metadata entry with a non-empty file name, joined to the
		/// library folder, whether or not that file exists. An exception returns Unloaded without
		/// changing _loadStatus, which makes the constructor throw.
		/// </summary>
		private LoadStatusEnum PreloadCollections()
		{
			try
			{
				foreach (StyleLibraryInfo styleLibraryInfo in StyleLibraryInfos)
				{
					if (!string.IsNullOrEmpty(styleLibraryInfo.FileName))
					{
						string thePath = System.IO.Path.Combine(_path, styleLibraryInfo.FileName);
						StyleLibrary owner = this;
						_styleCollections.Add(new StyleCollection(ref owner, ref thePath));
					}
				}
			}
			catch (Exception ex)
			{
				_ = ex;
				return LoadStatusEnum.Unloaded;
			}
			_loadStatus = LoadStatusEnum.LoadedStyleCollections;
			return _loadStatus;
		}

		private void DetectVersionStatus()
		{
			bool hasOlder = false;
			bool hasNewer = false;
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				checked
				{
					// The library info is matched by the collection's file name, so a missing file
					// (version 0) rates older. If none matches, 0 is passed as the default version.
					int theDefaultVersion = 0;
					foreach (StyleLibraryInfo styleLibraryInfo in StyleLibraryInfos)
					{
						if (string.CompareOrdinal(styleLibraryInfo.FileName, System.IO.Path.GetFileName(styleCollection.Path)) == 0)
						{
							theDefaultVersion = styleLibraryInfo.Version;
							break;
						}
					}
					StyleCollection.VersionStatusEnum collectionVersionStatus = styleCollection.DetectVersionStatus(ref theDefaultVersion);
					if (collectionVersionStatus == StyleCollection.VersionStatusEnum.OlderVersion)
					{
						hasOlder = true;
					}
					else if (collectionVersionStatus == StyleCollection.VersionStatusEnum.NewerVersion)
					{
						hasNewer = true;
					}
				}
			}
			// Older without newer gives OlderVersion. Neither gives CurrentVersion, which also
			// holds with no collections at all. Only newer gives NewerVersion, and both give
			// MixedVersion.
			if (hasOlder && !hasNewer)
			{
				_versionStatus = VersionStatusEnum.OlderVersion;
				return;
			}
			if (!hasOlder && !hasNewer)
			{
				_versionStatus = VersionStatusEnum.CurrentVersion;
				return;
			}
			if (!hasOlder && hasNewer)
			{
				_versionStatus = VersionStatusEnum.NewerVersion;
				return;
			}
			_versionStatus = VersionStatusEnum.MixedVersion;
		}

		/// <summary>
		/// Each collection's own error display is turned off while it loads, so failures are
		/// gathered into one message box listing every ErrorText. The status becomes LoadedStyles
		/// only if no collection came back Unloaded.
		/// </summary>
		private bool LoadAllStyles()
		{
			bool result = true;
			string errorTexts = string.Empty;
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				styleCollection.DisplayLoadErrors = false;
				if (styleCollection.LoadStyles() == StyleCollection.LoadStatusEnum.Unloaded)
				{
					errorTexts = errorTexts + styleCollection.ErrorText + "\r\n";
					result = false;
				}
				styleCollection.DisplayLoadErrors = true;
			}
			if (result)
			{
				_loadStatus = LoadStatusEnum.LoadedStyles;
			}
			else
			{
				string message = SafeLoadString("FailedToLoadStyleLibraryN", _path) + "\r\n\r\n" + errorTexts + "\r\n" + SafeLoadString("RemoveXmlFile");
				string caption = SafeLoadString("StyleLibraryErrorCaption");
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return result;
		}

		/// <summary>
		/// While the library path reports locked, the user is asked to Retry or Cancel. Cancel
		/// returns false. Once the lock is free, it is set for this path and true is returned.
		/// </summary>
		private bool Lock()
		{
			string message = SafeLoadString("StyleLibraryLockedMessageN", _path);
			string caption = SafeLoadString("StyleLibraryLockedCaption");
			DialogResult dialogResult = DialogResult.Retry;
			while (Utilities.oApprentice._GetStylesLibraryLockStatus(_path) && dialogResult == DialogResult.Retry)
			{
				dialogResult = MessageBox.Show(message, caption, MessageBoxButtons.RetryCancel, MessageBoxIcon.Asterisk);
			}
			if (dialogResult == DialogResult.Cancel)
			{
				return false;
			}
			Utilities.oApprentice._SetStylesLibraryLockStatus(_path, true);
			return true;
		}

		/// <summary>
		/// Save is attempted on every collection even after one fails, and a single warning follows
		/// if any failed.
		/// </summary>
		private bool Save()
		{
			bool allSaved = true;
			foreach (StyleCollection styleCollection in _styleCollections)
			{
				if (!styleCollection.Save())
				{
					allSaved = false;
				}
			}
			if (!allSaved)
			{
				string message = SafeLoadString("StyleLibrarySaveFailureMessageN", _path);
				string caption = SafeLoadString("SaveStyleLibraryFailedCaption");
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return allSaved;
		}

		/// <summary>
		/// Clears the lock only when one is set for this path.
		/// </summary>
		private void Unlock()
		{
			if (Utilities.oApprentice._GetStylesLibraryLockStatus(_path))
			{
				Utilities.oApprentice._SetStylesLibraryLockStatus(_path, false);
			}
		}

		/// <summary>
		/// Writes a stub file only for entries whose file is absent in this library, so existing
		/// files are kept. The read-only attribute is then cleared on each new file.
		/// </summary>
		private void CreateMissingStyleCollectionFiles()
		{
			foreach (StyleLibraryInfo styleLibraryInfo in StyleLibraryInfos)
			{
				if (!string.IsNullOrEmpty(styleLibraryInfo.FileName))
				{
					string filePath = System.IO.Path.Combine(_path, styleLibraryInfo.FileName);
					if (!File.Exists(filePath))
					{
						string content = string.Format(_templateStyleFileContentFormat, styleLibraryInfo.InternalName, styleLibraryInfo.Version);
						Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(filePath, content, append: false);
						File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
					}
				}
			}
		}

		/// <summary>
		/// Unlike CreateMissingStyleCollectionFiles, this writes a stub for every entry with a file
		/// name into the given folder, replacing any existing file content with the template at the
		/// metadata's version.
		/// </summary>
		public static void OverwriteDuplicatedStyleCollectionFiles(string destStyleLibraryDir)
		{
			foreach (StyleLibraryInfo styleLibraryInfo in StyleLibraryInfos)
			{
				if (!string.IsNullOrEmpty(styleLibraryInfo.FileName))
				{
					string filePath = System.IO.Path.Combine(destStyleLibraryDir, styleLibraryInfo.FileName);
					string content = string.Format(_templateStyleFileContentFormat, styleLibraryInfo.InternalName, styleLibraryInfo.Version);
					Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(filePath, content, append: false);
					File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
				}
			}
		}

		/// <summary>
		/// Resolves a named resource string through Utilities.SafeLoadString, passing up to three
		/// insert values such as the library path or a count. Unused values default to empty
		/// strings.
		/// </summary>
		private static string SafeLoadString(string strName, string item0 = "", string item1 = "", string item2 = "")
		{
			System.Resources.ResourceManager resources = StyleManager.StyleResources;
			return Utilities.SafeLoadString(ref resources, ref strName, ref item0, ref item1, ref item2);
		}
	}
}
