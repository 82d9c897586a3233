using static Agilent.Apa.MfgTools.MfgUtils.LoggingUtils;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.CalTest.M9430xCalibration.Utilities
{
    /// <summary>
    /// Class containing different Cal Utility functions
    /// </summary>
    public class M9430xCalUtils
    {
        /// <summary>
        /// Checks for Instrument Errors and reports back the results.
        /// </summary>
        /// <returns>True if errors were found.  False if no errors were found.</returns>
        public static bool CheckInstErrors(IM9430xDutDriver dut)
        {
            string ErrorMessage = "";
            string OutPutStr = "";
            // This is an exact string match. Any other reply, including an empty one, is treated
            // as an error.
            string NoErrorStr = "+0,No error";
            bool ErrorFound = false;

            int counter = 0;
            int Max_Display = 30;   //Default Max displayed error

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, "Checking Instrument Errors.");
            ErrorMessage = GetInstError(dut);
            if (ErrorMessage != NoErrorStr)
            {
                ErrorFound = true;
            }
            // Reads the queue until the no-error reply arrives or 30 errors have been logged.
            // Errors beyond 30 stay unread in the instrument.
            while (ErrorFound && ErrorMessage != NoErrorStr && counter < Max_Display)
            {
                counter = counter + 1;
                // The counter is right-aligned to width 2. For example, counter 3 gives "Error  3:
                // " followed by the message.
                OutPutStr = string.Format("{0}{1,2:d}{2}{3}\n", "Error ", counter, ": ", ErrorMessage);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, OutPutStr);
                ErrorMessage = GetInstError(dut);
            }
            if (ErrorFound == false)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Diagnostic, "No Instrument Errors Found.");
            }
            // True whenever the first reply was not the no-error string.
            return ErrorFound;
        }

        /// <summary>
        /// Gets the Instrument Error from the dut
        /// </summary>
        public static string GetInstError(IM9430xDutDriver dut)
        {
            // The query and the read must stay paired so the read returns this query's reply.
            dut.WriteDevice("SYST:ERR?");
            return dut.ReadDevice();
        }
    }
}
