/*
 * Installs an assembly resolver and then passes the command-line arguments and one shared Exporter
 * to DefaultEntryPoint.Main, after calling GenericDefaultEntryPoint.NoCrashReportOnFailure. When
 * the runtime cannot find an assembly, the resolver looks for a DLL with the same simple name in
 * the folder that the exporter's GetOpennessSetupFolder returns.
 */
using GenericUnits;
using GenericUnits.CodeExporters;
using System;
using System.IO;
using System.Reflection;

namespace S7Exporter
{
    class Program
    {
        static Exporter S7Exporter = new Exporter();

        static void Main(string[] args)
        {
            // The handler is attached first so that assemblies needed by the later calls can
            // already be resolved.
            AppDomain.CurrentDomain.AssemblyResolve += S7Resolver;
            GenericDefaultEntryPoint.NoCrashReportOnFailure();
            DefaultEntryPoint.Main(args, S7Exporter);
        }

        static Assembly S7Resolver(object sender, ResolveEventArgs args)
        {
            int index = args.Name.IndexOf(',');
            if (index > -1)
            {
                // we only need the name without the public key and version for the assembly search
                var AssemblyName = args.Name.Substring(0, index) + ".dll";
                var OpennessFolder = S7Exporter.GetOpennessSetupFolder();
                var FullPathToDLL = Path.GetFullPath(OpennessFolder + Path.AltDirectorySeparatorChar + AssemblyName);
                if (File.Exists(FullPathToDLL))
                {
                    return Assembly.LoadFrom(FullPathToDLL);
                }
            }
            return null;
        }
    }
}
