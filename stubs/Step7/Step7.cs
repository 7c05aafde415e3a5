// Stand-in for STEP 7's COM server (SimaticLib and S7HCOM_XLib), a host program that these
// machines lack. It is not STEP 7: it reads a project file in XML (format: README.md) and gives
// Exporter the objects, values and files that it asks for, built from that file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using S7HCOM_XLib;
using SimaticLib;

namespace SimaticLib
{
    /// <summary>
    /// One object of the project file, over its XML element: its properties are the element's
    /// attributes, its attribute walk goes through its Attribute children.
    /// </summary>
    public class S7Item
    {
        internal XElement El;
        private int NextAttribute;

        public string Name { get { return Attr("Name"); } set { Set("Name", value); } }

        internal string Attr(string Name) { return (string)El.Attribute(Name); }
        internal int Int(string Name) { return (int?)El.Attribute(Name) ?? 0; }
        internal void Set(string Name, object Value) { El.SetAttributeValue(Name, Value); }

        /// <summary>
        /// The Type attribute holds the name of an enum member.
        /// </summary>
        internal T TypeOr<T>(T Default) { return Attr("Type") == null ? Default : (T)Enum.Parse(typeof(T), Attr("Type")); }

        /// <summary>
        /// The one object over the element, so that the same element always gives the same object.
        /// </summary>
        internal static T Of<T>(XElement E) where T : S7Item, new()
        {
            if (E == null) return null;
            T Obj = E.Annotation<T>();
            if (Obj == null)
            {
                Obj = new T { El = E };
                E.AddAnnotation(Obj);
            }
            return Obj;
        }

        internal IEnumerable<S7SWItem> Children()
        {
            return El.Elements().Where(E => E.Name == "Block" || E.Name == "Container")
                .Select(E => E.Name == "Block" ? Of<S7Block>(E) : (S7SWItem)Of<S7Container>(E));
        }

        public int GetFirstAttribute(out string pAttrName, out object pAttrVal)
        {
            NextAttribute = 0;
            return GetNextAttribute(out pAttrName, out pAttrVal);
        }

        /// <summary>
        /// 1 while an attribute is returned, then 0.
        /// </summary>
        public int GetNextAttribute(out string pAttrName, out object pAttrVal)
        {
            XElement A = El.Elements("Attribute").ElementAtOrDefault(NextAttribute++);
            pAttrName = (string)A?.Attribute("Name");
            pAttrVal = (string)A?.Attribute("Value");
            return A == null ? 0 : 1;
        }
    }

    public class S7Collection<T> : IEnumerable where T : S7Item, new()
    {
        private List<T> Items;

        internal IEnumerable<XElement> Elements { set { Items = value.Select(S7Item.Of<T>).ToList(); } }

        public int Count { get { return Items.Count; } }

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public interface IS7SWItem { string Name { get; set; } }
    public interface IS7Block { }
    public interface IS7Block2 { }

    public class Simatic
    {
        public S7Projects Projects { get; private set; } = new S7Projects();

        /// <summary>
        /// Ends the session: its projects are no longer reachable.
        /// </summary>
        public void Close() { Projects = null; }
    }

    public class S7Projects : IS7Projects
    {
        private List<S7Project> Opened = new List<S7Project>();

        /// <summary>
        /// Opens the project file Name; a file that is not there raises an error.
        /// </summary>
        public IS7Project Add(string Name, string ProjectRootDir = "", S7ProjectType Type = S7ProjectType.S7Project)
        {
            S7Project Project = S7Item.Of<S7Project>(XDocument.Load(Name).Root);
            Opened.Add(Project);
            return Project;
        }

        public IEnumerator GetEnumerator() { return Opened.GetEnumerator(); }
    }

    public class S7Project : S7Item, IS7Project
    {
        public S7Programs Programs { get { return new S7Programs { Elements = El.Descendants("Program") }; } }
        public S7Stations Stations { get { return new S7Stations { Elements = El.Elements("Station") }; } }
    }

    public class S7Programs : S7Collection<S7Program> { }
    public class S7Stations : S7Collection<S7Station> { }

    public class S7Program : S7Item
    {
        public S7ProgramType Type { get { return TypeOr(S7ProgramType.S7); } }
        public IEnumerable<S7SWItem> Next { get { return Children(); } }
        public S7SymbolTable SymbolTable { get { return Of<S7SymbolTable>(El.Element("SymbolTable")); } }

        /// <summary>
        /// The module holding the program, null for a program outside a station.
        /// </summary>
        public S7Module Module { get { return El.Parent.Name == "Module" ? Of<S7Module>(El.Parent) : null; } }
        public S7Station Parent { get { return Of<S7Station>(El.Ancestors("Station").FirstOrDefault()); } }

        /// <summary>
        /// One line per block of the program: its name and symbolic name. Option and Flags are
        /// not used by the stand-in.
        /// </summary>
        public void ExportProgramStructure(string Filename, bool Option, int Flags)
        {
            File.WriteAllLines(Filename, El.Descendants("Block").Select(B => (string)B.Attribute("Name") + "\t" + (string)B.Attribute("Symbol")));
        }
    }

    public class S7SymbolTable : S7Item
    {
        /// <summary>
        /// One line per symbol: its attribute values separated by tabs.
        /// </summary>
        public void Export(string Filename)
        {
            File.WriteAllLines(Filename, El.Elements("Symbol").Select(S => string.Join("\t", S.Attributes().Select(A => A.Value))));
        }
    }

    public class S7SWItem : S7Item
    {
        public S7SWObjType Type { get { return El.Name == "Block" ? S7SWObjType.S7Block : S7SWObjType.S7Container; } }
    }

    public class S7Container : S7SWItem
    {
        public S7ContainerType ConcreteType { get { return TypeOr(S7ContainerType.S7BlockContainer); } }
        public IEnumerable<S7SWItem> Next { get { return Children(); } }
    }

    public class S7Block : S7SWItem, IS7Block3
    {
        public S7BlockType ConcreteType { get { return TypeOr(S7BlockType.S7FC); } }
        public string SymbolicName { get { return Attr("Symbol"); } }
        public string Language { get { return Attr("Language"); } }
        public bool KnowHowProtection { get { return (bool?)El.Attribute("KnowHowProtection") ?? false; } }

        /// <summary>
        /// Writes the block's text as the project file holds it.
        /// </summary>
        public void GenerateSource(string Filename, int Flags = 0) { File.WriteAllText(Filename, El.Value); }
    }
}

namespace S7HCOM_XLib
{
    public interface S7Module6 : IS7Module6 { }
    public interface IS7Slave3 : IS7Slave { }

    public class S7Modules : S7Collection<S7Module>, IS7Modules { }
    public class S7Racks : S7Collection<S7Rack>, IS7Racks { }
    public class S7Addresses : S7Collection<S7Address>, IS7Addresses { }
    public class S7ChannelSymbols : S7Collection<S7ChannelSymbol> { }
    public class S7Subnets : S7Collection<S7Subnet>, IS7Subnets { }
    public class S7SyncDomains : S7Collection<S7SyncDomain> { }
    public class S7Conns2 : S7Collection<S7Conn>, IS7Conns { }
    public class S7SubSystems : S7Collection<S7SubSystem> { }
    public class S7Slaves : S7Collection<S7Slave> { }

    public class S7Station : S7Item, IS7Station, IS7Station5
    {
        public STATIONTYPE Type { get { return TypeOr(STATIONTYPE.NONE); } }
        public S7Racks Racks { get { return new S7Racks { Elements = El.Elements("Rack") }; } }
        public S7SubSystems SubSystems { get { return new S7SubSystems { Elements = El.Descendants("SubSystem") }; } }

        /// <summary>
        /// The subnets of the whole project, one per name.
        /// </summary>
        public S7Subnets ProjectSubnets { get { return new S7Subnets { Elements = El.Document.Descendants("Subnet").GroupBy(S => (string)S.Attribute("Name")).Select(G => G.First()) }; } }

        /// <summary>
        /// Writes the station's XML as the project file holds it.
        /// </summary>
        public void Export(string PathName) { El.Save(PathName); }
    }

    public class S7Rack : S7Item, IS7Rack
    {
        public S7Modules Modules { get { return new S7Modules { Elements = El.Elements("Module") }; } }
    }

    /// <summary>
    /// A module or a slave, with the interface properties that Exporter reads through dynamic.
    /// </summary>
    public class S7Node : S7Item
    {
        public string MLFB { get { return Attr("MLFB"); } }
        public S7Modules Modules { get { return new S7Modules { Elements = El.Elements("Module") }; } }
        public string IPAddress { get { return Attr("IPAddress"); } }
        public string SubnetMask { get { return Attr("SubnetMask"); } }
        public int RouterActive { get { return Int("RouterActive"); } }
        public string RouterAddress { get { return Attr("RouterAddress"); } }
        public string PROFIBUSAddress { get { return Attr("PROFIBUSAddress"); } }
        public string FFAddress { get { return Attr("FFAddress"); } }
    }

    public class S7Module : S7Node, IS7Module, S7Module6
    {
        /// <summary>
        /// Station, rack and module names joined by "\".
        /// </summary>
        public string LogPath { get { return string.Join("\\", El.AncestorsAndSelf().Reverse().Skip(1).Select(E => (string)E.Attribute("Name"))); } }
        public S7Addresses LocalInAddresses { get { return new S7Addresses { Elements = El.Elements("LocalInAddress") }; } }
        public S7Addresses LocalOutAddresses { get { return new S7Addresses { Elements = El.Elements("LocalOutAddress") }; } }
        public S7Addresses CpuInAddresses { get { return new S7Addresses { Elements = El.Elements("CpuInAddress") }; } }
        public S7Addresses CpuOutAddresses { get { return new S7Addresses { Elements = El.Elements("CpuOutAddress") }; } }
        public S7SubSystem SubSystem { get { return Of<S7SubSystem>(El.Element("SubSystem")); } }
        public S7ChannelSymbols ChannelSymbols { get { return new S7ChannelSymbols { Elements = El.Elements("ChannelSymbol") }; } }
        public S7Subnets Subnets { get { return new S7Subnets { Elements = El.Elements("Subnet") }; } }
        public IS7Conns Conns { get { return new S7Conns2 { Elements = El.Elements("Connection") }; } }
        public int MasterIOAddress { get { return Int("MasterIOAddress"); } }
        public S7Modules TransferUnits { get { return new S7Modules { Elements = El.Elements("TransferUnit") }; } }
        public int MPIAddress { get { return Int("MPIAddress"); } set { Set("MPIAddress", value); } }
    }

    public class S7Slave : S7Node, IS7Slave3 { }

    public class S7Address : S7Item, IS7Address
    {
        public int LogicalAddress { get { return Int("LogicalAddress"); } set { Set("LogicalAddress", value); } }
        public int Length { get { return Int("Length"); } set { Set("Length", value); } }
        public int PartProcessImage { get { return Int("PartProcessImage"); } set { Set("PartProcessImage", value); } }
        public int Area { get { return Int("Area"); } set { Set("Area", value); } }
        public int BitAddress { get { return Int("BitAddress"); } set { Set("BitAddress", value); } }
    }

    public class S7ChannelSymbol : S7Item, IS7ChannelSymbol
    {
        public int Channel { get { return Int("Channel"); } }
        public S7_CHANNEL_TYPE Type { get { return TypeOr(S7_CHANNEL_TYPE.S7_CHANNEL_NONE); } set { Set("Type", value); } }
    }

    public class S7Subnet : S7Item, IS7Subnet2
    {
        public object Index { get { return Int("Index"); } }
        public S7SubnetType Type { get { return TypeOr(S7SubnetType.MPI); } }
        public S7SyncDomains SyncDomains { get { return new S7SyncDomains { Elements = El.Elements("SyncDomain") }; } }
    }

    public class S7SyncDomain : S7Item, IS7SyncDomain { }

    public class S7Conn : S7Item, IS7Conn
    {
        public string LogPath { get { return Attr("LogPath"); } }
        public S7ConnType Type { get { return TypeOr(S7ConnType.INVALID); } }
        public object Index { get { return Int("Index"); } }
        public string ID { get { return Attr("ID"); } set { Set("ID", value); } }
    }

    public class S7SubSystem : S7Item, IS7SubSystem
    {
        public object Index { get { return Int("Index"); } }
        public S7Slaves Slaves { get { return new S7Slaves { Elements = El.Elements("Slave") }; } }
        public string SubnetName { get { return Attr("SubnetName"); } set { Set("SubnetName", value); } }
        public object IOSubsysNr { get { return Int("IOSubsysNr"); } }
    }
}
