/*
 * Declares local definitions of COM interfaces so that managed code can walk a hardware
 * configuration through its properties: a station exposes Racks and SubSystems, a rack and a
 * module expose Modules, a subsystem exposes Slaves, a slave exposes Modules, and the extended
 * module interface adds addresses, channel symbols, subnets and connections. Each interface is
 * bound to the native one by its Guid, and TypeIdentifier lets the runtime treat it as equivalent
 * to the same type embedded elsewhere. Strings cross as BSTRs and object values as VARIANTs. The
 * interfaces have no InterfaceType attribute, so they default to dual and early-bound calls go
 * through slots in declaration order; reordering members changes which native method is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;


namespace S7HCOM_XLib
{
    /// <summary>
    /// Module collection that exposes only Count and the enumerator, each bound by its DispId.
    /// </summary>
    [ComImport]
    [Guid("283E07A0-D45D-11D1-89E2-0000C092E9AB")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IS7Modules : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM ID for the enumerator member. The custom marshaler wraps
        /// the native enumerator as an IEnumerator so that foreach works, and "new" hides the
        /// inherited IEnumerable method so this marshaled signature is the one used.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        [DispId(1)]
        int Count { get; }
    }

    /// <summary>
    /// A module with a name, a log path and child modules, plus an attribute walk.
    /// </summary>
    [ComImport]
    [Guid("283E07A2-D45D-11D1-89E2-0000C092E9AB")]
    [TypeIdentifier]
    public interface IS7Module
    {
        /// <summary>
        /// The setter passes the value in as a BSTR, so assigning Name writes to the native object.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LogPath { get; }
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Modules Modules { get; }
        /// <summary>
        /// Attributes are read by calling GetFirstAttribute once and then GetNextAttribute
        /// repeatedly. Each call returns a name and a VARIANT value through out parameters. The int
        /// result is passed straight through and is not interpreted here.
        /// </summary>
        [DispId(8)]
        int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(9)]
        int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
    }

    /// <summary>
    /// A separate interface with its own Guid that repeats Name and Modules with the same DispIds
    /// as IS7Module and adds further members. A module object must be cast to it, which queries the
    /// native object for this Guid.
    /// </summary>
    [ComImport]
    [Guid("E5501B37-117F-419C-80AF-79F073107988")]
    [TypeIdentifier]
    public interface IS7Module6
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Modules Modules { get; }
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string MLFB { get; }
        /// <summary>
        /// Input and output address lists come in Local and Cpu pairs at DispIds 12 to 15, each
        /// returned as an S7Addresses collection.
        /// </summary>
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Addresses LocalInAddresses { get; }
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Addresses LocalOutAddresses { get; }
        [DispId(14)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Addresses CpuInAddresses { get; }
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Addresses CpuOutAddresses { get; }
        [DispId(17)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7SubSystem SubSystem { get; }
        [DispId(28)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7ChannelSymbols ChannelSymbols { get; }
        [DispId(29)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Subnets Subnets { get; }
        /// <summary>
        /// Returns the connection collection interface directly, not a class type like the other
        /// properties.
        /// </summary>
        [DispId(37)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IS7Conns Conns { get; }
        [DispId(47)]
        int MasterIOAddress { get; }
        [DispId(52)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Modules TransferUnits { get; }
        /// <summary>
        /// The only writable integer on this interface; the setter takes an input int.
        /// </summary>
        [DispId(68)]
        int MPIAddress { get; [param: In] set; }
    }

    /// <summary>
    /// Every member is a readable and writable int, so setting one writes straight to the native
    /// address entry.
    /// </summary>
    [ComImport]
    [Guid("04AB7CF3-E4AC-11D1-8AE0-008029EC9565")]
    [TypeIdentifier]
    public interface IS7Address
    {
        [DispId(1)]
        int LogicalAddress { get; [param: In] set; }
        [DispId(3)]
        int Length { get; [param: In] set; }
        [DispId(4)]
        int PartProcessImage { get; [param: In] set; }
        [DispId(5)]
        int Area { get; [param: In] set; }
        [DispId(6)]
        int BitAddress { get; [param: In] set; }
    }

    /// <summary>
    /// Declares only the enumerator, so entries are reached with foreach.
    /// </summary>
    [ComImport]
    [Guid("04AB7CF1-E4AC-11D1-8AE0-008029EC9565")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IS7Addresses : IEnumerable
    {
        /// <summary>
        /// Same enumerator mapping as in IS7Modules.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Channel is read-only, while Name and Type can be set.
    /// </summary>
    [ComImport]
    [Guid("882DE1F6-C01A-11D2-8BB8-008029EC9565")]
    [TypeIdentifier]
    public interface IS7ChannelSymbol
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)]
        int Channel { get; }
        [DispId(5)]
        S7_CHANNEL_TYPE Type { get; [param: In] set; }
    }

    /// <summary>
    /// A connection with a name, log path, type, index, ID and its own attribute walk.
    /// </summary>
    [ComImport]
    [Guid("F9A5CE10-8976-11D4-B529-00105A2E74F1")]
    [TypeIdentifier]
    public interface IS7Conn
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LogPath { get; }
        [DispId(3)]
        S7ConnType Type { get; }
        /// <summary>
        /// Returned as a VARIANT object, so its runtime type depends on the native value.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Index { get; }
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ID { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// This attribute pair sits at DispIds 9 and 10, not 8 and 9 as on modules and stations,
        /// and is used the same way.
        /// </summary>
        [DispId(9)]
        int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(10)]
        int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
    }

    /// <summary>
    /// Declares only Count and does not redeclare a DispId -4 enumerator as the other collections
    /// do.
    /// </summary>
    [ComImport]
    [Guid("F9A5CE12-8976-11D4-B529-00105A2E74F1")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IS7Conns : IEnumerable
    {
        [DispId(1)]
        int Count { get; }
    }

    /// <summary>
    /// Rack collection that can only be enumerated.
    /// </summary>
    [ComImport]
    [Guid("7F0AF6A1-C871-11D1-8ABD-008029EC9565")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface IS7Racks : IEnumerable
    {
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// A station with its name, racks, type, subsystems, attribute walk and Export.
    /// </summary>
    [ComImport]
    [Guid("5AFDED7E-C7C6-11D1-8ABD-008029EC9565")]
    [TypeIdentifier]
    public interface IS7Station
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Racks Racks { get; }
        /// <summary>
        /// Returns the STATIONTYPE enumeration value.
        /// </summary>
        [DispId(5)]
        STATIONTYPE Type { get; }
        [DispId(8)]
        int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(9)]
        int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7SubSystems SubSystems { get; }
        /// <summary>
        /// Takes a path as an input BSTR and returns nothing, so any failure comes back as a COM
        /// exception.
        /// </summary>
        [DispId(16)]
        void Export([In] [MarshalAs(UnmanagedType.BStr)] string PathName);
    }

    /// <summary>
    /// Declares only ProjectSubnets at DispId 21, which is reached by casting a station object to
    /// this interface.
    /// </summary>
    [ComImport]
    [Guid("61697E8B-A868-4C0D-92CB-C5846C7B7690")]
    [TypeIdentifier]
    public interface IS7Station5
    {
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Subnets ProjectSubnets { get; }
    }

    /// <summary>
    /// A rack with only its modules and an attribute walk at DispIds 8 and 9.
    /// </summary>
    [ComImport]
    [Guid("7F0AF6A3-C871-11D1-8ABD-008029EC9565")]
    [TypeIdentifier]
    public interface IS7Rack
    {
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Modules Modules { get; }
        [DispId(8)]
        int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(9)]
        int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
    }

    /// <summary>
    /// A subsystem with its name, slaves, subnet name and attribute walk. SubnetName can be set.
    /// </summary>
    [ComImport]
    [Guid("08EBB690-EA3F-11D1-8AEA-008029EC9565")]
    [TypeIdentifier]
    public interface IS7SubSystem
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Index and IOSubsysNr both come back as VARIANT objects, so callers must check their
        /// runtime type.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Index { get; }
        [DispId(7)]
        int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(8)]
        int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Slaves Slaves { get; }
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string SubnetName { get; [param: MarshalAs(UnmanagedType.BStr)] [param: In] set; }
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object IOSubsysNr { get; }
    }

    /// <summary>
    /// A slave with its name, MLFB, attribute walk and Modules. It links the subsystem level back
    /// down to modules.
    /// </summary>
    [ComImport]
    [Guid("29B1EC43-EE28-11D1-8AF0-008029EC9565")]
    [TypeIdentifier]
    public interface IS7Slave
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Name { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string MLFB { get; }
        [DispId(7)]
        int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(8)]
        int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.Interface)]
        S7Modules Modules { get; }
    }
}
