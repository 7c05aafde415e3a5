/*
 * Runs one export from the command line and writes the Export.xml index beside the exported files.
 * Main checks the arguments and turns failures into exit codes. Export opens the project through
 * the given GenericExporter and walks its devices. ExportFolders recurses through each device's
 * folders and asks the exporter to write each unit it enumerates. A single XmlWriter is passed
 * down the recursion, so the index elements appear in the order the tree is walked.
 */
using System;
using System.IO;
using System.Xml;

using GenericUnits.Utils;

namespace GenericUnits.CodeExporters
{
    /// <summary>
    /// Runs a whole export: every unit of every folder of every device goes into the output
    /// folder, described by the index Export.xml written there.
    /// </summary>
    public class DefaultEntryPoint : GenericDefaultEntryPoint
    {
        /// <summary>
        /// args: the project file and the output folder. Returns the exit code, also set as the
        /// process's.
        /// </summary>
        public static int Main(string[] args, GenericExporter exporter)
        {
            // Arguments past the second are ignored. With fewer than two, nothing is opened or
            // created, and the usage goes to standard output rather than the error stream.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: " + AppDomain.CurrentDomain.FriendlyName + " <project file> <output folder>");
                return Environment.ExitCode = 1;
            }

            // While CrashReportOnFailure keeps its default of true, the filter is false and the
            // exception leaves Main unhandled. Only after NoCrashReportOnFailure is the exception
            // caught here and reduced to its message with exit code 1.
            try
            {
                Export(exporter, args[0], args[1]);
            }
            catch (Exception X) when (!CrashReportOnFailure)
            {
                OutputFormatter.OutputException(X);
                return Environment.ExitCode = 1;
            }
            return 0;
        }

        /// <summary>
        /// The project is closed at the end, also after a failure.
        /// </summary>
        private static void Export(GenericExporter exporter, string ProjectPath, string OutputFolder)
        {
            Directory.CreateDirectory(OutputFolder);
            // Stays null until OpenProject returns, so a failing OpenProject still reaches
            // CloseProject, which is then called with null.
            object Project = null;
            try
            {
                Project = exporter.OpenProject(ProjectPath);

                // The writer is disposed before the finally block runs, so Export.xml is closed
                // before the project is.
                using (XmlWriter Index = XmlWriter.Create(Path.Combine(OutputFolder, "Export.xml"), new XmlWriterSettings { Indent = true }))
                {
                    Index.WriteStartElement("Export");
                    Index.WriteAttributeString("Project", exporter.GetProjectName(Project));
                    Index.WriteAttributeString("Workbench", exporter.GetWorkbenchIdentifyingString(Project));

                    string[] Devices = exporter.ListDevices(Project);
                    for (int i = 0; i < Devices.Length; i++)
                    {
                        object Device = exporter.GetDevice(Devices[i], i, Project);

                        Index.WriteStartElement("Device");
                        Index.WriteAttributeString("Label", Devices[i]);
                        Index.WriteAttributeString("Name", exporter.GetDeviceName(Device));
                        Index.WriteAttributeString("Subtype", exporter.GetDeviceSubtype(Device));
                        Index.WriteAttributeString("CPUType", exporter.GetDeviceCPUType(Device).ToString());
                        ExportFolders(exporter, Device, OutputFolder, Index);
                        Index.WriteEndElement();
                    }

                    Index.WriteEndElement();
                }
            }
            finally
            {
                exporter.CloseProject(Project);
            }
        }

        /// <summary>
        /// Depth first: each folder's units, then its own folders, nested in the index as walked.
        /// </summary>
        private static void ExportFolders(GenericExporter exporter, object Parent, string OutputFolder, XmlWriter Index)
        {
            // Parent is a device on the first call and a folder on recursive calls. Each Folder
            // element stays open until its subfolders are written, so a subfolder nests inside its
            // parent in the index.
            foreach (var Folder in exporter.EnumerateFolders(Parent))
            {
                Index.WriteStartElement("Folder");
                Index.WriteAttributeString("Name", Folder.Key);

                foreach (var Unit in exporter.EnumerateExportablePOU(Folder.Value))
                {
                    // A false result writes no Unit element and no progress line. The Folder
                    // element is still written even when none of its units exports.
                    if (exporter.ExportPOU(Unit.Value, Folder.Value, OutputFolder, out string Name, out UnitType Type, out UnitLanguage Language, out bool Protected, out string XMLFile, out string SCLFile))
                    {
                        Index.WriteStartElement("Unit");
                        Index.WriteAttributeString("Name", Name);
                        Index.WriteAttributeString("Type", Type.ToString());
                        Index.WriteAttributeString("Language", Language.ToString());
                        Index.WriteAttributeString("Protected", Protected.ToString());
                        Index.WriteAttributeString("File", XMLFile);
                        // The SCLFile attribute appears only when the export also gave an SCL
                        // file, whereas File is written for every exported unit.
                        if (SCLFile != null)
                        {
                            Index.WriteAttributeString("SCLFile", SCLFile);
                        }
                        Index.WriteEndElement();

                        OutputFormatter.OutputProgressIndication("Exported " + Name + " to " + XMLFile);
                    }
                }

                ExportFolders(exporter, Folder.Value, OutputFolder, Index);
                Index.WriteEndElement();
            }
        }
    }
}
