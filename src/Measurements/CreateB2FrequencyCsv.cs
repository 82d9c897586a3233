/*
 * Measures the true output frequency of the DUT source for each frequency listed in
 * csv\B2SetFrequency.csv under the working directory, and writes the results to
 * csv\B2TrueFrequency.csv in the same folder. UserAssemble caches the source, and UserSetup resets
 * the DUT and turns its RF output on. UserRun tunes the cached source to each set frequency, reads
 * two latches, turns them into an offset and adds that offset to the set frequency. Results go out
 * through WriteResultToCsvFile, and the outcome is Passed, Failed on a write error, or
 * ProcessingError on any other error in the measurement loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.CalTestCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.Apa.MfgTools.MfgUtils;
using System.IO;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [DesignerCategory("Code")]

    [CalTestAlgorithm(15, "Generate B2 Frequency File", OperationTypeEnum.Verification, OperationRecoverTypeEnum.UserConfirm)]
    public class CreateB2FrequencyCsv : M9430xCalibrationBase
    {
        /// <summary>
        /// Assigned in UserRun, where both CSV file names are appended to it, so it must end in a
        /// path separator.
        /// </summary>
        private string mFileLocation = "";
        private string mSetFrequencyFile = "B2SetFrequency.csv";
        private string mTrueFrequencyFile = "B2TrueFrequency.csv";
        /// <summary>
        /// Stays null until UserAssemble runs, and UserRun tunes the source through it.
        /// </summary>
        private IObtSource mSource;
        public CreateB2FrequencyCsv(IContainer container)
            : base(container)
        {

        }
        public CreateB2FrequencyCsv()
        {
        }
        protected override void UserAssemble()
        {
            base.UserAssemble();

            this.mSource = this.Dut.Source;
        }
        protected override void UserSetup()
        {
            base.UserSetup();

            // The reset comes first so that it cannot undo the RF state set on the next line.
            this.Dut.Reset();
            this.Dut.Source.RFState = true; // turn on B2                             
        }
        protected override void UserCleanup()
        {

        }

        /// <summary>
        /// Writes a row of headings followed by the rows of the given table to a CSV file.
        /// </summary>
        /// <param name="writeFileLocation">Path for writing File</param>
        /// <param name="headings">Column headings</param>
        /// <param name="calArray">Rows of values to write</param>
        public static void WriteResultToCsvFile(string writeFileLocation, List<string> headings, List<List<string>> calArray)
        {
            //Save results to a csv file:
            using StreamWriter csvFile = new StreamWriter(writeFileLocation);
            // The column count comes from the first row only, so every row needs at least that
            // many entries, and an empty table throws here after the file has already been
            // created.
            int i, columnCount = calArray[0].Count; string lineWrite;

            lineWrite = "";
            for (i = 0; i < headings.Count; i++)
            {
                // Every heading and every value is followed by a comma, so the single heading that
                // UserRun passes gives the line "Freq(MHz),".
                lineWrite += headings[i] + ",";
            };
            csvFile.WriteLine(lineWrite);


            for (int j = 0, e = calArray.Count; j < e; j++)
            {
                lineWrite = "";
                for (i = 0; i < columnCount; i++)
                {
                    lineWrite += calArray[j][i] + ",";
                }
                csvFile.WriteLine(lineWrite);
            }
            csvFile.Close();
        }
        public override PrimaryOutcome UserRun(object[] vars)
        {
            this.Status = PrimaryOutcome.NoResult;

            // Get Cal File locations            
            this.mFileLocation = ConfigurationService.WorkingDirectory + "\\csv\\";
            string setFreqFileLocation = this.mFileLocation + this.mSetFrequencyFile;
            using StreamReader setFrequencies = new StreamReader(setFreqFileLocation);

            // The first line holds the column titles, and each later line becomes a dictionary
            // from title to value, so the file needs a "Set Frequencies" column. This read sits
            // outside the try, so a missing or unreadable file throws out of UserRun instead of
            // setting ProcessingError.
            List<Dictionary<string, string>> settingData = M9430xUtils.ReadGenericCsvDatapoints(setFrequencies);
            bool success = true;
            try
            {
                List<string> headings = new List<string>();
                List<List<string>> trueFrequencies = new List<List<string>>();

                headings.Add("Freq(MHz)");
                for (int i = 0; i < settingData.Count; ++i)
                {
                    trueFrequencies.Add(new List<string>());

                    mSource.Frequency_MHz = Convert.ToDouble(settingData[i]["Set Frequencies"]);
                      
                    double freqErrorHigh = this.Dut.ReadLatch("Source FrequencyErrorHigh");
                    double freqErrorLow = this.Dut.ReadLatch("Source FrequencyErrorLow");
                      
                    
                    // Combines the latches as high * 10^7 + low, divides by 1000, subtracts 2 *
                    // 10^6 and divides by 10^6. For example, high = 200 and low = 5000 give
                    // (2000000000 + 5000) / 1000 = 2000005, minus 2000000 is 5, and divided by
                    // 10^6 that is an offset of 0.000005 added to the set frequency in MHz.
                    double errorOffset = (((freqErrorHigh * Math.Pow(10, 7) + freqErrorLow) / (1000.0) - 2 * Math.Pow(10, 6)) / Math.Pow(10, 6));
                    
                    double trueFreq;
                    trueFreq = Convert.ToDouble(settingData[i]["Set Frequencies"]) + errorOffset;

                    // Each row holds one value, matching the single Freq(MHz) heading.
                    trueFrequencies[i].Add(Convert.ToString(trueFreq));

                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, String.Format("Set Frequency = {0}, True Frequency = {1}",
                        settingData[i]["Set Frequencies"], trueFrequencies[i][0]));
                }

                // A write failure is logged and makes the outcome Failed, while any other
                // exception in the outer try reaches its catch and returns ProcessingError at
                // once.
                try
                {
                    WriteResultToCsvFile(this.mFileLocation + this.mTrueFrequencyFile, headings, trueFrequencies);
                }
                catch
                {
                    LoggingUtils.WriteTextBasedOnVerbosity((LogVerbosityEnum.SeriousError), "Problem when writing to CSV file.  Make sure it is accessible");
                    success = false;
                }
            }
            catch
            {
                this.Status = PrimaryOutcome.ProcessingError;
                return this.Status;
            }

            if (success)
            {
                this.Status = PrimaryOutcome.Passed;
            }
            else
                this.Status = PrimaryOutcome.Failed;


            return this.Status;

        }
        /// <summary>
        /// Checks eight closed ranges: 490 falls inside the first range and returns true, while 500
        /// lies between the first two ranges and returns false.
        /// </summary>
        private bool FreqIsInBand(double frequency)
        {
            if ((frequency >= 380 && frequency <= 490) ||
                (frequency >= 695 && frequency <= 920) ||
                (frequency >= 1100 && frequency <= 1325) ||
                (frequency >= 1425 && frequency <= 1485) ||
                (frequency >= 1620 && frequency <= 2030) ||
                (frequency >= 2300 && frequency <= 2700) ||
                (frequency >= 3400 && frequency <= 3800) ||
                (frequency >= 4900 && frequency <= 6000))
            {
                return true;
            }
            else
                return false;
        }
    }
}
