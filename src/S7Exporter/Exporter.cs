/*
 * Exports a project's programs, blocks, symbol tables and hardware configuration to files through
 * the Simatic automation objects, filling in the hooks of GenericExporter.
 * OpenProjectImplementation opens the project and prepares the source enumerator.
 * ListDevicesImplementation then records the exportable programs and the stations by name, state
 * that GetDeviceImplementation and the module export rely on, so calls must follow that order.
 * Folder and unit enumeration return name-to-object dictionaries, including two private marker
 * classes, whose values come back into ExportPOUImplementation, which picks the output format from
 * the object's runtime type. Hardware configuration is written as hand-built XML by the recursive
 * ExportSuperConf and its helpers, each appending text straight to the target file.
 */
using System;

using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Win32;

using GenericUnits;
using GenericUnits.CodeExporters;
using GenericUnits.Utils;

using SimaticLib;

using S7HCOM_XLib;
using System.Xml;

namespace S7Exporter
{
    /// <summary>
    /// Implementation, by the utilisation of SIMATIC technology, of an exporter class.
    /// 
    /// The implementation has to be abstracted from SIEMENS.
    /// </summary>
    class Exporter : GenericExporter
    {
        /// <summary>
        /// Marker that wraps a program so the unit list can hold a program-structure entry;
        /// ExportPOUImplementation recognizes it by type and exports the program structure instead
        /// of a block.
        /// </summary>
        private class DIFFile
        {
            public S7Program Program {get; private set;}

            public DIFFile(S7Program P)
            {
                Program = P;
            }
        }

        /// <summary>
        /// Marker that wraps a program as the synthetic "Root Components" folder; for it,
        /// EnumerateExportablePOUImplementation lists the program's symbol table, structure and
        /// module instead of container contents.
        /// </summary>
        private class HigherLevelFolder
        {
            public S7Program Program {get; private set;}

            public HigherLevelFolder(S7Program P)
            {
                Program = P;
            }
        }

        /// <summary>
        /// Simatic handle.
        /// </summary>
        private Simatic SimaticS7Instance;

        /// <summary>
        /// The list of the user programs that can be exported.
        /// </summary>
        private LinkedList<S7Program> ExportablePrograms;

        /// <summary>
        /// The list of the FILE sources that can be assembled to blocks.
        /// </summary>
        private SclAndG7SourcesEnumerator RetrievableSources;

        /// <summary>
        /// Simple List of network stations filled at ListDevices
        /// to enable config export
        /// </summary>
        private Dictionary<string, S7HCOM_XLib.S7Station> ProjectStations;
        /// <summary>
        /// Every field stays null until OpenProjectImplementation sets the Simatic handle and
        /// source enumerator and ListDevicesImplementation fills the program list and the station
        /// map.
        /// </summary>
        public Exporter()
        {
            SimaticS7Instance = null;
            ExportablePrograms = null;
            RetrievableSources = null;
            ProjectStations = null;
        }
        #region Values

        protected override string GetProjectNameImplementation(object projectInstance)
        {
            // Expects the S7Project returned by OpenProjectImplementation; for any other object
            // the cast gives null.
            return (projectInstance as S7Project).Name;
        }

        protected override string GetDeviceNameImplementation(object deviceInstance)
        {
            // Devices are the S7Program objects handed out by GetDeviceImplementation.
            return (deviceInstance as S7Program).Name;
        }

        protected override string GetDeviceSubtypeImplementation(object deviceInstance)
        {
            // The subtype is the name of the program's type enum value, so with the filter in
            // ListDevicesImplementation it is the S7 or M7 member name.
            return (deviceInstance as S7Program).Type.ToString();
        }

        protected override GenericUnits.CPUType GetDeviceCPUTypeImplementation(object deviceInstance)
        {
            // The CPU type is not read from the program; every device reports Unknown.
            return GenericUnits.CPUType.Unknown;
        }
        #endregion

        #region POU

        /// <summary>
        /// Returns a name-to-folder map. For a program it holds a synthetic root entry plus the
        /// top-level containers that are not source containers. For a container it holds the child
        /// containers, and for anything else the map is empty.
        /// </summary>
        protected override Dictionary<string, Object> EnumerateFoldersImplementation(object unknowKindParentFolder)
        {
            Dictionary<string, Object> Results = new Dictionary<string, Object>(); 

            if (unknowKindParentFolder is S7Program)// Top folder of program
            {
                S7Program TopProgram = unknowKindParentFolder as S7Program;

                // This marker entry is added first and makes EnumerateExportablePOUImplementation
                // list the program-wide units.
                Results.Add("Root Components", new HigherLevelFolder(TopProgram));

                foreach (S7SWItem TopObj in TopProgram.Next)
                {
                    // A failure on one item, including a duplicate name rejected by Add, is
                    // reported and the remaining items are still listed.
                    try
                    {
                        if (TopObj is S7Container && (TopObj as S7Container).ConcreteType != S7ContainerType.S7SourceContainer)
                        {
                            Results.Add(TopObj.Name, TopObj);
                        }
                    }
                    catch(Exception X)
                    {
                        OutputFormatter.OutputException(X);
                    }
                }

                // Sources are collected during the program enumeration so that later SCL and GRAPH
                // block exports can look up their code. This needs OpenProjectImplementation to
                // have created RetrievableSources.
                RetrievableSources.CollectCode();
            }
            else if (unknowKindParentFolder is S7Container)
            {
                S7Container Cont = unknowKindParentFolder as S7Container;

                foreach (S7SWItem Elm in Cont.Next)
                {
                    // Only containers become sub-folders; the blocks and sources inside them are
                    // listed later as units.
                    if (Elm.Type.Equals(S7SWObjType.S7Container))
                    {
                        Results.Add(Elm.Name, Elm);
                    }
                }
            }

            return Results;
        }

        /// <summary>
        /// Adds Obj under Name, or else under the first free key among Name_1, Name_2 and so on.
        /// For example, with "Main" and "Main_1" already present, the key becomes "Main_2".
        /// </summary>
        protected void AddUniq(string Name, object Obj, Dictionary<string, object> Dict)
        {
            int i = 1;
            string Trm = Name;

            while (Dict.ContainsKey(Trm))
            {
                Trm = Name + "_" + i;
                i++;
            }

            Dict.Add(Trm, Obj);
        }


        /// <summary>
        /// Lists the units of a folder returned by EnumerateFoldersImplementation, keyed by names
        /// that AddUniq makes unique.
        /// </summary>
        protected override Dictionary<string, object> EnumerateExportablePOUImplementation(object unknowKindParentFolder)
        {
            var Result = new Dictionary<string, object>();

            if (unknowKindParentFolder is HigherLevelFolder)
            {
                S7Program HigherLevelFld = (unknowKindParentFolder as HigherLevelFolder).Program;
                // The symbol table and the module are optional and listed only when present; the
                // program-structure entry is always added.
                if (HigherLevelFld.SymbolTable != null)
                {
                    AddUniq(HigherLevelFld.SymbolTable.Name, HigherLevelFld.SymbolTable, Result);
                }

                AddUniq(HigherLevelFld.Name + " Program Structure", new DIFFile(HigherLevelFld), Result);

                if (HigherLevelFld.Module != null)
                {
                    AddUniq(HigherLevelFld.Module.Name, HigherLevelFld.Module, Result);
                }
            }
            else
            {
                // Any folder that is not the root marker is taken to be a container.
                S7Container Cont = unknowKindParentFolder as S7Container;

                foreach (S7SWItem Elm in Cont.Next)
                {
                    // Only sources and blocks become units; sub-containers were already offered as
                    // folders.
                    if (Elm.Type.Equals(S7SWObjType.S7Source) || Elm.Type.Equals(S7SWObjType.S7Block))
                    {
                        string LogicalName = null;
                        if (Elm is S7Block)
                        {
                            // Reading the symbolic name may throw. The error is swallowed, and the
                            // block name is then used as the key.
                            try
                            {
                                LogicalName = (Elm as S7Block).SymbolicName;
                            }
                            catch (Exception) { }
                        }
                        if (string.IsNullOrEmpty(LogicalName))
                        {
                            LogicalName = Elm.Name;
                        }

                        AddUniq(LogicalName,Elm, Result);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Maps a file-source kind to the generic unit type; any kind not in the switch falls back
        /// to FC.
        /// </summary>
        protected UnitType S7FileSourceKindToStandardKind(S7FileSource.SourceKind K)
        {
            switch (K)
            {
                case S7FileSource.SourceKind.FC:
                    {
                        return UnitType.FC;
                    }
                case S7FileSource.SourceKind.OB:
                    {
                        return UnitType.OB;
                    }
                case S7FileSource.SourceKind.DB:
                    {
                        return UnitType.DB;
                    }
                case S7FileSource.SourceKind.DT:
                    {
                        return UnitType.DT;
                    }
                case S7FileSource.SourceKind.FB:
                    {
                        return UnitType.FB;
                    }
            }

            return UnitType.FC;
        }

        protected UnitType FindGenericBlockType(S7Block B)
        {
            // The concrete type name is upper-cased and every "S7" is removed, so for instance
            // S7FB becomes "FB" before the comparisons below.
            string Ln = B.ConcreteType.ToString().ToUpper().Replace("S7", "").Trim();


            // System blocks map like their user counterparts: SFB to FB and SFC to FC.
            if (Ln.Equals("FB") || Ln.Equals("SFB"))
            {
                return UnitType.FB;
            }
            else if (Ln.Equals("OB"))
            {
                return UnitType.OB;
            }
            else if (Ln.Equals("FC") || Ln.Equals("SFC"))
            {
                return UnitType.FC;
            }
            else if (Ln.Equals("DB"))
            {
                return UnitType.DB;
            }
            else if (Ln.Equals("UDT"))
            {
                // User data types map to DT. Any other name gives Unknown, and that includes VAT.
                return UnitType.DT;
            }
            else 
                return UnitType.Unknown;
        }

        protected UnitLanguage GetGenericProgrammingLanguage(S7Block B)
        {
            // The language string is upper-cased and compared exactly. Alternative spellings share
            // a result: LIST and STL both give STL, CONT and LAD both give LAD, and LOG also gives
            // LAD. F-CALL gives REDIRECTION, and anything unlisted gives Unknown.
            string L = B.Language.ToUpper();
            if (L.Equals("LIST") || L.Equals("STL") || L.Equals("F-STL"))
            {
                return UnitLanguage.STL;
            }
            else if (L.Equals("CONT") || L.Equals("LAD") || L.Equals("F-LAD"))
            {
                return UnitLanguage.LAD;
            }
            else if (L.Equals("DB") || L.Equals("F-DB"))
            {
                return UnitLanguage.DB;
            }
            else if (L.Equals("SCL"))
            {
                return UnitLanguage.SCL;
            }
            else if (L.Equals("GRAPH"))
            {
                return UnitLanguage.GRAPH;
            }
            else if (L.Equals("FBD") || L.Equals("F-FBD"))
            {
                return UnitLanguage.FBD;
            }
            else if (L.Equals("LOG"))
            {
                return UnitLanguage.LAD;
            }
            
            else if (L.Equals("F-CALL"))
            {
                return UnitLanguage.REDIRECTION;
            }

            else
            {
                return UnitLanguage.Unknown;
            }
        }
        /// <summary>
        /// Exports one unit and reports its metadata through the out parameters, choosing the
        /// format from the entity's runtime type: the structure marker, a module for hardware
        /// configuration, a symbol table, or otherwise a block. File paths come from
        /// GetUniqFilePath, and on return POUXMLFile holds only the file name.
        /// </summary>
        protected override bool ExportPOUImplementation(object POUEntity, object POUParent, string targetFolder, out string POUName, out UnitType POUType, out UnitLanguage POULangage, out bool POUProtected, out string POUXMLFile, out string POUSCLFile)
        {


            if (POUEntity is DIFFile)
            {
                S7Program HigherLevelFld = (POUEntity as DIFFile).Program;

                POUProtected = false;
                POUXMLFile = GetUniqFilePath(HigherLevelFld.Name + "_Program_Structure.dif");
                POUSCLFile = null;
                POUName = HigherLevelFld.Name + " Program Structure";
                POUType = UnitType.Undetermined;
                POULangage = UnitLanguage.Text;

                // ExportProgramStructure writes the file itself to the full path. Only afterwards
                // is POUXMLFile cut to its file name, because the export needs the complete path.
                HigherLevelFld.ExportProgramStructure(POUXMLFile, true, -2147477492);

                POUXMLFile = Path.GetFileName(POUXMLFile);

                return true;
            }

            if (POUEntity is S7HCOM_XLib.S7Module)
            {
                S7HCOM_XLib.S7Module Mdl = POUEntity as S7HCOM_XLib.S7Module;

                // Resolving the station needs ProjectStations from ListDevicesImplementation. Null
                // means no station's racks hold this module.
                S7HCOM_XLib.IS7Station Stn = GetStationContainingModule(Mdl);

                POUProtected = false;
                POUXMLFile = GetUniqFilePath(Mdl.Name +".cfg");
                POUSCLFile = null;
                // The unit is named after the station, so the name is null when no station is
                // found.
                POUName = Stn?.Name;
                POUType = UnitType.Undetermined;
                POULangage = UnitLanguage.REDIRECTION;

                // With a station, two files are written: the station's own export to the .cfg
                // path, and beside it the XML dump with the same base name and a .xml extension.
                // Without a station nothing is written and false is returned.
                if (Stn != null)
                {
                    Stn.Export(POUXMLFile);
                    // ExportSuperConf appends to this path, so the XML is built up call by call in
                    // that file.
                    ExportSuperConf(Stn, Path.ChangeExtension(POUXMLFile, ".xml"));
                }

                POUXMLFile = Path.GetFileName(POUXMLFile);

                return Stn!=null;
            }
            if (POUEntity is S7SymbolTable)
            {
                S7SymbolTable Vat = POUEntity as S7SymbolTable;

                POUProtected = false;
                // Symbol tables are exported by the library to an .ASC file and reported as VAT in
                // both type and language.
                POUXMLFile = GetUniqFilePath(Vat.Name + ".ASC");
                POUSCLFile = null;
                POUName = Vat.Name;
                POUType = UnitType.VAT;
                POULangage = UnitLanguage.VAT;

                Vat.Export(POUXMLFile);
                POUXMLFile = Path.GetFileName(POUXMLFile);
                return true;
            }

            // Every entity not handled above is treated as a block.
            S7Block B = POUEntity as S7Block;

            string Ext = null;

            // C# requires every out parameter to be assigned before returning, so all of them are
            // set ahead of the VAT early exit.
            POUProtected = B.KnowHowProtection;
            POUSCLFile= null;
            POUName = B.Name;
            POUType = FindGenericBlockType(B);
            if(B.ConcreteType == S7BlockType.S7VAT)
            {
                POUXMLFile = null;
                POULangage = UnitLanguage.Unknown;
                OutputFormatter.OutputProgressIndication("Skip unit '"+B.Name+"' (VATs are not supported)");
                return false;
            }

            POULangage = GetGenericProgrammingLanguage(B);

            // The extension follows the language text, ignoring case. A language containing
            // "graph" gives GR7, one containing "scl" gives SCL, and all others give AWL.
            if (B.Language.ToLower().Contains("graph"))
            {
                Ext = "GR7";
            }
            else if (B.Language.ToLower().Contains("scl"))
            {
                Ext = "SCL";
            }
            else
            {
                Ext = "AWL";
            }

            POUXMLFile = GetUniqFilePath(B.Name + "." + Ext);
            // Try to retrieve the FILE source of this block
            if (POULangage == UnitLanguage.SCL || POULangage == UnitLanguage.GRAPH)
            {
                string SymbolicName = null;
                try { SymbolicName = B.SymbolicName; } catch (Exception) { }
                // Three lookups are made: by symbolic name (or by block name when that is empty),
                // by block name, and by address using the block name. The first hit, in the order
                // symbol, address, name, supplies the text written to the file.
                S7FileSource SymbolSource = RetrievableSources.GetBlockByName(string.IsNullOrEmpty(SymbolicName) ? B.Name : SymbolicName);
                S7FileSource NameSource = RetrievableSources.GetBlockByName(B.Name);
                S7FileSource AddressSource = RetrievableSources.GetBlockByAddress(B.Name);
                if (SymbolSource != null)
                {
                    File.WriteAllText(POUXMLFile, SymbolSource.Code);
                }
                else if (AddressSource != null)
                {
                    File.WriteAllText(POUXMLFile, AddressSource.Code);
                }
                else if (NameSource != null)
                {
                    File.WriteAllText(POUXMLFile, NameSource.Code);
                }
                else
                {
                    // An SCL or GRAPH block is never generated from the block itself, so without a
                    // collected source the export fails with false.
                    OutputFormatter.OutputProgressIndication("The block '" + B.Name + "' cannot be found, please export it as AWL");
                    return false;
                }
            }
            else
            {
                (B as IS7Block3).GenerateSource(POUXMLFile);
            }

            // For the other languages the library generated the source into the full path above;
            // only now is the path reduced to the file name.
            POUXMLFile = Path.GetFileName(POUXMLFile);

            return true;
        }

        #endregion

        #region Project Management
        /// <summary>
        /// Open the project located at the given path
        /// </summary>
        /// <param name="ProjectPath">The path to the project</param>
        /// <returns>The opened project</returns>
        protected override object OpenProjectImplementation(string ProjectPath)
        {
            // A new source enumerator is built for each project opened;
            // EnumerateFoldersImplementation later makes it collect the code.
            RetrievableSources = new SclAndG7SourcesEnumerator(ProjectPath);

            var S7 = new Simatic();
            // The session is kept so that CloseProjectImplementation can close it.
            SimaticS7Instance = S7;

            S7Projects Projects = S7.Projects as S7Projects;

            // The project is added to the session's project list from its path. The result is the
            // project instance that the other hooks receive.
            return Projects.Add(ProjectPath, "", S7ProjectType.S7Project);
        }

        protected override bool CloseProjectImplementation(object projectInstance)
        {
            try
            {
                // Closing the Simatic session ends work on the project; any exception from it is
                // reported as a false result.
                SimaticS7Instance.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the S7 and M7 programs of the project as display names and stores them, in the
        /// same order, in ExportablePrograms. Index i of the returned array therefore matches
        /// GetDeviceImplementation's position i. The method also indexes the project's stations by
        /// name for the module export.
        /// </summary>
        protected override string[] ListDevicesImplementation(object projectInstance)
        {
            // Both collections are rebuilt on every call, so an earlier listing is replaced.
            ExportablePrograms = new LinkedList<S7Program>();

            S7Project Pj = projectInstance as S7Project;

            var Result = new LinkedList<string>();

            foreach (S7Program PgmItm in Pj.Programs)
            {
                if (PgmItm.Type.Equals(S7ProgramType.S7) || PgmItm.Type.Equals(S7ProgramType.M7))
                {
                    ExportablePrograms.AddLast(PgmItm);

                    // A program that is not attached to a module, or that has no parent, is shown
                    // by its own name.
                    if (PgmItm.Module == null || PgmItm.Parent == null)
                    {
                        Result.AddLast(PgmItm.Name);
                    }
                    else
                    {
                        // Otherwise the module's logical path is used. Every occurrence of the
                        // parent name plus a backslash is removed, and the remaining backslashes
                        // become " / ". For example, with parent "P" the path P\Stn\CPU becomes
                        // "Stn / CPU".
                        string Tgt = (PgmItm.Module as S7HCOM_XLib.IS7Module).LogPath.Replace(PgmItm.Parent.Name + "\\", "").Replace("\\"," / ");
                        Result.AddLast(Tgt);
                    }
                }
            }

            ProjectStations = new Dictionary<string, S7HCOM_XLib.S7Station>();
            
            foreach(S7HCOM_XLib.S7Station S in Pj.Stations)
            {
                // Stations are keyed by name, so when names repeat only the first station is kept.
                if (!ProjectStations.ContainsKey(S.Name))
                {
                    ProjectStations.Add(S.Name, S);
                }
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Depth-first search for Module below the given object, which may be a station, a module
        /// or a module collection. A station descends through each rack's module list. A module
        /// compares itself and then searches its sub-modules. A collection tries each member, and
        /// any other object gives false.
        /// </summary>
        private bool IsStationContainingModule(Object StationOrModule, S7HCOM_XLib.IS7Module Module)
        {
            if (StationOrModule is S7HCOM_XLib.IS7Station)
            {
                S7HCOM_XLib.IS7Station Station = StationOrModule as S7HCOM_XLib.IS7Station;
                S7HCOM_XLib.IS7Racks Racks = Station.Racks;

                foreach (S7HCOM_XLib.IS7Rack Rk in Racks)
                {
                    if (this.IsStationContainingModule(Rk.Modules, Module))
                    {
                        return true;
                    }
                }
            }
            else if (StationOrModule is S7HCOM_XLib.IS7Module)
            {
                S7HCOM_XLib.IS7Module Mdl = StationOrModule as S7HCOM_XLib.IS7Module;

                // Equals on the interop objects decides the match.
                if (Module.Equals(Mdl))
                {
                    return true;
                }

                return this.IsStationContainingModule(Mdl.Modules, Module);
            }
            else if (StationOrModule is S7HCOM_XLib.IS7Modules)
            {
                S7HCOM_XLib.IS7Modules Mdls = StationOrModule as S7HCOM_XLib.IS7Modules;

                foreach (S7HCOM_XLib.IS7Module Md in Mdls)
                {
                    if (this.IsStationContainingModule(Md, Module))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first station in ProjectStations whose hierarchy holds the module, or null.
        /// ListDevicesImplementation must have filled ProjectStations first.
        /// </summary>
        private S7HCOM_XLib.IS7Station GetStationContainingModule(S7HCOM_XLib.IS7Module Module)
        {
            foreach (S7HCOM_XLib.S7Station Stn in this.ProjectStations.Values)
            {
                if (this.IsStationContainingModule(Stn, Module))
                {
                    return Stn;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the exportable program at the given position.
        /// </summary>
        /// <returns>The program found at the position.</returns>
        protected override object GetDeviceImplementation(string name, int position, object projectInstance)
        {
            // The name is not used. Position indexes ExportablePrograms as filled by
            // ListDevicesImplementation, and a position past its end makes ElementAt throw.
            return ExportablePrograms.ElementAt(position);// Return the element at specified position
        }
        #endregion

        /// <summary>
        /// Converts an underscore separated name to Pascal case
        /// example DEVICE_NAME becomes DeviceName
        /// </summary>
        /// <param name="S"></param>
        /// <returns></returns>
        private string ToCamelCase(string S)
        {
            // The first character and each character after an underscore are upper-cased, all
            // others are lower-cased, and underscores are dropped. So "REMOTE_ADDRESS" becomes
            // "RemoteAddress", "RemoteAddress" becomes "Remoteaddress", and leading or repeated
            // underscores leave no trace.
            string Result = "";
            bool newWord = true;

            foreach (char C in S)
            {
                if (C == '_')
                {
                    newWord = true;
                    continue;
                }
                if (newWord)
                {
                    Result += (C.ToString().ToUpper());
                }
                else
                {
                    Result += (C.ToString().ToLower());
                }

                newWord = false;
            }

            return Result;
        }


        /// <summary>
        /// Writes one XML element per public property of E's runtime type, found by reflection and
        /// indented by Idnt. Values of the listed simple types are written with ToString. Any other
        /// value, null included, becomes an "Unknown property" comment without indentation.
        /// </summary>
        protected void DumpProperties(dynamic E, string Filepath, string Idnt)
        {
            foreach (var Prop in E.GetType().GetProperties())
            {
                var Val = Prop.GetValue(E);
                if (Val is string ||
                    Val is byte ||
                    Val is uint ||
                    Val is ushort||
                    Val is ulong||
                    Val is int||
                    Val is short||
                    Val is long ||
                    Val is double ||
                    Val is bool)
                {
                    File.AppendAllText(Filepath, Idnt + "<" + XmlConvert.EncodeName(Prop.Name) + ">" + Val.ToString() + "</" + XmlConvert.EncodeName(Prop.Name) + ">\n");
                }
                else
                {
                    File.AppendAllText(Filepath, "<!-- Unknown property " + XmlConvert.EncodeName(Prop.Name)  + " -->\n");
                }
            }
        }

        protected void DumpAttributes(object M, string Filepath, string Idnt)
        {
            // Walks an object's attributes with the library's first/next calls and writes each as
            // an element named by ToCamelCase of the attribute name. The object is matched against
            // the interfaces in a fixed order, and the next calls use the same order, so one
            // interface serves the whole walk. Unmatched objects write nothing. Any exception ends
            // the walk, and elements already appended stay in the file.
            try
            {
                int State = 0;
                string AttrName = "";
                object AttrVal = "";

                if (M is S7HCOM_XLib.IS7Module)
                {
                    State = (M as S7HCOM_XLib.IS7Module).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else if (M is S7HCOM_XLib.IS7Subnet2)
                {
                    State = (M as S7HCOM_XLib.IS7Subnet2).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else if (M is S7HCOM_XLib.IS7Rack)
                {
                    State = (M as S7HCOM_XLib.IS7Rack).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else if (M is S7HCOM_XLib.IS7Slave)
                {
                    State = (M as S7HCOM_XLib.IS7Slave).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else if (M is S7HCOM_XLib.IS7SubSystem)
                {
                    State = (M as S7HCOM_XLib.IS7SubSystem).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else if (M is S7HCOM_XLib.IS7Conn)
                {
                    State = (M as S7HCOM_XLib.IS7Conn).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else if (M is S7HCOM_XLib.IS7Station)
                {
                    State = (M as S7HCOM_XLib.IS7Station).GetFirstAttribute(out AttrName, out AttrVal);
                }
                else
                {
                    return;
                }
                // A positive state means an attribute was returned; the loop ends on zero or a
                // negative value.
                while (State > 0)
                {
                    if (AttrVal is string ||
                        AttrVal is byte ||
                        AttrVal is uint ||
                        AttrVal is ushort||
                        AttrVal is ulong||
                        AttrVal is int ||
                        AttrVal is short||
                        AttrVal is long ||
                        AttrVal is double ||
                        AttrVal is bool)
                    {
                        AttrName = ToCamelCase(AttrName);
                        File.AppendAllText(Filepath, Idnt + "<" + XmlConvert.EncodeName(AttrName) + ">");

                        // The comparison uses the converted name, so only a source name such as
                        // "REMOTE_ADDRESS" or "Remote_Address" yields "RemoteAddress" and is
                        // decoded.
                        if(AttrName.Equals("RemoteAddress"))
                        {
                            // DecodeIp turns eight hex digits into dotted decimal and any other
                            // length into empty text.
                            File.AppendAllText(Filepath, DecodeIp(AttrVal.ToString()));
                        }
                        else
                        {
                            File.AppendAllText(Filepath, AttrVal.ToString());
                        }

                        File.AppendAllText(Filepath, "</" + XmlConvert.EncodeName(AttrName) + ">\n");
                    }
                    else
                    {
                        File.AppendAllText(Filepath, "<!-- Unknown attribute " + XmlConvert.EncodeName(AttrName) + " -->\n");
                    }

                    if (M is S7HCOM_XLib.IS7Module)
                    {
                        State = (M as S7HCOM_XLib.IS7Module).GetNextAttribute(out AttrName, out AttrVal);
                    }
                    else if (M is S7HCOM_XLib.IS7Subnet2)
                    {
                        State = (M as S7HCOM_XLib.IS7Subnet2).GetNextAttribute(out AttrName, out AttrVal);
                    }
                    else if (M is S7HCOM_XLib.IS7Rack)
                    {
                        State = (M as S7HCOM_XLib.IS7Rack).GetNextAttribute(out AttrName, out AttrVal);
                    }
                    else if (M is S7HCOM_XLib.IS7Slave)
                    {
                        State = (M as S7HCOM_XLib.IS7Slave).GetNextAttribute(out AttrName, out AttrVal);
                    }
                    else if (M is S7HCOM_XLib.IS7SubSystem)
                    {
                        State = (M as S7HCOM_XLib.IS7SubSystem).GetNextAttribute(out AttrName, out AttrVal);
                    }
                    else if (M is S7HCOM_XLib.IS7Conn)
                    {
                        State = (M as S7HCOM_XLib.IS7Conn).GetNextAttribute(out AttrName, out AttrVal);
                    }
                    else if (M is S7HCOM_XLib.IS7Station)
                    {
                        State = (M as S7HCOM_XLib.IS7Station).GetNextAttribute(out AttrName, out AttrVal);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Parses each pair of hex digits as one part of a dotted address; for example "C0A80001"
        /// gives 192.168.0.1. Any length other than eight gives an empty string, and a non-hex
        /// digit makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        protected string DecodeIp(string HexaIP)
        {
            if (HexaIP.Length == 8)
            {
                return Convert.ToInt32("" + HexaIP[0] + HexaIP[1], 16) + "."
                    + Convert.ToInt32("" + HexaIP[2] + HexaIP[3], 16) + "."
                    + Convert.ToInt32("" + HexaIP[4] + HexaIP[5], 16) + "."
                    + Convert.ToInt32("" + HexaIP[6] + HexaIP[7], 16);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Writes a SubNets element for a subnet collection. Each subnet gets its name, type,
        /// index, reflected properties, attributes and sync domains. Indentation is two spaces per
        /// IndentLevel, and an empty collection gives a self-closing tag.
        /// </summary>
        protected void DumpSubNets(S7HCOM_XLib.IS7Subnets Nets, string Filepath, uint IndentLevel)
        {
            string I = new string(' ', (int)IndentLevel * 2);

            if (Nets.Count > 0)
            {
                File.AppendAllText(Filepath, I + "<SubNets>\n");
                // An exception stops the remaining subnets, but the closing SubNets tag is still
                // written.
                try
                {
                    foreach (S7HCOM_XLib.IS7Subnet2 Net in Nets)
                    {
                        File.AppendAllText(Filepath, I + "  <SubNet>\n");
                        File.AppendAllText(Filepath, I + "    <Name>" + Net.Name + "</Name>\n");
                        File.AppendAllText(Filepath, I + "    <Type>" + Net.Type + "</Type>\n");
                        File.AppendAllText(Filepath, I + "    <Index>" + Net.Index + "</Index>\n");
                        DumpProperties(Net, Filepath, I + "    ");
                        DumpAttributes(Net, Filepath,I+"    ");
                        File.AppendAllText(Filepath, I + "    <SyncDomains>\n");

                        foreach(S7HCOM_XLib.IS7SyncDomain Sd in Net.SyncDomains)
                        {
                            // Sync domain elements go one level inside SyncDomains, which sits two
                            // levels below SubNets, hence IndentLevel + 3.
                            this.ExportSuperConf(Sd, Filepath, IndentLevel + 3);
                        }

                        File.AppendAllText(Filepath, I + "    </SyncDomains>\n");

                        File.AppendAllText(Filepath, I + "  </SubNet>\n");
                    }
                }
                catch (Exception)
                {

                }
                File.AppendAllText(Filepath, I + "</SubNets>\n");
            }
            else
            {
                File.AppendAllText(Filepath, I + "<SubNets />\n");//self close
            }
        }

        /// <summary>
        /// Writes the network addressing of a module or slave: IP, mask and router, then the
        /// PROFIBUS, MPI, master IO and FF addresses, then connections and, for modules, subnets.
        /// Objects that are neither IS7Module6 nor IS7Slave3 return at once. M is dynamic, so
        /// properties bind at run time. Each group sits in its own try, so a property the object
        /// lacks throws and only that element is left out.
        /// </summary>
        protected void ExportComConfiguration(dynamic M, string Filepath, uint IndentLevel = 0)
        {
            S7HCOM_XLib.IS7Module6 Md;
            S7HCOM_XLib.IS7Slave3 Sl;

            string Ind = new string(' ', (int)IndentLevel * 2);

            if (M is S7HCOM_XLib.IS7Module6)
            {
                Md = M as S7HCOM_XLib.IS7Module6;
            }
            else if (M is S7HCOM_XLib.IS7Slave3)
            {
                Sl = M as S7HCOM_XLib.IS7Slave3;
            }
            else
            {
                return;
            }
            try
            {
                File.AppendAllText(Filepath, Ind + "  <IP>" + DecodeIp(M.IPAddress) + "</IP>\n");
                File.AppendAllText(Filepath, Ind + "  <SubnetMask>" + DecodeIp(M.SubnetMask) + "</SubnetMask>\n");

                // The router element is written only when RouterActive is positive.
                if (M.RouterActive > 0)
                {
                    File.AppendAllText(Filepath, Ind + "  <Router>" + DecodeIp(M.RouterAddress) + "</Router>\n");
                }
            }
            catch (Exception) { }

            try
            {
                File.AppendAllText(Filepath, Ind + "  <PROFIBUSAddress>" + M.PROFIBUSAddress + "</PROFIBUSAddress>\n");
            }
            catch (Exception) { }
            try
            {
                // MPIAddress and MasterIOAddress are read through the S7Module6 class. When M is
                // not that class the cast is null, the read throws into the catch, and the element
                // is left out.
                Md = M as S7HCOM_XLib.S7Module6;
                File.AppendAllText(Filepath, Ind + "  <MPIAddress>" + Md.MPIAddress + "</MPIAddress>\n");
            }
            catch (Exception) { }
            try
            {
                Md = M as S7HCOM_XLib.S7Module6;
                File.AppendAllText(Filepath, Ind + "  <MasterIOAddress>" + Md.MasterIOAddress + "</MasterIOAddress>\n");
            }
            catch (Exception) { }

            try
            {
                File.AppendAllText(Filepath, Ind + "  <FFAddress>" + M.FFAddress + "</FFAddress>\n");
            }
            catch (Exception) { }
            // Connections are listed only for modules with at least one connection; anything else,
            // slaves included, gets a self-closing element.
            if (M is S7HCOM_XLib.IS7Module6 && (M as S7HCOM_XLib.IS7Module6).Conns.Count > 0)
            {
                File.AppendAllText(Filepath, Ind + "  <Connections>\n");
                try
                {
                    this.ExportSuperConf((M as S7HCOM_XLib.IS7Module6).Conns, Filepath, IndentLevel + 2);
                }
                catch (Exception X)
                {
                    // Failures inside the connection list are printed to the console, and the
                    // closing tag is still written.
                    Console.WriteLine("Explosion on Connections");
                    Console.WriteLine(X);
                }
                File.AppendAllText(Filepath, Ind + "  </Connections>\n");
            }
            else
            {
                File.AppendAllText(Filepath, Ind + "  <Connections />\n");//self closed
            }

            if (M is S7HCOM_XLib.IS7Module6)
            {
                S7HCOM_XLib.IS7Subnets Nets = (M as S7HCOM_XLib.IS7Module6).Subnets;
                // Subnets are written one level deeper than this method's indentation.
                this.DumpSubNets(Nets,Filepath,IndentLevel + 1);
            }
        }
        /// <summary>
        /// Recursive XML writer for the hardware tree. It dispatches on the object's runtime
        /// interface in the order station, rack, module, address collection, slave, subsystem,
        /// connection collection, sync domain. For children it calls itself with a larger
        /// IndentLevel. All output is appended to Filepath at two spaces per level, and objects of
        /// other types produce an "unknown element" comment.
        /// </summary>
        protected void ExportSuperConf(object M, string Filepath, uint IndentLevel = 0)
        {
            string Ind = new string(' ', (int)IndentLevel * 2);

            // A station writes its name and type, reflected properties and attributes, and its
            // project subnets when it supports IS7Station5. Then come its racks and subsystems,
            // each list in its own try so that one failure cuts only that list.
            if (M is S7HCOM_XLib.IS7Station)
            {
                S7HCOM_XLib.IS7Station Stn = M as S7HCOM_XLib.IS7Station;
                File.AppendAllText(Filepath, Ind + "<Station>\n");
                try
                {
                    File.AppendAllText(Filepath, Ind + "  <Name>" + Stn.Name + "</Name>\n");
                    File.AppendAllText(Filepath, Ind + "  <Type>" + Stn.Type + "</Type>\n");
                }
                catch (Exception)
                {

                }

                this.DumpProperties(Stn, Filepath, Ind + "    ");
                this.DumpAttributes(Stn, Filepath, Ind + "  ");
                if (M is S7HCOM_XLib.IS7Station5)
                {
                    S7HCOM_XLib.IS7Station5 Stn5 = M as S7HCOM_XLib.IS7Station5;
                    this.DumpSubNets(Stn5.ProjectSubnets, Filepath, IndentLevel + 1);
                }
                
                File.AppendAllText(Filepath, Ind + "  <Racks>\n");
                try
                {
                    foreach (S7HCOM_XLib.IS7Rack Rk in Stn.Racks)
                    {
                        this.ExportSuperConf(Rk, Filepath, IndentLevel + 2);
                    }
                }
                catch (Exception)
                {

                }
                File.AppendAllText(Filepath, Ind + "  </Racks>\n");
                File.AppendAllText(Filepath, Ind + "  <SubSystems>\n");
                try
                {
                    foreach (S7HCOM_XLib.IS7SubSystem Sb in Stn.SubSystems)
                    {
                        this.ExportSuperConf(Sb, Filepath, IndentLevel + 2);
                    }
                }
                catch (Exception)
                {

                }
                File.AppendAllText(Filepath, Ind + "  </SubSystems>\n");
                File.AppendAllText(Filepath, Ind + "</Station>");
            }
            else if (M is S7HCOM_XLib.IS7Rack)
            {
                // A rack writes its properties and attributes, then each of its modules one level
                // deeper inside a Modules element.
                S7HCOM_XLib.IS7Rack R = M as S7HCOM_XLib.IS7Rack;

                File.AppendAllText(Filepath, Ind + "<Rack>\n");

                try
                {
                    this.DumpProperties(R, Filepath, Ind + "    ");
                }
                catch (Exception) { }

                this.DumpAttributes(R, Filepath, Ind + " ");

                File.AppendAllText(Filepath, Ind + "  <Modules>\n");
                try
                {
                    // Each entry is passed as a plain object, so dispatch picks the module branch
                    // or writes an unknown-element comment for anything else.
                    foreach (object Mod in R.Modules)
                    {
                        this.ExportSuperConf(Mod, Filepath, IndentLevel + 1);
                    }
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "  </Modules>\n");
                File.AppendAllText(Filepath, Ind + "</Rack>\n");
            }
            else if (M is S7HCOM_XLib.IS7Module)
            {
                // This is null for modules without IS7Module6. The member reads below are inside
                // try blocks or test for null, so they then fail quietly and the elements around
                // them are still written.
                S7HCOM_XLib.IS7Module6 Md = M as S7HCOM_XLib.IS7Module6;

                File.AppendAllText(Filepath, Ind + "<Module>\n");
                try
                {
                    File.AppendAllText(Filepath, Ind + "  <Name>" + Md.Name + "</Name>\n");
                    File.AppendAllText(Filepath, Ind + "  <MLFB>" + Md.MLFB + "</MLFB>\n");

                    this.DumpProperties(Md, Filepath, Ind + "  ");

                }
                catch (Exception) { }

                // Called with M rather than Md, so ExportComConfiguration applies its own type
                // checks to the original object.
                this.ExportComConfiguration(M, Filepath, IndentLevel + 1);
                try
                {
                    this.DumpAttributes(Md, Filepath, Ind + "  ");
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "  <Addresses>\n");
                try
                {
                    // The four address lists are written in this order inside one Addresses
                    // element; an exception in one skips the lists after it.
                    this.ExportSuperConf(Md.LocalInAddresses, Filepath, IndentLevel + 2);
                    this.ExportSuperConf(Md.LocalOutAddresses, Filepath, IndentLevel + 2);
                    this.ExportSuperConf(Md.CpuInAddresses, Filepath, IndentLevel + 2);
                    this.ExportSuperConf(Md.CpuOutAddresses, Filepath, IndentLevel + 2);
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "  </Addresses>\n");
                File.AppendAllText(Filepath, Ind + "  <SubSystems>\n");
                try
                {
                    // The module's subsystem is written by the subsystem branch, and its
                    // attributes are then dumped once more at this level.
                    this.ExportSuperConf(Md.SubSystem, Filepath, IndentLevel + 2);
                    DumpAttributes(Md.SubSystem, Filepath, Ind + "    ");
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "  </SubSystems>\n");

                // The null-conditional covers a module without the IS7Module6 view; without
                // transfer units a self-closing tag is written.
                if (Md?.TransferUnits != null && Md.TransferUnits.Count > 0)
                {
                    File.AppendAllText(Filepath, Ind + "  <TransferUnits>\n");
                    try
                    {
                        foreach (S7HCOM_XLib.IS7Module Tm in Md.TransferUnits)
                        {
                            this.ExportSuperConf(Tm, Filepath, IndentLevel + 2);
                        }
                    }
                    catch (Exception) { }
                    File.AppendAllText(Filepath, Ind + "  </TransferUnits>\n");
                }
                else
                {
                    File.AppendAllText(Filepath, Ind + "  <TransferUnits />\n");
                }
                File.AppendAllText(Filepath, Ind + "  <Channels>\n");
                try
                {
                    // Each channel symbol gives its name, type and channel number; an exception
                    // ends the list but keeps the closing tag.
                    foreach (S7HCOM_XLib.IS7ChannelSymbol Cs in Md.ChannelSymbols)
                    {
                        File.AppendAllText(Filepath, Ind + "    <Channel>\n");
                        File.AppendAllText(Filepath, Ind + "      <Name>" + Cs.Name + "</Name>\n");
                        File.AppendAllText(Filepath, Ind + "      <Type>" + Cs.Type + "</Type>\n");
                        File.AppendAllText(Filepath, Ind + "      <Number>" + Cs.Channel + "</Number>\n");
                        File.AppendAllText(Filepath, Ind + "    </Channel>\n");
                    }
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "  </Channels>\n");
                File.AppendAllText(Filepath, Ind + "  <SubModules>\n");
                try
                {
                    // Sub-modules recurse through the module branch, so the nesting of Module
                    // elements follows the module tree.
                    foreach (S7HCOM_XLib.IS7Module Sm in Md.Modules)
                    {
                        this.ExportSuperConf(Sm, Filepath, IndentLevel + 2);
                    }
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "  </SubModules>\n");
                File.AppendAllText(Filepath, Ind + "</Module>\n");
            }
            else if (M is S7HCOM_XLib.S7Addresses)
            {
                // Each address becomes its own Address element at this level with no wrapper; the
                // caller writes the enclosing Addresses tag.
                S7HCOM_XLib.IS7Addresses As = M as S7HCOM_XLib.IS7Addresses;

                foreach (S7HCOM_XLib.IS7Address A in As)
                {
                    File.AppendAllText(Filepath, Ind + "<Address>\n");
                    try
                    {
                        File.AppendAllText(Filepath, Ind + "  <Area>" + A.Area + "</Area>\n");
                        File.AppendAllText(Filepath, Ind + "  <BitAddress>" + A.BitAddress + "</BitAddress>\n");
                        File.AppendAllText(Filepath, Ind + "  <Length>" + A.Length + "</Length>\n");
                        File.AppendAllText(Filepath, Ind + "  <LogicalAddress>" + A.LogicalAddress + "</LogicalAddress>\n");
                        File.AppendAllText(Filepath, Ind + "  <PartProcessImage>" + A.PartProcessImage + "</PartProcessImage>\n");
                    }
                    catch (Exception)
                    {

                    }
                    File.AppendAllText(Filepath, Ind + "</Address>\n");
                }
            }
            else if (M is S7HCOM_XLib.IS7Slave)
            {
                // A slave writes its name, MLFB and communication settings, then its modules and
                // attributes. One try covers all of it, so a failure skips the rest, but the
                // closing Slave tag is always written.
                S7HCOM_XLib.IS7Slave Sl = M as S7HCOM_XLib.IS7Slave;

                File.AppendAllText(Filepath, Ind + "<Slave>\n");
                try
                {
                    File.AppendAllText(Filepath, Ind + "  <Name>" + Sl.Name + "</Name>\n");
                    File.AppendAllText(Filepath, Ind + "  <MLFB>" + Sl.MLFB + "</MLFB>\n");
                    // Passing the slave's own IndentLevel puts the address elements at the same
                    // depth as Name and MLFB.
                    this.ExportComConfiguration(M, Filepath, IndentLevel);

                    if (Sl.Modules != null && Sl.Modules.Count > 0)
                    {
                        File.AppendAllText(Filepath, Ind + "  <Modules>\n");
                        try
                        {
                            foreach (S7HCOM_XLib.IS7Module Sm in Sl.Modules)
                            {
                                this.ExportSuperConf(Sm, Filepath, IndentLevel + 2);
                            }
                        }
                        catch (Exception) { }
                        File.AppendAllText(Filepath, Ind + "  </Modules>\n");
                    }
                    else
                    {
                        File.AppendAllText(Filepath, Ind + "  <Modules />\n");//self close
                    }

                    DumpAttributes(Sl, Filepath, Ind+" "); 
                }
                catch (Exception) { }
                File.AppendAllText(Filepath, Ind + "</Slave>\n");
            }
            else if (M is S7HCOM_XLib.IS7SubSystem)
            {
                // A subsystem lists its slaves first, then its name, subnet name, IO subsystem
                // number and index, then its attributes.
                S7HCOM_XLib.IS7SubSystem Sb = M as S7HCOM_XLib.IS7SubSystem;

                File.AppendAllText(Filepath, Ind + "<SubSystem>\n");
                try
                {
                    File.AppendAllText(Filepath, Ind + "  <Slaves>\n");
                    try
                    {
                        foreach (S7HCOM_XLib.IS7Slave Sl in Sb.Slaves)
                        {
                            this.ExportSuperConf(Sl, Filepath, IndentLevel + 2);
                        }
                    }
                    catch (Exception) { }
                    File.AppendAllText(Filepath, Ind + "  </Slaves>\n");

                    try
                    {
                        File.AppendAllText(Filepath, Ind + "  <Name>" + Sb.Name + "</Name>\n");
                        File.AppendAllText(Filepath, Ind + "  <SubnetName>" + Sb.SubnetName + "</SubnetName>\n");
                        File.AppendAllText(Filepath, Ind + "  <IONumber>" + Sb.IOSubsysNr.ToString() + "</IONumber>\n");
                        File.AppendAllText(Filepath, Ind + "  <Index>" + Sb.Index.ToString() + "</Index>\n"); 
                    }
                    catch(Exception) { }
                    DumpAttributes(Sb, Filepath, Ind);

                    File.AppendAllText(Filepath, Ind + "</SubSystem>\n");
                }
                catch (Exception) { }
            }
            else if (M is S7HCOM_XLib.S7Conns2)
            {
                // Each connection gets its name, type, ID, index, logical path and attributes.
                // After the loop the collection itself goes to DumpAttributes, which writes only
                // for the interfaces it handles.
                S7HCOM_XLib.S7Conns2 Cs2 = M as S7HCOM_XLib.S7Conns2;

                foreach (S7HCOM_XLib.IS7Conn Cn in Cs2)
                {
                    File.AppendAllText(Filepath, Ind + "<Connection>\n");
                    try
                    {
                        File.AppendAllText(Filepath, Ind + "  <Name>" + Cn.Name + "</Name>\n");
                        File.AppendAllText(Filepath, Ind + "  <Type>" + Cn.Type + "</Type>\n");
                        File.AppendAllText(Filepath, Ind + "  <ID>" + Cn.ID + "</ID>\n");
                        File.AppendAllText(Filepath, Ind + "  <Index>" + Cn.Index + "</Index>\n");
                        File.AppendAllText(Filepath, Ind + "  <LogPath>" + Cn.LogPath + "</LogPath>\n");

                        DumpAttributes(Cn, Filepath, Ind + "  ");
                    }
                    catch (Exception) { }
                    File.AppendAllText(Filepath, Ind + "</Connection>\n");
                }

                DumpAttributes(M, Filepath, Ind + "  ");
            }
            else if (M is S7HCOM_XLib.IS7SyncDomain)
            {
                // Sync domains export only their name.
                S7HCOM_XLib.IS7SyncDomain Sd = M as S7HCOM_XLib.IS7SyncDomain;

                File.AppendAllText(Filepath, Ind + "<SyncDomain>\n");

                try
                {
                    File.AppendAllText(Filepath, Ind + "  <Name>" + Sd.Name + "</Name>\n");
                }
                catch (Exception) { }

                File.AppendAllText(Filepath, Ind + "</SyncDomain>\n");
            }
            else
            {
                // Any other object is recorded as a comment using its ToString text.
                File.AppendAllText(Filepath, Ind +"<!-- Received unknown element "+ M+" -->\n");
            }
        }
        #region Extensibility

        protected override string GetWorkbenchIdentifyingStringImplementation(object projectInstance)
        {
            // A fixed identifier, the same for every project.
            return "STEP7";
        }

        protected override string GetOpennessSetupFolderImplementation()
        {
            // Finds the install folder in the 32-bit view of the local-machine registry, trying
            // the first path and then the second.
            RegistryKey L = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            RegistryKey T = L.OpenSubKey("SOFTWARE\\Siemens\\Step7\\2.0\\General\\Paths");

            if (T == null)
            {
                T = L.OpenSubKey("SOFTWARE\\Step7\\2.0\\General\\Paths");
            }

            using (L) using (T)
            {
                if (T == null) throw new InvalidOperationException("STEP 7 is not installed: its registry key is missing");
                // The STEP7_Dir value is joined to "S7BIN" with no separator added, so a stored
                // value ending in a backslash yields its S7BIN subfolder.
                return T.GetValue("STEP7_Dir").ToString() + "S7BIN";
            }
        }

        #endregion
    }
}
