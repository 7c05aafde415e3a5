using System.Collections.Generic;
using System.IO;

namespace GenericUnits.CodeExporters
{
    /// <summary>
    /// Base of a workbench's exporter: each public method calls the Implementation of the same
    /// name that the workbench provides.
    /// </summary>
    public abstract class GenericExporter
    {
        /// <summary>
        /// Folder of the export in progress, kept by ExportPOU for GetUniqFilePath.
        /// </summary>
        private string TargetFolder;

        protected abstract object OpenProjectImplementation(string ProjectPath);
        protected abstract bool CloseProjectImplementation(object projectInstance);
        protected abstract string GetProjectNameImplementation(object projectInstance);
        protected abstract string GetWorkbenchIdentifyingStringImplementation(object projectInstance);
        protected abstract string[] ListDevicesImplementation(object projectInstance);
        protected abstract object GetDeviceImplementation(string name, int position, object projectInstance);
        protected abstract string GetDeviceNameImplementation(object deviceInstance);
        protected abstract string GetDeviceSubtypeImplementation(object deviceInstance);
        protected abstract CPUType GetDeviceCPUTypeImplementation(object deviceInstance);
        protected abstract Dictionary<string, object> EnumerateFoldersImplementation(object unknowKindParentFolder);
        protected abstract Dictionary<string, object> EnumerateExportablePOUImplementation(object unknowKindParentFolder);
        protected abstract bool ExportPOUImplementation(object POUEntity, object POUParent, string targetFolder, out string POUName, out UnitType POUType, out UnitLanguage POULangage, out bool POUProtected, out string POUXMLFile, out string POUSCLFile);
        protected abstract string GetOpennessSetupFolderImplementation();

        public object OpenProject(string ProjectPath) { return OpenProjectImplementation(ProjectPath); }
        public bool CloseProject(object projectInstance) { return CloseProjectImplementation(projectInstance); }
        public string GetProjectName(object projectInstance) { return GetProjectNameImplementation(projectInstance); }
        public string GetWorkbenchIdentifyingString(object projectInstance) { return GetWorkbenchIdentifyingStringImplementation(projectInstance); }
        public string[] ListDevices(object projectInstance) { return ListDevicesImplementation(projectInstance); }
        public object GetDevice(string name, int position, object projectInstance) { return GetDeviceImplementation(name, position, projectInstance); }
        public string GetDeviceName(object deviceInstance) { return GetDeviceNameImplementation(deviceInstance); }
        public string GetDeviceSubtype(object deviceInstance) { return GetDeviceSubtypeImplementation(deviceInstance); }
        public CPUType GetDeviceCPUType(object deviceInstance) { return GetDeviceCPUTypeImplementation(deviceInstance); }
        public Dictionary<string, object> EnumerateFolders(object unknowKindParentFolder) { return EnumerateFoldersImplementation(unknowKindParentFolder); }
        public Dictionary<string, object> EnumerateExportablePOU(object unknowKindParentFolder) { return EnumerateExportablePOUImplementation(unknowKindParentFolder); }
        public string GetOpennessSetupFolder() { return GetOpennessSetupFolderImplementation(); }

        /// <summary>
        /// Exports one unit into targetFolder; false when the unit gave no file.
        /// </summary>
        public bool ExportPOU(object POUEntity, object POUParent, string targetFolder, out string POUName, out UnitType POUType, out UnitLanguage POULangage, out bool POUProtected, out string POUXMLFile, out string POUSCLFile)
        {
            TargetFolder = targetFolder;
            return ExportPOUImplementation(POUEntity, POUParent, targetFolder, out POUName, out POUType, out POULangage, out POUProtected, out POUXMLFile, out POUSCLFile);
        }

        /// <summary>
        /// Full path of a file of that name in the folder of the export in progress. Characters
        /// that a file name cannot hold become "_", and a name already taken gets "_1", "_2", ...
        /// before its extension. Example: "CPU 315-2 PN/DP.cfg" gives "CPU 315-2 PN_DP.cfg".
        /// </summary>
        protected string GetUniqFilePath(string fileName)
        {
            foreach (char C in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(C, '_');
            }

            string FilePath = Path.Combine(TargetFolder, fileName);

            for (int i = 1; File.Exists(FilePath); i++)
            {
                FilePath = Path.Combine(TargetFolder, Path.GetFileNameWithoutExtension(fileName) + "_" + i + Path.GetExtension(fileName));
            }

            return FilePath;
        }
    }
}
