// Stand-in for the executive's logging and helper utilities (part of a host program that cannot
// be had here): the log goes to the console.
namespace Agilent.Apa.MfgTools.MfgUtils
{
    using System;
    using System.Threading;

    public enum LogVerbosityEnum
    {
        none,
        All,
        Minimal,
        Low,
        Normal,
        High,
        HIGH,
        HighlightsOnly,
        Detailed,
        Verbose,
        VERBOSE,
        verbose,
        Diagnostic,
        Error,
        error,
        Errors,
        SeriousError
    }

    public static class LoggingUtils
    {
        public static void WriteTextBasedOnVerbosity(LogVerbosityEnum verbosity, string text)
        {
            Console.WriteLine(text);
        }

        public static void logErrorMessage(string location, string message)
        {
            Console.WriteLine("ERROR in " + location + ": " + message);
        }
    }

    public static class MiscUtils
    {
        public static void sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public static bool CheckLimits(double value, double lowerLimit, double upperLimit)
        {
            return value >= lowerLimit && value <= upperLimit;
        }
    }
}
