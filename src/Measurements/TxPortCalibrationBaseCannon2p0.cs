using System.ComponentModel;
using System.Collections.Generic;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    /// <summary>
    /// Base module for the Cannon 2.0 Tx port calibrations: measures the source level at one port
    /// with the power sensor at every frequency of the Tx default cal arrays and stores the port
    /// corrections (reading - level) when every point is inside its limits.
    /// </summary>
    public class TxPortCalibrationBaseCannon2p0 : M9430xCalibrationBase
    {
        /// <summary>
        /// Source level during the calibration
        /// </summary>
        private const double PORTCAL_LEVEL_DBM = 0;

        /// <summary>
        /// Limits of a port correction
        /// </summary>
        private const double PORTCAL_UPPER_LIMIT_DB = 5;
        private const double PORTCAL_LOWER_LIMIT_DB = -5;

        /// <summary>
        /// Tx path settings of the ports: HD1 = RF OUT, HD2 = RFIO HD, FD1 = RFIO FD, HD1_AMP = RF OUT amplifier path
        /// </summary>
        private static readonly Dictionary<string, string> PortPaths = new Dictionary<string, string>()
        {
            { "HD1", "RFOUT" },
            { "HD2", "RFHD" },
            { "FD1", "RFFD" },
            { "HD1_AMP", "RFOUT_AMP" },
        };

        /// <summary>
        /// The power sensor that measures the port
        /// </summary>
        protected IPowerSensor mPowerSensor;

        /// <summary>
        /// One frequency per row of the Tx default cal arrays file that TxTempCompBase also reads.
        /// The corrections written at the end hold one value per entry of this list, in the same
        /// order.
        /// </summary>
        private List<double> mFrequencies;
        private IObtSource mSource;

        public TxPortCalibrationBaseCannon2p0(IContainer container) : base(container)
        {
        }

        public TxPortCalibrationBaseCannon2p0() : base()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();

            mFrequencies = TxTempCompBase.ReadCalFrequencies(ConfigurationService.WorkingDirectory);
            mSource = Dut.Source;
            mPowerSensor = (IPowerSensor)SubmoduleService.GetSubmodule(this, "PowerSensor", typeof(IPowerSensor));
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            Dut.Reset();
            mSource.Amplitude_dBm = PORTCAL_LEVEL_DBM;
            mSource.RFState = true;
        }

        public override PrimaryOutcome UserRun(params object[] vars)
        {
            string port = vars[0].ToString();
            // This name is used for the stored cal array and for the reported results. The port
            // argument must be one of the PortPaths keys.
            string calArrayName = "Source_" + port + "_PORT_CORRECTION";
            List<double> corrections = new List<double>();
            bool withinLimits = true;

            // The loop path is switched off before the port path is chosen, so that the setting
            // made next is the one driven.
            Dut.WriteDevice("SERV:RF:PATH:LOOP OFF");
            // A port that is not in PortPaths throws KeyNotFoundException here, before anything is
            // measured.
            Dut.RfPathSettingTx = PortPaths[port];
            SetProgressBarTotalSteps(mFrequencies.Count);

            // An abort leaves fewer corrections than frequencies. The count check after the loop
            // then fails the run, so a partial array is never written.
            for (int i = 0; i < mFrequencies.Count && !AbortRequested; i++)
            {
                mSource.Frequency_MHz = mFrequencies[i];
                mPowerSensor.Frequency_MHz = mFrequencies[i];
                // This waits for the source and sensor settings to finish before the reading is
                // taken.
                Dut.OperationComplete();

                // The correction is the sensor reading relative to the programmed level. For
                // example, a reading of -1.3 dBm at 0 dBm gives -1.3 dB.
                double correction = mPowerSensor.Power_dBm - PORTCAL_LEVEL_DBM;
                corrections.Add(correction);
                UpdateFrequencyIndexedResult(calArrayName, mFrequencies[i], correction, "dB", PORTCAL_UPPER_LIMIT_DB, PORTCAL_LOWER_LIMIT_DB);
                // A single point outside [-5, 5] dB fails the whole port. Later points are still
                // measured and reported.
                withinLimits = withinLimits && MiscUtils.CheckLimits(correction, PORTCAL_LOWER_LIMIT_DB, PORTCAL_UPPER_LIMIT_DB);
                IncrementProgress();
            }

            if (withinLimits && corrections.Count == mFrequencies.Count)
            {
                WriteCalArray(calArrayName, corrections);
                // This is reached only when every frequency was measured and every point is within
                // limits.
                PersistCalArrays();
                Status = PrimaryOutcome.Passed;
            }
            else
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Port " + port + " calibration failed. Nothing written.");
                Status = PrimaryOutcome.Failed;
            }
            return Status;
        }
    }
}
