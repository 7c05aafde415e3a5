using System;

namespace GenericUnits
{
    public enum UnitType { FC, FB, OB, DB, DT, VAT, Undetermined, Unknown }

    public enum UnitLanguage { STL, LAD, FBD, SCL, GRAPH, DB, VAT, Text, REDIRECTION, Unknown }

    public enum CPUType { Unknown }

    /// <summary>
    /// By default a failure is left to the runtime's crash report.
    /// </summary>
    public class GenericDefaultEntryPoint
    {
        protected static bool CrashReportOnFailure = true;

        /// <summary>
        /// After this call a failure is reported by its message alone, with exit code 1.
        /// </summary>
        public static void NoCrashReportOnFailure()
        {
            CrashReportOnFailure = false;
        }
    }
}

namespace GenericUnits.Utils
{
    public static class OutputFormatter
    {
        public static void OutputProgressIndication(string Message)
        {
            Console.WriteLine(Message);
        }

        public static void OutputException(Exception X)
        {
            Console.Error.WriteLine(X.Message);
        }
    }
}
