/*
 * Loads the Rx cal limits CSV into the class's LimitsCSV and its limit dictionaries, and writes
 * B2RXCalLimits.xml beside it through RXBuildXML's shared writer, so both files follow the same
 * column and element layout.
 */
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.M9430xCalibration.Utilities
    {
    public partial class RXCalBuildXML
        {
        private void WriteLimitsXML()
            {
            string CSVFileLoc = ConfigurationService.WorkingDirectory + "\\csv\\";

            LimitsCSV = new CSVDrivingData(CSVFileLoc + "B2RXCalLimits.csv");
            // Each release's four dictionaries go in the order frequency, upper, lower, delta E,
            // which the shared writer matches to its column table by position.
            RXBuildXML.WriteLimitsXML(LimitsCSV, CSVFileLoc + "B2RXCalLimits.xml",
                new[] { Limit_FreqLists, Limit_UpperLimits, Limit_LowerLimits, Limit_DeltaEs },
                new[] { B2_2_Limit_FreqLists, B2_2_Limit_UpperLimits, B2_2_Limit_LowerLimits, B2_2_Limit_DeltaEs });
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Number of gain state limits read: " + Limit_FreqLists.Count.ToString());
            }
        }
    }
