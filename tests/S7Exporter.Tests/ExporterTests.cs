/*
 * Checks the export end to end with a real Exporter. Each test writes project files into a fresh
 * temporary folder and calls DefaultEntryPoint.Main. It then reads back the Export.xml index, the
 * exported files and the captured console text. The constructor redirects standard output and
 * error into StringWriters and turns crash reports off, so failures return exit code 1 instead of
 * escaping. Dispose undoes the exit code and the folder. Export and Units keep each test down to
 * its project text and a one-line comparison of the indexed units.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using GenericUnits;
using GenericUnits.CodeExporters;
using Xunit;

namespace S7Exporter.Tests
{
    /// <summary>
    /// Each test writes a project file for the STEP 7 stand-in and runs the program's start on it,
    /// as Program does. One class, so that the captured console is not shared.
    /// </summary>
    public class ExporterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder
        /// and never sees another test's output.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "S7ExporterTests", Guid.NewGuid().ToString());
        private readonly StringWriter Out = new StringWriter();
        private readonly StringWriter Err = new StringWriter();
        /// <summary>
        /// Lies inside Folder, so Dispose's recursive delete removes the exported files too.
        /// </summary>
        private string OutputFolder => Path.Combine(Folder, "out");

        public ExporterTests()
        {
            Directory.CreateDirectory(Folder);
            // Console redirection is process-wide and is not undone in Dispose. The next test's
            // constructor replaces it with that test's own writers.
            Console.SetOut(Out);
            Console.SetError(Err);
            // The flag is static and is never set back, which Main's failure paths rely on to
            // return 1 rather than throw.
            GenericDefaultEntryPoint.NoCrashReportOnFailure();
        }

        public void Dispose()
        {
            // Main sets Environment.ExitCode to 1 on failure. Resetting it keeps a failing-path
            // test from leaving the test process with exit code 1.
            Environment.ExitCode = 0;
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Writes the project file and the files beside it, runs the export and returns its index.
        /// </summary>
        private XElement Export(string Project, params string[] NamesAndTexts)
        {
            // The project is always Folder/Project.s7p. The remaining arguments come in pairs of a
            // relative file name and its text, e.g. "Sources/Seq.GR7" followed by its content,
            // whose subfolder is created first.
            File.WriteAllText(Path.Combine(Folder, "Project.s7p"), Project);
            for (int i = 0; i < NamesAndTexts.Length; i += 2)
            {
                string FilePath = Path.Combine(Folder, NamesAndTexts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, NamesAndTexts[i + 1]);
            }
            // Asserting exit code 0 first makes a failed export fail here rather than as a missing
            // Export.xml.
            Assert.Equal(0, DefaultEntryPoint.Main(new[] { Path.Combine(Folder, "Project.s7p"), OutputFolder }, new Exporter()));
            return XElement.Load(Path.Combine(OutputFolder, "Export.xml"));
        }

        private string Output(string FileName) => File.ReadAllText(Path.Combine(OutputFolder, FileName));

        /// <summary>
        /// Descendants takes units from nested folders too, in document order. Each unit becomes
        /// Name:Type:Language:Protected:File, e.g. "OB1:OB:STL:False:OB1.AWL"; SCLFile is left out.
        /// </summary>
        private static string Units(XElement Parent) =>
            string.Join(" ", Parent.Descendants("Unit").Select(U => $"{U.Attribute("Name").Value}:{U.Attribute("Type").Value}:{U.Attribute("Language").Value}:{U.Attribute("Protected").Value}:{U.Attribute("File").Value}"));

        /// <summary>
        /// One station whose CPU module carries every hardware detail the configuration test reads.
        /// The module also holds program Main, with a symbol table and five blocks, including a VAT
        /// that the export skips.
        /// </summary>
        private const string Station = @"
  <Station Name='Station1' Type='S7300'>
    <Attribute Name='STATION_COMMENT' Value='Line 1' />
    <Rack Name='UR'>
      <Module Name='CPU 315-2 PN/DP' MLFB='6ES7 315' MPIAddress='2' IPAddress='C0A80001' SubnetMask='FFFFFF00' RouterActive='1' RouterAddress='C0A800FE'>
        <Attribute Name='REMOTE_ADDRESS' Value='C0A80002' />
        <CpuInAddress LogicalAddress='256' Length='4' />
        <ChannelSymbol Name='Level' Channel='3' Type='S7_CHANNEL_INPUT' />
        <Subnet Name='Ethernet(1)' Type='INDUSTRIAL_ETHERNET' Index='1'><SyncDomain Name='Sync1' /></Subnet>
        <Connection Name='To HMI' Type='S7_CONNECTION' ID='1' />
        <SubSystem Name='DP master system (1)' SubnetName='PROFIBUS(1)' IOSubsysNr='1'>
          <Slave Name='ET 200S' MLFB='6ES7 151' PROFIBUSAddress='3'><Module Name='DI 4' MLFB='6ES7 131' /></Slave>
        </SubSystem>
        <Program Name='Main' Type='S7'>
          <SymbolTable Name='Symbols'><Symbol Name='Start' Address='I 0.0' /><Symbol Name='Stop' Address='I 0.1' /></SymbolTable>
          <Container Name='Blocks'>
            <Block Name='OB1' Symbol='Cycle' Type='S7OB' Language='STL'>CALL FC 1</Block>
            <Block Name='FC1' Symbol='Motor' Type='S7FC' Language='LAD'>A I 0.0</Block>
            <Block Name='FB2' Symbol='Motor' Type='S7FB' Language='FBD' KnowHowProtection='true'>= Q 0.0</Block>
            <Block Name='DB3' Type='S7DB' Language='DB'>DATA_BLOCK DB 3</Block>
            <Block Name='VAT1' Type='S7VAT' Language='VAT' />
          </Container>
        </Program>
      </Module>
    </Rack>
  </Station>";

        [Fact]
        public void StartWithoutArgumentsPrintsTheUsage()
        {
            // Only the usage text on standard output and the return value are checked.
            Assert.Equal(1, DefaultEntryPoint.Main(new string[0], new Exporter()));
            Assert.Contains("<project file> <output folder>", Out.ToString());
        }

        [Fact]
        public void MissingProjectFileEndsWithItsMessageAndExitCode1()
        {
            string Missing = Path.Combine(Folder, "Missing.s7p");

            // Loading a missing project file fails. The test expects the error stream to name the
            // file, exit code 1 both returned and set, and no stack trace lines.
            Assert.Equal(1, DefaultEntryPoint.Main(new[] { Missing, OutputFolder }, new Exporter()));
            Assert.Equal(1, Environment.ExitCode);
            Assert.Contains(Missing, Err.ToString());
            Assert.DoesNotContain(" at ", Err.ToString());
        }

        [Fact]
        public void ExportsBlocksSymbolTableAndStructureWithTheirIndex()
        {
            XElement Index = Export("<Project Name='Plant'>" + Station + "</Project>");

            Assert.Equal("Plant", Index.Attribute("Project").Value);
            Assert.Equal("STEP7", Index.Attribute("Workbench").Value);
            // Expected order: symbol table, program structure, station configuration, then the
            // blocks in file order. VAT1 is absent, FB2 is protected from its KnowHowProtection
            // attribute, and the "/" in the module name becomes "_" in the .cfg file name.
            Assert.Equal("Symbols:VAT:VAT:False:Symbols.ASC Main Program Structure:Undetermined:Text:False:Main_Program_Structure.dif "
                + "Station1:Undetermined:REDIRECTION:False:CPU 315-2 PN_DP.cfg OB1:OB:STL:False:OB1.AWL FC1:FC:LAD:False:FC1.AWL "
                + "FB2:FB:FBD:True:FB2.AWL DB3:DB:DB:False:DB3.AWL", Units(Index));
            Assert.Equal("CALL FC 1", Output("OB1.AWL"));
            Assert.Equal("= Q 0.0", Output("FB2.AWL"));
            Assert.Contains("Skip unit 'VAT1' (VATs are not supported)", Out.ToString());
            Assert.Contains("Exported OB1 to OB1.AWL", Out.ToString());
            Assert.Equal(new[] { "Start\tI 0.0", "Stop\tI 0.1" }, File.ReadAllLines(Path.Combine(OutputFolder, "Symbols.ASC")));
            // The structure file still lists the skipped VAT1, and blocks without a Symbol
            // attribute end in an empty field after the tab.
            Assert.Equal(new[] { "OB1\tCycle", "FC1\tMotor", "FB2\tMotor", "DB3\t", "VAT1\t" }, File.ReadAllLines(Path.Combine(OutputFolder, "Main_Program_Structure.dif")));
        }

        [Fact]
        public void ListsS7AndM7ProgramsWithTheirFoldersOnly()
        {
            // Adds an M7 program outside any station and a program whose Type is neither S7 nor
            // M7. Only the first two are expected as devices.
            XElement Index = Export("<Project Name='Plant'>" + Station + @"
  <Program Name='Loose' Type='M7'>
    <Container Name='Sources' Type='S7SourceContainer' />
    <Container Name='Blocks'><Container Name='Inner'><Block Name='FC9' Type='S7FC' Language='STL' /></Container></Container>
  </Program>
  <Program Name='Other' Type='1327363' />
</Project>");

            var Devices = Index.Elements("Device").ToList();
            // A program inside a station is labelled by rack and module, and a program outside one
            // by its own name.
            Assert.Equal(new[] { "UR / CPU 315-2 PN/DP", "Loose" }, Devices.Select(D => D.Attribute("Label").Value));
            Assert.Equal(new[] { "Main", "Loose" }, Devices.Select(D => D.Attribute("Name").Value));
            Assert.Equal(new[] { "S7", "M7" }, Devices.Select(D => D.Attribute("Subtype").Value));
            Assert.Equal("Unknown", Devices[1].Attribute("CPUType").Value);
            // The source container is not listed, while the block containers appear, including the
            // nested Inner.
            Assert.Equal(new[] { "Root Components", "Blocks", "Inner" }, Devices[1].Descendants("Folder").Select(F => F.Attribute("Name").Value));
            Assert.Equal("FC9", Devices[1].Descendants("Folder").Last().Element("Unit").Attribute("Name").Value);
        }

        [Fact]
        public void BlocksAndFilesOfOneNameStayApart()
        {
            XElement Index = Export(@"<Project Name='Plant'>
  <Program Name='P' Type='S7'>
    <Container Name='Blocks'>
      <Block Name='FC1' Symbol='Same' Type='S7FC' Language='STL'>first</Block>
      <Block Name='FC2' Symbol='Same' Type='S7FC' Language='STL'>second</Block>
      <Container Name='More'><Block Name='FC1' Type='S7FC' Language='STL'>third</Block></Container>
    </Container>
  </Program>
</Project>");

            // The first unit is not one of the three blocks and is skipped. FC1 and FC2 share a
            // symbol yet get separate files, and the second FC1 gets "_1" because FC1.AWL already
            // exists.
            Assert.Equal(new[] { "FC1.AWL", "FC2.AWL", "FC1_1.AWL" }, Index.Descendants("Unit").Skip(1).Select(U => U.Attribute("File").Value));
            Assert.Equal("third", Output("FC1_1.AWL"));
        }

        [Fact]
        public void SclAndGraphBlocksComeFromTheirSourceFiles()
        {
            XElement Index = Export(@"<Project Name='Plant'>
  <Program Name='P' Type='S7'>
    <Container Name='Blocks'>
      <Block Name='FB1' Symbol='Main Motor' Type='S7FB' Language='SCL' />
      <Block Name='FB20' Symbol='Sequence' Type='S7FB' Language='GRAPH' />
      <Block Name='FC5' Type='S7FC' Language='SCL' />
      <Block Name='FC6' Type='S7FC' Language='SCL' />
    </Container>
  </Program>
</Project>",
                "Motor.SCL", "FUNCTION_BLOCK \"Main Motor\"\nVERSION : 0.2\nVAR_INPUT\nEND_VAR\nEND_FUNCTION_BLOCK\nFUNCTION FC5 : VOID\nEND_FUNCTION\n",
                "Sources/Seq.GR7", "FUNCTION_BLOCK \"OldSequence\"\nRuntimeBlock: FB 20\nINITIAL_STEP S1:\nEND_FUNCTION_BLOCK\n");

            // FC6 has no source and gets no Unit. FB1 is found through its symbol "Main Motor",
            // FB20 through "RuntimeBlock: FB 20" in a file under a subfolder, and FC5 by its own
            // name.
            Assert.Equal("FB1:FB:SCL:False:FB1.SCL FB20:FB:GRAPH:False:FB20.GR7 FC5:FC:SCL:False:FC5.SCL", Units(Index.Descendants("Folder").Last()));
            // Only the FUNCTION_BLOCK part of Motor.SCL is kept, without the following FUNCTION
            // FC5 and without the trailing newline.
            Assert.Equal("FUNCTION_BLOCK \"Main Motor\"\nVERSION : 0.2\nVAR_INPUT\nEND_VAR\nEND_FUNCTION_BLOCK", Output("FB1.SCL"));
            Assert.StartsWith("FUNCTION_BLOCK \"OldSequence\"\nRuntimeBlock: FB 20", Output("FB20.GR7"));
            Assert.Equal("FUNCTION FC5 : VOID\nEND_FUNCTION", Output("FC5.SCL"));
            Assert.Contains("The block 'FC6' cannot be found, please export it as AWL", Out.ToString());
            // Read directly from the project path, the source declares VERSION 0.2 for "Main
            // Motor", so comparing against "0.1" is expected to give false.
            var Sources = new SclAndG7SourcesEnumerator(Path.Combine(Folder, "Project.s7p"));
            Sources.CollectCode();
            Assert.False(Sources.IsCurrentBlockVersionTheSameThanCode("Main Motor", "0.1"));
        }

        [Fact]
        public void AnAddressBelongsOnlyToTheBlockThatNamesIt()
        {
            // An older copy of Motor is not indexed: its address must not pass to Helper.
            string Old = Path.Combine(Folder, "Old", "Motor.SCL");
            Directory.CreateDirectory(Path.GetDirectoryName(Old));
            File.WriteAllText(Old, "FUNCTION_BLOCK Motor\nRuntimeBlock: FB 5\nEND_FUNCTION_BLOCK\nFUNCTION Helper : VOID\nEND_FUNCTION\n");
            // Dated a day back so that the Motor.SCL written by Export is the newer of the two
            // copies of Motor. That newer copy names no block address.
            File.SetLastWriteTime(Old, DateTime.Now.AddDays(-1));

            Export(@"<Project Name='Plant'>
  <Program Name='P' Type='S7'>
    <Container Name='Blocks'><Block Name='FB5' Type='S7FB' Language='SCL' /></Container>
  </Program>
</Project>", "Motor.SCL", "FUNCTION_BLOCK Motor\nEND_FUNCTION_BLOCK\n");

            // With no address in the newer copy and the older "FB 5" not counted for Helper, FB5
            // has no source and no file.
            Assert.False(File.Exists(Path.Combine(OutputFolder, "FB5.SCL")));
            Assert.Contains("The block 'FB5' cannot be found", Out.ToString());
        }

        [Fact]
        public void WritesTheHardwareConfigurationOfTheProgramsStation()
        {
            // A second station of the same name is not among the project's stations.
            Export("<Project Name='Plant'>" + Station + "<Station Name='Station1'><Rack Name='UR'><Module Name='CPU 317'>"
                + "<Program Name='Second' Type='S7' /></Module></Rack></Station></Project>");

            // The .cfg file holds the station's XML element, and its root carries the station
            // name.
            Assert.Equal("Station1", XElement.Load(Path.Combine(OutputFolder, "CPU 315-2 PN_DP.cfg")).Attribute("Name").Value);
            string Configuration = Output("CPU 315-2 PN_DP.xml");
            XElement Xml = XElement.Parse(Configuration);
            XElement Cpu = Xml.Descendants("Module").First();
            Assert.Equal("Station1", Xml.Element("Name").Value);
            Assert.Equal("Line 1", Xml.Element("StationComment").Value);
            // The module's hexadecimal IP, subnet mask, router and REMOTE_ADDRESS values are
            // expected in dotted form.
            Assert.Equal("192.168.0.1", Cpu.Element("IP").Value);
            Assert.Contains("255.255.255.0", Cpu.Elements("SubnetMask").Select(E => E.Value));
            Assert.Equal("192.168.0.254", Cpu.Element("Router").Value);
            Assert.Equal("192.168.0.2", Cpu.Element("RemoteAddress").Value);
            Assert.Equal("2", Cpu.Element("MPIAddress").Value);
            Assert.Equal("256", Cpu.Element("Addresses").Element("Address").Element("LogicalAddress").Value);
            // A channel's child values come in the order name, type, channel number.
            Assert.Equal("Level S7_CHANNEL_INPUT 3", string.Join(" ", Cpu.Element("Channels").Element("Channel").Elements().Select(E => E.Value)));
            Assert.Equal("Sync1", Cpu.Element("SubNets").Descendants("SyncDomain").Single().Element("Name").Value);
            Assert.Equal("To HMI", Cpu.Element("Connections").Element("Connection").Element("Name").Value);
            Assert.Equal("S7_CONNECTION", Cpu.Element("Connections").Element("Connection").Element("Type").Value);
            XElement Slave = Cpu.Element("SubSystems").Descendants("Slave").Single();
            Assert.Equal("ET 200S", Slave.Element("Name").Value);
            Assert.Equal("3", Slave.Element("PROFIBUSAddress").Value);
            Assert.Equal("DI 4", Slave.Element("Modules").Element("Module").Element("Name").Value);
            // The second station's program produces no file named after its module CPU 317.
            Assert.Empty(Directory.GetFiles(OutputFolder, "CPU 317*"));
        }

        [Fact]
        public void SetupFolderComesFromStep7sInstallKey()
        {
            // Mono reads its emulated registry from MONO_REGISTRY_PATH, here set to stubs/registry
            // five directories above the test base directory. The variable stays set for the rest
            // of the process.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/registry"));

            // GetOpennessSetupFolder is expected to return the folder read from that registry.
            Assert.Equal("/opt/Siemens/Step7/S7BIN", new Exporter().GetOpennessSetupFolder());
        }
    }
}
