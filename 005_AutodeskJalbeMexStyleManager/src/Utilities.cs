/*
 * Shared helpers that connect to Inventor through COM, shut it down, load formatted resource
 * strings, copy folder trees, test path containment and show help topics. Connecting tries the
 * running object table first, then CreateObject, then launches Inventor.exe and polls. The
 * Apprentice and Inventor Server objects are built by static field initializers the first time the
 * class is touched. oApp holds the application found by GetRunningInventor until KillInventor sets
 * it to null. SafeLoadString is the resource lookup that StyleManager and StyleLibraryInfo both
 * call.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using Inventor;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System.Text;

namespace Autodesk.JalbeMex.StyleManager {

public partial class Utilities {

    [CLSCompliant(false)]
	public static ApprenticeServerComponent oApprentice = LoadApprenticeServer();

	[CLSCompliant(false)]
	public static InventorServerObject oInventorServer = LoadInventorServer();

	/// <summary>
	/// Receives the application object from GetRunningInventor and is read by KillInventor, which
	/// always resets it to null when it finishes.
	/// </summary>
	public static object oApp = RuntimeHelpers.GetObjectValue(new object());


		[DllImport("KERNEL32.DLL", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern long FreeLibrary(long hLibModule);

		[DllImport("KERNEL32.DLL", EntryPoint = "LoadLibraryW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern long LoadLibrary(string lpLibFileName);

		[DllImport("KERNEL32.DLL", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
		static extern IntPtr GetProcAddress(long hModule, string lpProcName);

		delegate int delegate_Loader(ref IntPtr pDispatch, bool bInitializeASC);

		/// <summary>
		/// Because PreserveSig is false, a failing HRESULT from this call surfaces as an exception
		/// instead of a return code.
		/// </summary>
		[DllImport("oleaut32.dll", PreserveSig = false)]
		static extern void GetActiveObject(ref Guid rclsid, IntPtr pvReserved, [MarshalAs(UnmanagedType.IUnknown)] ref object ppunk);

		[DllImport("ole32.dll")]
		static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, ref
	Guid pclsid);

	private static object GetActiveObjectFromROT(string progId)
	{
			// A negative HRESULT means the ProgID is not registered, so no CLSID exists to look
			// up.
			Guid clsid = Guid.Empty;
			if (CLSIDFromProgID(progId, ref clsid) < 0)
				return null;

			object activeObject = null;
			// Fails with an exception when no instance is registered as active, which the catches
			// turn into a null return.
			try {
					GetActiveObject(ref clsid, IntPtr.Zero, ref activeObject);
			}
			catch (COMException e) {
					return null;
			}
			catch (Exception e) {
					return null;
			}

			return activeObject;
	}


	[DllImport("InventorServerLoader.dll", SetLastError = true, CharSet = CharSet.Unicode)]
	static extern int LoadInventorServerOutOfProc(out IntPtr pDispatch);

	[DllImport("RxInventorUtilities", EntryPoint = "CurrentLocaleName", SetLastError = true, CharSet= CharSet.Unicode)]
	static extern bool GetCurrentLocaleName(StringBuilder LocaleName, int nSize);

	public static readonly string CurrentLocaleName = GetCurrentLocaleName();
	static string GetCurrentLocaleName()
	{
		// The buffer holds 10 characters. When the native call reports failure, the name falls
		// back to en-US.
		StringBuilder localeName = new StringBuilder(10);
		if (GetCurrentLocaleName(localeName, localeName.Capacity))
		{ 
			return localeName.ToString();
		}
		else
		{ 
			return "en-US";
		}
	}

	private static bool? _IsDevelopment = null;
	public static bool IsDevelopment
	{
		get
		{
		// The result is computed once and cached in the nullable field. It is false unless the
		// executing assembly's path begins with R:\, compared case-insensitively.
		if (_IsDevelopment.HasValue == false)
			{
			_IsDevelopment = false; // assume false
			string appLoc = Assembly.GetExecutingAssembly().Location;
			// if the R drive is the primary location...
			if ((appLoc.Length >= 3))
			{
				_IsDevelopment = appLoc.ToUpper().StartsWith(@"R:\"); // return true or false
				}
			}
		return (bool)_IsDevelopment;
		}
	}

		public static string HelpFileName
		{
			get
			{
				string helpFileName = string.Empty;
				try {
                    // Only the product major version of this assembly is used. The minor version
                    // is always 0, and both are passed as format items {0} and {1} to the
                    // HelpFileNameN resource. Any failure returns an empty string.
                    int majorVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductMajorPart;
                    int minorVersion = 0;
                    ResourceManager resources = StyleManager.StyleResources;
                    string resourceName = "HelpFileNameN";
                    string item0 = majorVersion.ToString();
                    string item1 = minorVersion.ToString();
                    string item2 = "";
					helpFileName = SafeLoadString(ref resources, ref resourceName, ref item0, ref item1, ref item2);
				}
				catch (Exception ex) {
					helpFileName = string.Empty;
				}
				return helpFileName;
			}
		}

		public static string SafeLoadString(ref ResourceManager mgr, ref string strName, [Optional][DefaultParameterValue("")] ref string item0, [Optional][DefaultParameterValue("")] ref string item1, [Optional][DefaultParameterValue("")] ref string item2)
		{
			// A null manager, key or format item gives an empty string without touching the
			// resources.
			if (mgr == null || strName == null || item0 == null || item1 == null || item2 == null) {
				return string.Empty;
			}

			string sValue = null;
			try {
				// An exception while reading the resource (for example, a missing key) is treated
				// like a null result, leaving an empty format string.
				sValue = mgr.GetString(strName);
			}
			catch (Exception ex) { // resource not found or other exception
				sValue = string.Empty;
			}

			// The text is always passed through string.Format with three items, so resource text
			// "{0}.{1}" with items "5" and "0" becomes "5.0". Literal braces in a resource must be
			// doubled.
			if (sValue == null) {
				sValue = string.Empty;
			}

			// Do formatting even if no arguments
			return string.Format(sValue, item0, item1, item2);
		}


		public static object GetRunningInventor()
		{
				// Switches the calling thread to the en-US culture before any late-bound calls are
				// made.
				System.Globalization.CultureInfo objUSCulture = new System.Globalization.CultureInfo("en-US");
				System.Threading.Thread.CurrentThread.CurrentCulture = objUSCulture;

				oApp = GetActiveObjectFromROT("Inventor.Application");
				if (oApp != null) {
						return RuntimeHelpers.GetObjectValue(oApp);
				}

				// Runs only when no instance is in the running object table.
				try {
						oApp = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("Inventor.Application", ""));

				}
				catch (Exception ex) {
					// Wait for Inventor to load
					if ((LaunchInventorDirectly() != null)) {
						// Shows the busy cursor and polls the running object table every 5
						// seconds. The loop exits once a counter passes 23, so it makes 24 checks,
						// about 120 seconds in total, before giving up.
						Cursor.Current = Cursors.AppStarting;
						int sleepCounter = 0;
						do {
							System.Threading.Thread.Sleep(5000);
							oApp = GetActiveObjectFromROT("Inventor.Application");
							if (oApp != null)
								break;
							sleepCounter = (sleepCounter + 1);
						} while (!(sleepCounter > 23));
						Cursor.Current = Cursors.Default;
					}
				}

				// Any instance obtained here is put into silent, hidden mode through late-bound
				// property sets.
				if (oApp != null) {
						NewLateBinding.LateSet(oApp, null, "SilentOperation", new object[] { true }, null, null);
						NewLateBinding.LateSet(oApp, null, "Visible", new object[] { false }, null, null);
				}

				return RuntimeHelpers.GetObjectValue(oApp);
		}

	private static Process LaunchInventorDirectly()
	{
		try  {
			// Inventor.exe is started only if it sits in this application's startup folder, with
			// /Automation. The result is null if the file is missing or the start throws.
			string inventorExePath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Inventor.exe");
			if (System.IO.File.Exists(inventorExePath) == false)
				return null;

			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName = inventorExePath;
			info.Arguments = @"/Automation";
			info.UseShellExecute = false;
			return Process.Start(info);
		}
		catch (Exception ex) {
			return null;
		}
	}

	public static void KillInventor()
	{
		Cursor.Current = Cursors.WaitCursor;

		// Inventor is asked to Quit only when it has zero open documents. After a 10-second wait,
		// every process named Inventor or Inventor32bitHost is killed regardless. All exceptions
		// are swallowed.
		try  {

			// Shut down Inventor if it is up
			if (oApp != null && Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(NewLateBinding.LateGet(oApp, null, "Documents", new object[] { }, null, null, null), null, "Count", new object[] { }, null, null, null), 0, false)) {
				NewLateBinding.LateCall(oApp, null, "Quit", new object[] {
				}, null, null, null, true);
			}

			// Wait a little bit
			System.Threading.Thread.Sleep(10000);

			// real shutdown with whatever it takes
			Cursor.Current = Cursors.WaitCursor;
			Process[] inventorProcesses = Process.GetProcessesByName("Inventor");
			for (int i = 0; i < inventorProcesses.Length; i++) {
				inventorProcesses[i].Kill();
			}

			// look for the 32 bit host in the running processes as well
			Process[] hostProcesses = Process.GetProcessesByName("Inventor32bitHost");
			for (int i = 0; i < hostProcesses.Length; i++) {
				hostProcesses[i].Kill();
			}

		}
		catch (Exception ex) {

		} finally {
			// Runs even after an exception, so later calls never reuse the old application object.
			oApp = null;
			Cursor.Current = Cursors.Default;
		}
	}

	public static bool CopyDirectory(ref string sourceDirectory, ref string destinationDirectory, [Optional][DefaultParameterValue(true)] ref bool recursive)
	{
		// The top-level destination is captured once and handed down through every recursion
		// level.
		string originalDestDirectory = destinationDirectory;
		return (SafeCopyDirectory(ref sourceDirectory, ref destinationDirectory, ref originalDestDirectory, ref recursive));
	}

	static private bool SafeCopyDirectory(ref string sourceDirectory, ref string destinationDirectory, ref string originalDestDirectory, [Optional][DefaultParameterValue(true)] ref bool recursive)
	{
		// if either string passed in is null then get outta dodge
		if ((sourceDirectory == null || destinationDirectory == null)) {
			return false;
		}
		// The source is compared with the original top-level destination, not the current one. For
		// example, copying C:\a to C:\a\copy reaches entry C:\a\copy, and that entry is refused
		// here instead of being copied into itself. The comparison ignores case.
		if ((object.Equals(Strings.LCase(sourceDirectory), Strings.LCase(originalDestDirectory)))) {
			// make sure that the source and destination are different,  shouldn't really happen but hey
			return false;
		}

		try {
			// copy the files
			if ((!System.IO.Directory.Exists(destinationDirectory))) {
				// Creates the destination, including missing parent folders, when it does not yet
				// exist.
				System.IO.Directory.CreateDirectory(destinationDirectory);
			}

			// Lists files and subfolders together; the recursive check below tells them apart.
			string[] fileList = System.IO.Directory.GetFileSystemEntries(sourceDirectory);

			int i;
			for (i = 0; i < fileList.Length; i++) {
				string entry = fileList[i];
				string entryName = System.IO.Path.GetFileName(entry);
				string completePath = System.IO.Path.Combine(destinationDirectory, entryName);
				if ((recursive && System.IO.Directory.Exists(entry))) {
					// A failed subfolder copy stops the copy and returns false from this level; the
					// original destination itself is skipped, not failed.
					if (!SafeCopyDirectory(ref entry, ref completePath, ref originalDestDirectory, ref recursive)
						&& !object.Equals(Strings.LCase(entry), Strings.LCase(originalDestDirectory))) {
						return false;
					}
				} else {
					// Existing files at the destination are overwritten.
					System.IO.File.Copy(entry, completePath, true);
				}
			}

		}
		catch (Exception ex) {
			// Any IO error aborts the copy at this level and returns false. Entries already copied
			// are left in place.
			return false;
		}
		return true;

	}

	public static bool IsSubDirectory(ref string strRootPath, ref string strSubPath)
	{
		string separator = null;
		string rootPathWithSeparator = null;

		// The separator is appended to both paths before normalizing, so a path equal to the root
		// also counts as inside it, and the result is true.
		separator = System.IO.Path.DirectorySeparatorChar.ToString();

		//We need to add the directory seperator so we can differentiate between D:\foo1 and D:\foo12 if strSubPath is D:\foo12\demo
		rootPathWithSeparator = System.IO.Path.GetFullPath(strRootPath + separator);

		//We don't want case so compare ordinally ignoring case.
		return (System.IO.Path.GetFullPath(strSubPath + separator).StartsWith(rootPathWithSeparator, StringComparison.OrdinalIgnoreCase));
	}

	public static void DisplayHelpTopic(ref string FileName, ref string TopicName)
	{
		// Does nothing when the Apprentice server or its help manager is null.
		if ((oApprentice != null)) {
			HelpManager helpMgr = oApprentice.HelpManager;
			if ((helpMgr != null)) {
				helpMgr.DisplayHelpTopic(FileName, TopicName);
			}
		}
	}

	private static InventorServerObject LoadInventorServer()
	{
			InventorServerObject inventorServer = null;
			try
			{
					IntPtr pDispatch;
					// The loader's return code is ignored. A failure shows up only as an exception
					// on the wrap below, which is swallowed and leaves the result null.
					LoadInventorServerOutOfProc(out pDispatch);
					inventorServer = (InventorServerObject)Marshal.GetObjectForIUnknown(pDispatch);
			}
			catch (Exception ex)
			{
			}

			return inventorServer;
	}
}
}
