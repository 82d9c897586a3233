/*
 * Verifies transmitter output power accuracy. For each selected frequency column of the device's
 * frequency-index table, the source is stepped from -50 to -65 dBm in 1 dB steps. Each analyzer
 * mean-power reading is compared with the -50 dBm reading to give a relative error. UserAssemble
 * binds the analyzer and the device source, and UserSetup loads the device calibration tables and
 * puts both instruments in a known state. UserRun then sweeps, checks every point against limits,
 * logs the attenuator latches read back, and writes a CSV of errors. makeAnalyzerMeasurement keeps
 * the mXcal offset between calls, and the reference call at each frequency resets it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Instruments;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.CalTest.M9430xCalibration.Measurements;
using Agilent.CalTest.M9430xCalibration;

using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Measurements
    {
    [DesignerCategory( "Code" )]
    [CalTestAlgorithmAttribute( 20, "Tx Cal Point Verify", default( OperationTypeEnum ), default( OperationRecoverTypeEnum ) )]
    public class TxAccuracy : M9430xCalibrationBase
        {
        private List<int> mAmplitudeBase = new List<int>();

        /// <summary>
        /// Two-dimensional table read from the device. UserRun treats row 1 as the hardware band
        /// and row 2 as frequency in MHz. Its column index i names a frequency point, and every
        /// other per-frequency array in this class is indexed by that same i.
        /// </summary>
        private List<List<double>> mFreqIndexArray = new List<List<double>>();
        /// <summary>
        /// Per-frequency power threshold in dBm, indexed by column i. A requested power strictly
        /// above it selects the bypass-path tables, and any other power selects the attenuator-path
        /// tables.
        /// </summary>
        private List<Double> mBypassThreshold = new List<double>();
        /// <summary>
        /// Indexed [powerIndex][i]. Bypass-path tables use powerIndex = -power, so -50 dBm reads
        /// row 50.
        /// </summary>
        private List<List<Double>> mBypassCorrection = new List<List<double>>();
        /// <summary>
        /// Indexed [powerIndex][i]. Attenuator-path tables, including the four *AttenSetting lists
        /// below, use powerIndex = power + 135, so -60 dBm reads row 75.
        /// </summary>
        private List<List<Double>> mAttenPathCorrection = new List<List<double>>();
        /// <summary>
        /// Expected ATT1/ATT2 settings in dB for the bypass path. UserRun subtracts the value read
        /// back from the latch, so 0 in the log means the latch matches the table.
        /// </summary>
        private List<List<Double>> mAtt1BypassSetting = new List<List<double>>();
        private List<List<Double>> mAtt2BypassSetting = new List<List<double>>();
        private List<List<Double>> mAtt5BypassSetting = new List<List<double>>();
        private List<List<Double>> mAtt6BypassSetting = new List<List<double>>();
        private List<List<Double>> mAtt1AttenSetting = new List<List<double>>();
        private List<List<Double>> mAtt2AttenSetting = new List<List<double>>();
        private List<List<Double>> mAtt5AttenSetting = new List<List<double>>();
        private List<List<Double>> mAtt6AttenSetting = new List<List<double>>();
        /// <summary>
        /// Relative path. UserSetup prepends ConfigurationService.WorkingDirectory before UserRun
        /// writes the error table here.
        /// </summary>
        private String mFileLocation = @"\csv\B2TxPowerAcc.csv";

        /// <summary>
        /// When false, only frequency columns from mStartFreq_Mhz to mStopFreq_Mhz inclusive are
        /// measured. When true, the start/stop values are ignored.
        /// </summary>
        private bool mFullCalibration = true;
        private double mStartFreq_Mhz = 380.0;
        private double mStopFreq_Mhz = 6000.0;

        /// <summary>
        /// Latch names passed to ReadLatch so UserRun can read each attenuator's state back after
        /// setting an amplitude.
        /// </summary>
        private string mAtt1LatchName = "Source RfAtten-ATT1";
        private string mAtt2LatchName = "Source RfAtten-ATT2";
        private string mAtt3xLatchName = "Source RfAtten-ATT3X";

        private string mAtt5LatchName = "Source RfioControl-ATT5";
        private string mAtt6LatchName = "Source RfioControl-ATT6";

        /// <summary>
        /// Names of device calibration arrays. UserSetup fetches the ones used by the sweep.
        /// </summary>
        private string mNameFreqIndex = "Source_SRC_FREQUENCY_INDEX";
        private string mNameAmplitudeBase = "Source_AMPLITUDE_BASE";
        private string mNameIqTargetPwr = "Source_TARGET_IQ_POWER";
        private string mNameBypassPowerThreshold = "Source_BYPASS_PATH_THRESHOLD";
        private string mNameAtt1AmpPathSetting = "Source_ATT1_BYPASS_PATH";
        private string mNameAtt1AttenPathSetting = "Source_ATT1_ATTEN_PATH";
        private string mNameAtt2AmpPathSetting = "Source_ATT2_BYPASS_PATH";
        private string mNameAtt2AttenPathSetting = "Source_ATT2_ATTEN_PATH";
        private string mNameAtt3xAttenPathSetting = "Source_ATT3X";
        private string mNameAtt5AmpPathSetting = "Source_ATT5_BYPASS_PATH";
        private string mNameAtt5AttenPathSetting = "Source_ATT5_ATTEN_PATH";

        private string mNameAtt6AmpPathSetting = "Source_ATT6_BYPASS_PATH";
        private string mNameAtt6AttenPathSetting = "Source_ATT6_ATTEN_PATH";
        private string mNameBypassCorrection = "Source_BYPASS_PATH_CORRECTION";
        private string mNameAttenCorrection = "Source_ATTEN_PATH_CORRECTION";

        /// <summary>
        /// The "SA" key matches the submodule requested in UserAssemble.
        /// </summary>
        [ResourceAttribute( ResourceKind.Io, "SA" )]
        private IIqWaveformAnalyzer mAnalyzer;
        private IObtSource mSource;

        /// <summary>
        /// Analyzer input attenuation applied on every autoranged measurement.
        /// </summary>
        private int mRefAtten = 10;
        /// <summary>
        /// Offset added to non-autoranged readings. The reference branch of makeAnalyzerMeasurement
        /// sets it to 0, and the non-reference autorange branch sets it from two readings.
        /// </summary>
        private double mXcal = 0;

        [DescriptionAttribute("Perform full Verification")]
        [Browsable(true)]
        [CategoryAttribute("User Defined")]

        public bool FullCalibration
            {
            get { return mFullCalibration; }
            set { mFullCalibration = value; }
            }

        [CategoryAttribute("User Defined")]
        [Browsable(true)]
        [DescriptionAttribute("Start frequency in MHz if not performing full Verification")]

        public double StartFreq_MHz
            {
            get { return mStartFreq_Mhz; }
            set { mStartFreq_Mhz = value; }
            }

        [CategoryAttribute("User Defined")]
        [DescriptionAttribute("Stop frequency in MHz if not performing full Verification")]
        [Browsable(true)]
        public double StopFreq_MHz
            {
            get { return mStopFreq_Mhz; }
            set { mStopFreq_Mhz = value; }
            }

        /// <summary>
        /// Creates a new instance of the module
        /// </summary>
        public TxAccuracy( IContainer container )
            : base( container )
            {
            }

        /// <summary>
        /// Creates a new instance of the module
        /// </summary>
        public TxAccuracy()
            {
            }

        /// <summary>
        /// Method to initialize the resources before test start
        /// </summary>
        protected override void UserAssemble()
            {
            //Base class configuration - inherited
            base.UserAssemble();

            // Resolves the analyzer registered under "SA" and caches the device source. UserSetup
            // and UserRun use both, so this must run first.
            mAnalyzer = (IIqWaveformAnalyzer)SubmoduleService.GetSubmodule( this, "SA", typeof( IIqWaveformAnalyzer ) );
            mSource = mDut.Source;
            }

        /// <summary>
        /// method to perform custom module setup
        /// </summary>
        protected override void UserSetup()
            {
            //Base class configuration - inherited
            base.UserSetup();

            // Builds 400 zero entries for Source_IQ_BOOST, so the sweep runs with every entry of
            // that array at zero.
            List<double> boost = new List<double>();
            for (int i = 0; i < 400; i++)
                {
                boost.Add( 0 );
                }

            // Sets a 30000 ms timeout for the device operations that follow, including the array
            // reads and writes.
            Dut.TimeOut_ms = 30000;
            Dut.WriteCalArray( "Source_IQ_BOOST", boost );
            // Prepends the working directory to the stored path, turning it into the full CSV path
            // used by UserRun.
            mFileLocation = ConfigurationService.WorkingDirectory + mFileLocation;

            // Reads all lookup tables into fields before Reset, which then puts the device into
            // its default state.
            mFreqIndexArray = Dut.GetTwoDimCalArray( mNameFreqIndex );
            mBypassThreshold = Dut.GetCalArray( mNameBypassPowerThreshold );
            mBypassCorrection = Dut.GetTwoDimCalArray( mNameBypassCorrection );
            mAttenPathCorrection = Dut.GetTwoDimCalArray( mNameAttenCorrection );
            mAtt1BypassSetting = mDut.GetTwoDimCalArray( mNameAtt1AmpPathSetting );
            mAtt2BypassSetting = mDut.GetTwoDimCalArray( mNameAtt2AmpPathSetting );
            mAtt1AttenSetting = mDut.GetTwoDimCalArray( mNameAtt1AttenPathSetting );
            mAtt2AttenSetting = mDut.GetTwoDimCalArray( mNameAtt2AttenPathSetting );
            mAtt5BypassSetting = mDut.GetTwoDimCalArray( mNameAtt5AmpPathSetting );
            mAtt6BypassSetting = mDut.GetTwoDimCalArray( mNameAtt6AmpPathSetting );
            mAtt5AttenSetting = mDut.GetTwoDimCalArray( mNameAtt5AttenPathSetting );
            mAtt6AttenSetting = mDut.GetTwoDimCalArray( mNameAtt6AttenPathSetting );

            mDut.Reset();

            mDut.Source.RFState = true;

            // Unlocks all latches, unlocks the Tx frequency band, then unlocks all latches again
            // before selecting Tx RF path "2".
            mDut.UnlockLatch( "ALL" );
            mDut.UnlockTxFrequencyBand();
            mDut.UnlockLatch( "ALL" );
            mDut.RfPathSettingTx = "2";
            // Presets the analyzer and configures 20 averages with single sweeps, so each
            // InitiateMeasurement yields one averaged reading.
            mAnalyzer.ModePreset();
            mAnalyzer.NumAverages = 20;
            mAnalyzer.AveragingOn = true;
            mAnalyzer.SweepContinuous = false;
            }

        /// <summary>
        /// method to perform custom module cleanup when needed
        /// </summary>
        protected override void UserCleanup()
            {
            }

        /// <summary>
        /// Writes a comma-separated table: one heading line, then one line per inner list. Every
        /// field, including the last, is followed by a comma.
        /// </summary>
        public static void WriteResultToCsvFile( string writeFileLocation, List<string> headings, List<List<Double>> calArray )
            {
            using var writeFile = new System.IO.StreamWriter( writeFileLocation );
            string line = "";

            //write headings

            for (int ind = 0; ind < headings.Count; ind++)
                {
                line = line + headings[ind] + ",";
                }

            writeFile.WriteLine( line );

            //write each line
            int times = calArray[0].Count;
            for (int ind = 0, max = calArray.Count; ind < max; ind++)
                {
                line = "";

                for (int j = 0; j < times; j++)
                    {
                    line = line + calArray[ind][j] + ",";
                    }

                writeFile.WriteLine( line );
                }

            writeFile.Close();
            }

        /// <summary>
        /// Runs the sweep. Each point's relative error is checked against limits and reported to
        /// StatusService, and the overall result is the AND of all points. An exception sets Error;
        /// otherwise any failed point or a CSV write failure gives Failed.
        /// </summary>
        public override PrimaryOutcome UserRun( object[] vars )
            {
            Status = PrimaryOutcome.Undefined;
            var Pass = true;
            try
                {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimal, String.Format("{0,10} {1,10} {2,10} {3,10} {4,10} {5,10} {6,10} {7,10} {8,10} {9,10} {10,10}",
                "Freq(MHz)", "Ampl(dBm)", "Meas (dBm)", "Err dB", "Atten Corr", "ATT1", "ATT2", "ATT3x", "ATT5", "ATT6", "Power Row"));

                // outputs holds one list per measured frequency: the frequency followed by the 16
                // errors. data collects the full 11-column log rows.
                var headings = new List<string>();
                var outputs = new List<List<Double>>();
                List<double> refMeas = new List<double>();
                headings.Add( "Freq(MHz)" );
                // One heading per power, from -50 down to -65 dBm, giving 16 columns after
                // "Freq(MHz)".
                for (int power = -50; power >= -65; power--)
                    {
                    headings.Add( power + " dBm" );
                    }

                // Sized to the column count of the band row, so refMeas can be indexed directly by
                // column i.
                for (int freq = 0; freq < mFreqIndexArray[1].Count; freq++)
                    {
                    refMeas.Add( 0 );
                    }

                List<List<Double>> data = new List<List<Double>>();

                int oldBand = -999;
                int outputsSize = -1;
                // Walks columns from index 178 until one has frequency 0 or an abort is requested.
                for (int i = 178; ((mFreqIndexArray[2][i] != 0) && (!AbortRequested)); i++)
                    {
                    int band = (int)mFreqIndexArray[1][i];

                    // Measures column i only if the band three columns later is the same. In
                    // addition, either a full verification is requested or the frequency lies in
                    // the start/stop range.
                    if (band == mFreqIndexArray[1][i + 3] && (mFullCalibration || (mFreqIndexArray[2][i] >= mStartFreq_Mhz && mFreqIndexArray[2][i] <= mStopFreq_Mhz)))
                        {
                        mSource.Frequency_MHz = mFreqIndexArray[2][i];
                        mAnalyzer.Frequency_MHz = mFreqIndexArray[2][i];
                        // Starts a new output line for this frequency. outputsSize tracks its
                        // index.
                        outputs.Add( new List<Double>() );
                        outputsSize++;
                        outputs[outputsSize].Add( mFreqIndexArray[2][i] );
                        // Both flags start true, so the first point (-50 dBm) takes a reference
                        // reading with the analyzer reconfigured. Both are cleared after that
                        // point.
                        bool autorange = true;
                        bool refMeasurement = true;
                        for (int power = -50; power >= -65; power--)
                            {
                            int powerIndex;
                            double attenCorrection;
                            bool bypass;

                            // Chooses the path and table row. For example, with a threshold of
                            // -55, powers -50 to -54 use bypass rows 50 to 54, and -55 to -65 use
                            // attenuator rows 80 to 70.
                            if (power > mBypassThreshold[i])
                                {
                                powerIndex = -power;
                                attenCorrection = (mBypassCorrection[powerIndex][i]);
                                bypass = true;
                                }
                            else
                                {
                                powerIndex = power + 135;
                                attenCorrection = (mAttenPathCorrection[powerIndex][i]);
                                bypass = false;
                                }

                            mSource.Amplitude_dBm = power;

                            // IEEERemainder(-50, 50) is 0, while -51 to -65 give nonzero values
                            // (for example, -65 gives -15). In this sweep, only -50 dBm sets
                            // autorange.
                            if (Math.IEEERemainder( power, 50 ) == 0)
                                autorange = true;

                            List<Double> row = new List<Double>();

                            row.Add( mFreqIndexArray[2][i] );
                            row.Add( power );

                            // Reading rounded to three decimals, in dBm.
                            Double measured = Math.Round( makeAnalyzerMeasurement( autorange, refMeasurement ), 3 );
                                if (power == -50)
                                    {
                                    // Stores the -50 dBm offset for this column. For example, a
                                    // reading of -49.8 stores 0.2.
                                    refMeas[i] = measured - power;
                                    }
                            row.Add( measured );
                            // Error relative to the -50 dBm point. With refMeas 0.2, a reading of
                            // -54.9 at -55 gives -54.9 + 55 - 0.2 = -0.1. The -50 point itself
                            // always gives 0.
                            row.Add( Math.Round(measured - power - refMeas[i],3) );
                            outputs[outputsSize].Add( row[3] );
                            row.Add( attenCorrection );
                            // Reads the ATT1/ATT2 latches and converts each code to dB. The
                            // columns logged are the expected table value minus this readback.
                            Double attenReadAtt1 = mDut.AttenValue_dB( (int)mDut.ReadLatch( mAtt1LatchName ), M9430xAttenuator.ATT1 );
                            Double attenReadAtt2 = mDut.AttenValue_dB( (int)mDut.ReadLatch( mAtt2LatchName ), M9430xAttenuator.ATT2 );
                            if (bypass)
                                {
                                Double correctAtt1 = mAtt1BypassSetting[powerIndex][i];
                                Double correctAtt2 = mAtt2BypassSetting[powerIndex][i];
                                row.Add( correctAtt1 - attenReadAtt1 );
                                row.Add( correctAtt2 - attenReadAtt2 );
                                // On the bypass path, 999 is logged in the ATT3x column and the
                                // ATT3x latch is not read.
                                row.Add( 999 );
                                if (row[5] != 0 || row[6] != 0)
                                    {
                                    }
                                }
                            else
                                {
                                Double correctAtt1 = mAtt1AttenSetting[powerIndex][i];
                                Double correctAtt2 = mAtt2AttenSetting[powerIndex][i];
                                row.Add( correctAtt1 - attenReadAtt1 );
                                row.Add( correctAtt2 - attenReadAtt2 );
                                row.Add( mDut.AttenValue_dB( (int)mDut.ReadLatch( mAtt3xLatchName ), M9430xAttenuator.ATT3x ) );
                                }

                            // ATT5 and ATT6 are logged as read back in dB, with no expected value
                            // to compare against.
                            row.Add( mDut.AttenValue_dB( (int)mDut.ReadLatch( mAtt5LatchName ), M9430xAttenuator.ATT5ALCLooping ) );
                            row.Add( mDut.AttenValue_dB( (int)mDut.ReadLatch( mAtt6LatchName ), M9430xAttenuator.ATT6 ) );
                            // The row logs the table row used, which tells which path and row
                            // supplied the correction and expected settings.
                            row.Add( powerIndex );

                            // Clears both flags so that later powers at this frequency measure
                            // without reconfiguring the analyzer and add the current mXcal.
                            refMeasurement = false;
                            autorange = false;

                            data.Add( row );

                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Minimal, String.Format("{0,10} {1,10} {2,10} {3,10} {4,10} {5,10} {6,10} {7,10} {8,10} {9,10} {10,10}",
                            row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9], row[10]));

                            // Result name embeds frequency and power, for example
                            // "TxAlignAcc;1000MHz;-55dBm".
                            String resultName = String.Format( "TxAlignAcc;{0}MHz;{1}dBm", mFreqIndexArray[2][i], power );
                            double value = row[3];
                            // Default limits are ±0.3 dB on the relative error. Above 3800 MHz
                            // they widen to ±1.5 dB for power at or above -10 dBm, and to ±0.5 dB
                            // otherwise.
                            double lowerLimit = -0.3;
                            double upperLimit = 0.3;

                            if (mFreqIndexArray[2][i] > 3800)
                                {
                                if (power >= -10)
                                    {
                                    upperLimit = 1.5;
                                    lowerLimit = -1.5;
                                    }
                                else
                                    {
                                    upperLimit = 0.5;
                                    lowerLimit = -0.5;
                                    }
                                }

                            bool pointPass = MiscUtils.CheckLimits( value, lowerLimit, upperLimit );
                            StatusService.UpdateConditionStatus( this, resultName, value, upperLimit, lowerLimit, pointPass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed );
                            // Any failed point makes the whole run fail, but the sweep still
                            // continues.
                            Pass = Pass && pointPass;

                            PauseService.Check( this );
                            }

                        oldBand = band;
                        }
                    }

                // A CSV write failure is logged and marks the run Failed rather than Error, since
                // Status is left unchanged here.
                try
                    {
                    WriteResultToCsvFile( mFileLocation, headings, outputs );
                    }
                catch
                    {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Problem when writing to CSV file.  Make sure it is accessible");
                    Pass = false;
                    }
                }
            catch (Exception ex)
                {
                // Any exception from the sweep ends it. Status becomes Error, and the final block
                // keeps Error instead of replacing it with Failed.
                LoggingUtils.logErrorMessage( "TxAccuracy", ex.Message );
                Status = PrimaryOutcome.Error;
                Pass = false;
                }

            if (Pass)
                {
                Status = PrimaryOutcome.Pass;
                }
            else if (Status != PrimaryOutcome.Error)
                Status = PrimaryOutcome.Failed;

            return Status;
            }

        /// <summary>
        /// Method to make a capture and a query.  Provides autoranging of supported
        /// instruments.
        /// </summary>
        private double makeAnalyzerMeasurement( bool autorange, bool refMeas )
            {
            // Returns one mean-power reading in dBm. The reference call sets the analyzer
            // attenuation and a 0 dBm reference level, then zeroes mXcal. The non-reference
            // autorange call measures at mRefAtten and again at 0 attenuation with a -50 dBm
            // reference level, storing the difference in mXcal. Without autorange, the analyzer is
            // left as it is and mXcal is added.
            int delayTime = 30;

            if (autorange)
                {
                if (refMeas)
                    {
                    mAnalyzer.Attenuation = mRefAtten;
                    mAnalyzer.ReferenceLevel_dBm = 0;
                    MiscUtils.sleep( delayTime );
                    mAnalyzer.InitiateMeasurement();
                    double ret = mAnalyzer.MeanPower_dBm;
                    mXcal = 0;
                    return ret;
                    }
                else
                    {
                    mAnalyzer.Attenuation = mRefAtten;
                    MiscUtils.sleep( delayTime );
                    mAnalyzer.InitiateMeasurement();
                    double uncorrect = mAnalyzer.MeanPower_dBm;
                    mAnalyzer.Attenuation = 0;
                    mAnalyzer.ReferenceLevel_dBm = -50;
                    MiscUtils.sleep( delayTime );
                    mAnalyzer.InitiateMeasurement();
                    // For example, -55.0 at mRefAtten and -54.6 at 0 attenuation give mXcal =
                    // -0.4. A later raw reading of -60.6 would be returned as -61.0, relative to
                    // the mRefAtten setting.
                    mXcal = uncorrect - mAnalyzer.MeanPower_dBm;
                    return uncorrect;
                    }
                }
            else
                {
                MiscUtils.sleep( delayTime );
                mAnalyzer.InitiateMeasurement();
                return mAnalyzer.MeanPower_dBm + mXcal;
                }
            }
        }
    }
