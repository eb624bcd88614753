// Inventor.cs
// Version: 4.5.89.18634

#pragma warning disable

using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Inventor
{
	#region Event handler signatures

	/// <summary>event handler signature: Application.ApplicationEventsSink.OnNewDocument</summary>
	[TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488",
	                "Inventor.ApplicationEventsSink_OnNewDocumentEventHandler")]
	public delegate void ApplicationEventsSink_OnNewDocumentEventHandler
	(
		[In, MarshalAs(UnmanagedType.Interface)] _Document DocumentObject,
		[In] EventTimingEnum BeforeOrAfter,
		[In, MarshalAs(UnmanagedType.Interface)] NameValueMap Context,
		out HandlingCodeEnum HandlingCode
	);

	/// <summary>event handler signature: Application.ApplicationEventsSink.OnDeactivateDocument</summary>
	[TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488",
	                "Inventor.ApplicationEventsSink_OnDeactivateDocumentEventHandler")]
	public delegate void ApplicationEventsSink_OnDeactivateDocumentEventHandler
	(
		[In, MarshalAs(UnmanagedType.Interface)] _Document DocumentObject,
		[In] EventTimingEnum BeforeOrAfter,
		[In, MarshalAs(UnmanagedType.Interface)] NameValueMap Context,
		out HandlingCodeEnum HandlingCode
	);

	/// <summary>event handler signature: Application.ApplicationEventsSink.OnActivateDocument</summary>
	[TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488",
	                "Inventor.ApplicationEventsSink_OnActivateDocumentEventHandler")]
	public delegate void ApplicationEventsSink_OnActivateDocumentEventHandler
	(
		[In, MarshalAs(UnmanagedType.Interface)] _Document DocumentObject,
		[In] EventTimingEnum BeforeOrAfter,
		[In, MarshalAs(UnmanagedType.Interface)] NameValueMap Context,
		out HandlingCodeEnum HandlingCode
	);

	/// <summary>event handler signature: Application.ApplicationEventsSink.OnCloseDocument</summary>
	[TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488",
	                "Inventor.ApplicationEventsSink_OnCloseDocumentEventHandler")]
	public delegate void ApplicationEventsSink_OnCloseDocumentEventHandler
	(
		[In, MarshalAs(UnmanagedType.Interface)] _Document DocumentObject,
		[In, MarshalAs(UnmanagedType.BStr)] string FullDocumentName,
		[In] EventTimingEnum BeforeOrAfter,
		[In, MarshalAs(UnmanagedType.Interface)] NameValueMap Context,
		out HandlingCodeEnum HandlingCode
	);

	#endregion

	#region Coclass interfaces

	#region Application

	[ComImport]
	[Guid("70109AA0-63C1-11D2-B78B-0060B0EC020B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[DefaultMember("Type")]
	public partial interface Application
	{
		/// <summary>
		/// Only some of the members of Inventor's Application interface are declared in this stub,
		/// while the real interface has many more. Because the interface is IDispatch-based, each
		/// call goes by the DispId on its member, so leaving members out does not change which
		/// member a declared one reaches.
		/// </summary>
		[DispId(0)]
		ObjectTypeEnum Type { [DispId(0)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)] get; }
		[DispId(50331956)]
		SoftwareVersion SoftwareVersion { [DispId(50331956)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331922)]
		ApplicationEvents ApplicationEvents { [DispId(50331922)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331941)]
		ApplicationAddIns ApplicationAddIns { [DispId(50331941)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331961)]
		TransientObjects TransientObjects { [DispId(50331961)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331989)]
		GeneralOptions GeneralOptions { [DispId(50331989)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50332002)]
		DesignProjectManager DesignProjectManager { [DispId(50332002)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331995)]
		ColorScheme ActiveColorScheme { [DispId(50331995)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331905)]
		_Document ActiveDocument { [DispId(50331905)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331946)]
		Int32 MainFrameHWND { [DispId(50331946)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)] get; }
		[DispId(50331949)]
		CommandManager CommandManager { [DispId(50331949)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331950)]
		HelpManager HelpManager { [DispId(50331950)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50331981)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		void CreateFileDialog([MarshalAs(UnmanagedType.Interface)] out FileDialog Dialog);

		[DispId(50331990)]
		UserInterfaceManager UserInterfaceManager { [DispId(50331990)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50332034)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.Interface)]
		ProgressBar CreateProgressBar
		(
			[In] bool DisplayInStatusBar,
			[In] Int32 NumberOfSteps,
			[In, MarshalAs(UnmanagedType.BStr)] string Title,
			[In, Optional, DefaultParameterValue(false)] bool AllowCancel,
			[In, Optional, DefaultParameterValue(0)] Int32 HWND
		);
	}

	#endregion

	#region ApplicationAddInServer
	[ComImport]
	[Guid("E3571293-DB40-11D2-B783-0060B0F159EF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	public partial interface ApplicationAddInServer
	{
		[DispId(50336257)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		void Activate
		(
			[In, MarshalAs(UnmanagedType.Interface)] ApplicationAddInSite AddInSiteObject,
			[In] bool FirstTime
		);

		[DispId(50336258)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		void Deactivate();

		[DispId(50336259)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		void ExecuteCommand([In] Int32 CommandID);

		[DispId(50336260)]
		object Automation { [DispId(50336260)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.IDispatch)] get; }
	}
	#endregion

	#region ApplicationAddInSite
	[ComImport]
	[Guid("E3571299-DB40-11D2-B783-0060B0F159EF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	[DefaultMember("Type")]
	public partial interface ApplicationAddInSite
	{
		[DispId(0)]
		ObjectTypeEnum Type { [DispId(0)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)] get; }
		[DispId(50336769)]
		Application Application { [DispId(50336769)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
		[DispId(50336773)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		[return:MarshalAs(UnmanagedType.BStr)]
		string LicenseChallenge();

		[DispId(50336774)]
		[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)]
		AddInLicenseStatusEnum LicenseResponse([In, MarshalAs(UnmanagedType.BStr)] string Response);
	}
	#endregion

	#region ApplicationAddIns
	[ComImport]
	[Guid("A0481EEA-2031-11D3-B78D-0060B0F159EF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeIdentifier]
	public partial interface ApplicationAddIns : IEnumerable
	{
		/// <summary>
		/// Of Inventor's ApplicationAddIns collection, this stub declares only the lookup by client
		/// id plus enumeration. The real collection also offers a count and lookup by position.
		/// </summary>
		[DispId(50335746)]
		[IndexerName("ItemById")]
		ApplicationAddIn this[[In, MarshalAs(UnmanagedType.BStr)] string ClientId] { [DispId(50335746)][MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
	}
	#endregion

	#endregion

	#region Enumerations

	#region AccuracyEnum

	[Guid("44DFACF2-5DB1-4BE6-8C08-10B27F13F2B2")]
	[TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.AccuracyEnum")]
	public enum AccuracyEnum
	{
		kLow = 69377,
		kMedium = 69378,
		kHigh = 69379,
		kVeryHigh = 69380
	}

	#endregion

	#region AddInLicenseStatusEnum

	[Guid("80A5C2E4-88A5-42DF-9D98-6B0AADB49B98")]
	[TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488",
	                "Inventor.AddInLicenseStatusEnum")]
	public enum AddInLicenseStatusEnum
	{
		kAddInLicenseStatusUnlicensed = 76289,
		kAddInLicenseStatusAvailable = 76290,
		kAddInLicenseStatusUnavailable = 76291
	}

	#endregion

	#endregion
}
#pragma warning restore
