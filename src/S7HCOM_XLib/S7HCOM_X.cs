/*
 * Declares COM interop views of two external type libraries so managed code can call their objects
 * without referencing a separate interop assembly. Each interface pairs a Guid with
 * TypeIdentifier, which lets the runtime treat it as equivalent to any other definition carrying
 * the same Guid. The enums carry a library scope and full name in TypeIdentifier for the same
 * matching. Callers reach project, station, program, block, subnet and sync-domain objects through
 * these interfaces. Their properties and methods are dispatched by DispId.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security;
#pragma warning disable 1591

namespace S7HCOM_XLib
{
	[Guid("882C80C8-85BF-4ABA-A63B-DA27BFE44163")]
	[TypeIdentifier]
	[ComImport]
	public interface IS7Subnet2
	{
		/// <summary>
		/// For ComImport interfaces, declaration order fixes the vtable slot each member binds to,
		/// so reordering members here changes which native method an early-bound call reaches.
		/// </summary>
		[DispId(1)]
		string Name
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(3)]
		object Index
		{
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(6)]
		S7SubnetType Type
		{
			[DispId(6)]
			get;
		}

		/// <summary>
		/// The attribute name comes back as a BSTR and its value as a VARIANT, so callers receive a
		/// string and a boxed object.
		/// </summary>
		[DispId(8)]
		int GetFirstAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);

		[DispId(9)]
		int GetNextAttribute([MarshalAs(UnmanagedType.BStr)] out string pAttrName, [MarshalAs(UnmanagedType.Struct)] out object pAttrVal);

		[DispId(14)]
		S7SyncDomains SyncDomains
		{
			[DispId(14)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
	[ComImport]
	[Guid("5F2C98D6-526D-11D4-B4FB-00105A2E74F1")]
	[DefaultMember("Item")]
	[TypeIdentifier]
	public interface IS7Subnets: IEnumerable
	{
		/// <summary>
		/// DispId -4 is the standard COM new-enum member. The custom marshaler wraps the returned
		/// IEnumVARIANT as an IEnumerator, which lets foreach work over the collection.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();


		[DispId(1)]
		int Count { [DispId(1)] get; }
	}

	[TypeIdentifier]
	[ComImport]
	[Guid("10E62235-0058-4770-9886-8337E4D899DC")]
	public interface IS7SyncDomain
	{
		[DispId(1)]
		string Name
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}

	[TypeIdentifier("5afded71-c7c6-11d1-8abd-008029ec9565", "S7HCOM_XLib.S7ConnType")]
	public enum S7ConnType
	{
		INVALID,
		S7_CONNECTION,
		S7_CONNECTION_REDUNDANT,
		POINTTOPOINT,
		FDL,
		ISO,
		FMS,
		ISO_ON_TCP,
		UDP,
		EMAIL,
		SOCKET_TCP
	}

	[TypeIdentifier("5afded71-c7c6-11d1-8abd-008029ec9565", "S7HCOM_XLib.S7SubnetType")]
	public enum S7SubnetType
	{
		/// <summary>
		/// Numbering starts at 1 and the later members follow on: PROFIBUS is 2 and FF is 5. No
		/// member has the value 0, which default(S7SubnetType) holds.
		/// </summary>
		MPI = 1,
		PROFIBUS,
		INDUSTRIAL_ETHERNET,
		PTP,
		FF
	}

	[TypeIdentifier("5afded71-c7c6-11d1-8abd-008029ec9565", "S7HCOM_XLib.S7_CHANNEL_TYPE")]
	public enum S7_CHANNEL_TYPE
	{
		S7_CHANNEL_NONE,
		S7_CHANNEL_INPUT,
		S7_CHANNEL_OUTPUT
	}

	[TypeIdentifier("5afded71-c7c6-11d1-8abd-008029ec9565", "S7HCOM_XLib.STATIONTYPE")]
	public enum STATIONTYPE
	{
		NONE,
		/// <summary>
		/// The implicit members count up from the explicit value before them, so S7400H is 41 and
		/// HMI_BASED, S7_TDC and S7_FOREIGN are 51, 52 and 53. S7_PGPC is set explicitly to 45.
		/// </summary>
		S7300 = 30,
		S7400 = 40,
		S7400H,
		PC_BASED = 50,
		HMI_BASED,
		S7_TDC,
		S7_FOREIGN,
		S7_PGPC = 45
	}
}
namespace SimaticLib {
	[Guid("AA6AC583-1722-11D6-9842-080006247F7D")]
	[TypeIdentifier]
	[ComImport]
	[DefaultMember("Name")]
	public interface IS7Block3 : IS7Block2, IS7Block, IS7SWItem
	{
		/// <summary>
		/// Redeclared with new so the interface exposes Name at DispId 0 itself, matching its
		/// DefaultMember.
		/// </summary>
		[DispId(0)]
		new string Name
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		[DispId(22)]
		S7BlockType ConcreteType
		{
			[DispId(22)]
			get;
		}
		[DispId(33)]
		string SymbolicName
		{
			[DispId(33)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(34)]
		string Language
		{
			[DispId(34)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Flags is optional and defaults to 0 when omitted.
		/// </summary>
		[DispId(39)]
		void GenerateSource([In] [MarshalAs(UnmanagedType.BStr)] string Filename, [In] int Flags = 0);

		bool KnowHowProtection { [DispId(41)]
			get ; }
	}
	[Guid("D2C32322-BF39-11D1-BAD8-0060086A411D")]
	[TypeIdentifier]
	[ComImport]
	[DefaultMember("Name")]
	public interface IS7Project
	{
		[DispId(0)]
		string Name
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(6)]
		S7Programs Programs
		{
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(17)]
		S7Stations Stations
		{
			[DispId(17)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
[ComImport]
	[DefaultMember("Item")]
	[TypeIdentifier]
	[Guid("9A853AD0-BA8E-11D1-BAD8-0060086A411D")]
	public interface IS7Projects : IEnumerable
	{
		/// <summary>
		/// When Type is omitted, the project is created as S7Project, whose value is 1122305.
		/// </summary>
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IS7Project Add([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [MarshalAs(UnmanagedType.BStr)] string ProjectRootDir = "", [In] S7ProjectType Type = S7ProjectType.S7Project);
	}
	[TypeIdentifier("9a853ac1-ba8e-11d1-bad8-0060086a411d", "SimaticLib.S7BlockType")]
	public enum S7BlockType
	{
		/// <summary>
		/// S7SDBs is set explicitly to 1138955, and S7UDT then restarts at 1138950. The members
		/// after S7UDT continue from there, giving S7VAT the value 1138953.
		/// </summary>
		S7FB = 1138945,
		S7FC,
		S7DB,
		S7OB,
		S7SDB,
		S7SDBs = 1138955,
		S7UDT = 1138950,
		S7SFC,
		S7SFB,
		S7VAT
	}

	[TypeIdentifier("9a853ac1-ba8e-11d1-bad8-0060086a411d", "SimaticLib.S7ContainerType")]
	public enum S7ContainerType
	{
		S7BlockContainer = 1138689,
		S7SourceContainer = 1122308,
		S7PlanContainer = 17829889
	}
	[TypeIdentifier("9a853ac1-ba8e-11d1-bad8-0060086a411d", "SimaticLib.S7ProgramType")]
	public enum S7ProgramType
	{
		S7 = 1327361,
		/// <summary>
		/// M7 takes the next value after S7, 1327362. S7Library below likewise becomes 1122306.
		/// </summary>
		M7
	}
	[TypeIdentifier("9a853ac1-ba8e-11d1-bad8-0060086a411d", "SimaticLib.S7ProjectType")]
	public enum S7ProjectType
	{
		S7Project = 1122305,
		S7Library
	}
	[TypeIdentifier("9a853ac1-ba8e-11d1-bad8-0060086a411d", "SimaticLib.S7SWObjType")]
	public enum S7SWObjType
	{
		S7Block = 18,
		S7Container = 63,
		S7Source = 65,
		S7Plan = 68
	}
}
#pragma warning restore 1591
