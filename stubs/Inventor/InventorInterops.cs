/*
 * Declares, for the program's own use, a few interfaces and enums of the Inventor COM API, each
 * bound by GUID and dispatch ID so that calls go to the running Inventor through IDispatch. The
 * real Inventor interfaces carry many more members than these declarations, so only the properties
 * and methods listed here can be called through these types.
 */
namespace Inventor
{
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("Type")]
    [System.Runtime.InteropServices.Guid("9A14B139-7101-40B1-BD92-B3F9870DC7F0")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface DesignProject
    {
        [System.Runtime.InteropServices.DispId(0)]
        ObjectTypeEnum Type { get; }

        [System.Runtime.InteropServices.DispId(50379031)]
        string TemplatesPath
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Reflection.DefaultMember("Type")]
    [System.Runtime.InteropServices.Guid("4A60CB5E-1EE8-4180-A801-194704F3021E")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface DesignProjectManager
    {
        [System.Runtime.InteropServices.DispId(0)]
        ObjectTypeEnum Type { get; }

        [System.Runtime.InteropServices.DispId(50401026)]
        DesignProject ActiveDesignProject
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("4E1C27BA-D992-411F-9DE2-BD630285E4B3")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface DesignViewRepresentation
    {
        [System.Runtime.InteropServices.DispId(100679425)]
        string Name
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        [System.Runtime.InteropServices.DispId(100679426)]
        DesignViewTypeEnum DesignViewType { get; }

        [System.Runtime.InteropServices.DispId(100679446)]
        bool Publish { get; set; }
    }
    [System.Runtime.InteropServices.Guid("4545E3EA-632E-42B3-A0EB-DF3978A1DC20")]
    [System.Runtime.InteropServices.TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.DesignViewTypeEnum")]
    public enum DesignViewTypeEnum
    {
        kMasterDesignViewType = 57345,
        kPrivateDesignViewType = 57346,
        kPublicDesignViewType = 57347,
        kTransientDesignViewType = 57348,
        kAllVisibleDesignViewType = 57349,
        kNothingVisibleDesignViewType = 57350,
        kLastActiveDesignViewType = 57351,
    }
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("70109AA1-63C1-11D2-B78B-0060B0EC020B")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Reflection.DefaultMember("Type")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface Document
    {
        [System.Runtime.InteropServices.DispId(0)]
        ObjectTypeEnum Type { get; }

        [System.Runtime.InteropServices.DispId(50332162)]
        string FullFileName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        [System.Runtime.InteropServices.DispId(50332166)]
        void Activate();

        [System.Runtime.InteropServices.DispId(50332168)]
        bool Dirty { get; set; }

        [System.Runtime.InteropServices.DispId(50332169)]
        void Save();

        [System.Runtime.InteropServices.DispId(50332203)]
        UnitsOfMeasure UnitsOfMeasure
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        [System.Runtime.InteropServices.DispId(50332269)]
        string ModelStateName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.Guid("4E27C06E-4D6A-4E53-9F84-32A0643623CF")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface Environment
    {
        [System.Runtime.InteropServices.DispId(50363911)]
        string InternalName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        [System.Runtime.InteropServices.DispId(50363923)]
        PanelBar PanelBar
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    [System.Runtime.InteropServices.Guid("A2C3ED67-66CC-40C3-A97C-BD07BE5A508E")]
    [System.Runtime.InteropServices.TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.EnvironmentStateEnum")]
    public enum EnvironmentStateEnum
    {
        kRequestActivateEnvironmentState = 50949,
        kActivateEnvironmentState = 50945,
        kSuspendEnvironmentState = 50946,
        kResumeEnvironmentState = 50947,
        kTerminateEnvironmentState = 50948,
    }
    [System.Runtime.InteropServices.Guid("0B18EEF4-8293-11D2-B770-0060B0F159EF")]
    [System.Runtime.InteropServices.TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.EventTimingEnum")]
    public enum EventTimingEnum
    {
        kBefore = 4097,
        kAfter = 4098,
        kAbort = 4099,
    }
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("Type")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.Guid("DBB345F5-06CB-4B20-96B8-C47EF589ECBE")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface GeneralOptions
    {
        [System.Runtime.InteropServices.DispId(50386689)]
        string TextAppearance
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        [System.Runtime.InteropServices.DispId(50386690)]
        int TextSize { get; set; }

        [System.Runtime.InteropServices.DispId(0)]
        ObjectTypeEnum Type { get; }
    }
    [System.Runtime.InteropServices.Guid("70109AAE-63C1-11D2-B78B-0060B0EC020B")]
    [System.Runtime.InteropServices.TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.HandlingCodeEnum")]
    public enum HandlingCodeEnum
    {
        kEventHandled = 513,
        kEventNotHandled = 514,
        kEventCanceled = 515,
    }
    [System.Runtime.InteropServices.Guid("6BA435D1-BBD6-11D4-8DE6-0010B541CAA8")]
    [System.Runtime.InteropServices.TypeIdentifier("D98A091D-3A0F-4C3E-B36E-61F62068D488", "Inventor.IOMechanismEnum")]
    public enum IOMechanismEnum
    {
        kUnspecifiedIOMechanism = 13057,
        kDataDropIOMechanism = 13058,
        kFileBrowseIOMechanism = 13059,
        kPasteSpecialIOMechanism = 13060,
    }
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("6BA435DD-BBD6-11D4-8DE6-0010B541CAA8")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeIdentifier]
    public partial interface NameValueMap : System.Collections.IEnumerable
    {
        /// <summary>
        /// Inventor's NameValueMap also has Count, Add, Remove and other members, but this stub
        /// declares only the by-name indexer and enumeration.
        /// </summary>
        [System.Runtime.InteropServices.DispId(50351106)]
        object this[[System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name]
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
    }
}
