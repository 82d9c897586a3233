using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    /// <summary>
    /// Base module for the Cannon 2.0 Tx temp comp tests: measures the source level on one Tx path
    /// at every frequency of the Tx default cal arrays, with the source temperatures, and writes the
    /// points to a CSV file. The Tx twin of RxTCDataGatheringAlign.
    /// </summary>
    public class TxTempCompBase : M9430xCalibrationBase
    {
        /// <summary>
        /// Source level during the test
        /// </summary>
        private const double TEMPCOMP_LEVEL_DBM = -10;

        /// <summary>
        /// Tx path settings of the internal loopback paths, measured with the DUT's own analyzer
        /// </summary>
        private static readonly Dictionary<string, string> LoopbackPaths = new Dictionary<string, string>()
        {
            { "LOOPBACK", "LOOPBACK1" },
            { "LIMITING_AMP", "LOOPBACK2" },
        };

        /// <summary>
        /// Tx path settings of the ports, measured with the external analyzer
        /// </summary>
        private static readonly Dictionary<string, string> PortPaths = new Dictionary<string, string>()
        {
            { "FD2", "1" },
            { "FD1", "2" },
            { "HD1", "RFIO4" },
            { "HD2", "RFIO3" },
        };

        private List<double> mFrequencies;
        private IObtSource mSource;
        private IIqWaveformAnalyzer mAnalyzer;

        public TxTempCompBase(IContainer container) : base(container) { }

        public TxTempCompBase()
        {
        }

        /// <summary>
        /// Reads the frequency list of the Cannon 2.0 Tx default cal arrays
        /// </summary>
        internal static List<double> ReadCalFrequencies(string workingDirectory)
        {
            // Rows keep their file order. The "Frequency (MHz)" column must exist and parse with
            // the current culture, otherwise this throws. A missing file throws
            // FileNotFoundException.
            List<double> frequencies = new List<double>();
            using StreamReader defaultCalArrays = new StreamReader(workingDirectory + "\\csv\\C2p0TxDefaultCalArrays.csv");
            foreach (Dictionary<string, string> point in M9430xUtils.ReadGenericCsvDatapoints(defaultCalArrays))
                frequencies.Add(Convert.ToDouble(point["Frequency (MHz)"]));
            defaultCalArrays.Close();
            return frequencies;
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();

            mFrequencies = ReadCalFrequencies(ConfigurationService.WorkingDirectory);
            mSource = Dut.Source;
            mAnalyzer = (IIqWaveformAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IIqWaveformAnalyzer));
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            Dut.Reset();
            mSource.Amplitude_dBm = TEMPCOMP_LEVEL_DBM;
            mSource.RFState = true;
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            string path = vars[0].ToString();
            // Port paths are measured with the external analyzer from the "SA" submodule. Loopback
            // paths switch to the DUT's own analyzer below.
            IIqWaveformAnalyzer analyzer = mAnalyzer;

            if (LoopbackPaths.ContainsKey(path))
            {
                Dut.RfPathSettingTx = LoopbackPaths[path];
                analyzer = Dut.Analyzer;
            }
            else
            {
                // A path name that is in neither table throws KeyNotFoundException.
                Dut.RfPathSettingTx = PortPaths[path];
            }

            // Status starts as Passed. Only the abort branch changes it in this method.
            Status = PrimaryOutcome.Passed;
            SetProgressBarTotalSteps(mFrequencies.Count);
            // The header's column order must match the fields joined for each point below.
            List<string> lines = new List<string>() { "Frequency (MHz),Power (dBm),Source Temp (C),RFIO Temp (C)" };
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, path + ": " + lines[0]);

            foreach (double frequency in mFrequencies)
            {
                // On abort the loop stops, but the points gathered so far are still written to the
                // file after it.
                if (AbortRequested)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Abort requested by user. Exiting");
                    UpdateStatus(false);
                    break;
                }

                mSource.Frequency_MHz = frequency;
                analyzer.Frequency_MHz = frequency;
                // The settings must complete before the analyzer is triggered and read.
                Dut.OperationComplete();
                analyzer.InitiateMeasurement();
                double power = analyzer.MeanPower_dBm;
                // The temperatures are read at each point, right after the power, so every row
                // pairs the power with the temperatures at nearly the same moment.
                double sourceTemp = Dut.ReadAbus("Source_SourceTemp", 1, 1.0, 0.0);
                double rfioTemp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 1.0, 0.0);

                // The frequency uses default formatting, the power 4 decimals and the temperatures
                // 2. For example: "1000,-10.1234,45.12,40.50".
                lines.Add(frequency + "," + power.ToString("F4") + "," + sourceTemp.ToString("F2") + "," + rfioTemp.ToString("F2"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, path + ": " + lines[lines.Count - 1]);
                IncrementProgress();
            }

            // The name carries only the path and the time to the minute, so two runs of the same
            // path within one minute reuse the name and the later one replaces the file. A
            // relative name is resolved against the process's current directory.
            string fileName = "TxTempComp_" + path + "_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Writing temp comp data to: " + fileName);
            File.WriteAllLines(fileName, lines);

            return Status;
        }
    }
}
