/*
 * Measures how closely the DUT source's output level matches its setting, using a spectrum
 * analyzer over a grid of frequencies and power levels, and writes the error at each point to a
 * CSV file. UserAssemble picks the result and reference file paths from the board hardware
 * revision and binds the source and analyzer. UserSetup presets both instruments and routes the
 * selected RF port. UserRun reads per-frequency reference levels from the RF response CSV, then
 * sweeps frequency in the outer loop and power in the inner loop, handing each point to
 * makeAnalyzerMeasurement. That method keeps state between calls in mXcalCorrection and
 * mPreviousRange, so power levels must be visited from highest to lowest at each frequency.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [DesignerCategory("Code")]
    [CalTestAlgorithm(26, "Measure Tx Level Accuracy", OperationTypeEnum.Adjust)]
    public class TxLevelAccuracy : M9430xCalibrationBase
    {
        [ResourceAttribute(ResourceKind.Submodule, "SA")]
        private IIqWaveformAnalyzer mAnalyzer;
        private IObtSource mSource;
        /// <summary>
        /// Reference levels in dBm, one per frequency step in file row order, indexed by the step
        /// number passed to makeAnalyzerMeasurement.
        /// </summary>
        private List<double> mXCalValues;
        /// <summary>
        /// Paths are relative to the configuration working directory; UserAssemble overwrites both
        /// from the hardware revision.
        /// </summary>
        private string mResultFileLocation = "\\csv\\B2TxLevelAcc.csv";
        private string mXCalFileLocation = "\\csv\\B2TxRfResponse.csv";
        /// <summary>
        /// makeAnalyzerMeasurement treats these two power levels in dBm specially. The high one
        /// sets the correction from the reference file, and the low one re-derives it after the
        /// attenuation is dropped. A sweep level must equal one exactly to take its branch.
        /// </summary>
        private double mHiXCalPower = -20;
        private double mLoXCalPower = -60;
        /// <summary>
        /// Sweep limits are kept as integers in kHz and millidB. The defaults run from 59 MHz to
        /// 5999 MHz in 30 MHz steps (199 frequencies) and from -20 dBm to -120 dBm in 10 dB steps
        /// (11 levels).
        /// </summary>
        private int mStartFreq_kHz = 59000;
        private int mStopFreq_kHz = 6000000;
        private int mFreqStep_kHz = 30000;
        private int mUpperPower_mdB = -20000;
        private int mLowestPowerLevel_mdB = -120000;
        private int mPowerStep_mdB = 10000;
        private string mRfPath = "TX";
        /// <summary>
        /// Analyzer attenuation in dB, used only when measuring at the high reference power.
        /// </summary>
        private int mHiXCalAtten = 10;
        /// <summary>
        /// Offset in dB subtracted from analyzer readings. It carries over between calls and
        /// between frequencies until the next reference-level measurement replaces it.
        /// </summary>
        private double mXcalCorrection = 0.0;
        /// <summary>
        /// Last range whose analyzer settings were applied, starting at 0.
        /// </summary>
        private int mPreviousRange = 0;


        public TxLevelAccuracy(IContainer container) : base(container) { }

        public TxLevelAccuracy()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
        }

        [Browsable(true), Category("User Defined")]
        [Description("Start frequency in MHz if not performing full Verification")]
        public double StartFreq_MHz
        {
            // Integer division of the kHz value, so the default 59000 reads back as 59.
            get { return mStartFreq_kHz / 1000; }
            // The cast applies to value before scaling, so only whole MHz are stored: 59.7 becomes
            // 59000 kHz.
            set { mStartFreq_kHz = (int)value * 1000; }
        }

        [Browsable(true), Category("User Defined")]
        [Description("Stop frequency in MHz if not performing full Verification")]
        public double StopFreq_MHz
        {
            get { return mStopFreq_kHz / 1000; }
            set { mStopFreq_kHz = (int)value * 1000; }
        }

        [Browsable(true), Category("User Defined")]        
        [Description("Step frequency in MHz if not performing full Verification")]
        public double FreqStep_MHz
        {
            get { return mFreqStep_kHz / 1000; }
            set { mFreqStep_kHz = (int)value * 1000; }
        }

        [Browsable(true), Category("User Defined")]
        [Description("Upper Power Level in dBm if not performing full Verification")]
        public double UpperPower_dBm
        {
            get { return mUpperPower_mdB / 1000.0; }
            // Converts to millidB, so -20 dBm becomes -20000; the cast drops fractions below 0.001
            // dB.
            set { mUpperPower_mdB = (int)(value * 1000); }
        }

        [Browsable(true), Category("User Defined")]
        [Description("LowestPowerLevel in dBm if not performing full Verification")]
        public double LowestPowerLevel_dBm
        {
            get { return mLowestPowerLevel_mdB / 1000.0; }
            set { mLowestPowerLevel_mdB = (int)(value * 1000); }
        }

        [Browsable(true), Category("User Defined")]
        [Description("Power Step in dB if not performing full Verification")]
        public double PowerStep_dB
        {
            get { return mPowerStep_mdB / 1000.0; }
            set { mPowerStep_mdB = (int)(value * 1000); }
        }

        [Browsable(true), Category("User Defined")]
        [Description("RFIO port for Verification")]
        public string RfioPort
        {
            // UserSetup matches this by substring, so any text containing a recognised token
            // selects that token's path.
            get { return mRfPath; }
            set { mRfPath = value; }
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();

            // Each supported revision picks a matching pair of result and reference files. Any
            // other revision logs an error and throws, which stops assembly.
            switch (Dut.BoardHwRev(137))
            {
                case 2:
                    mResultFileLocation = "\\csv\\B2TxLevelAcc.csv";
                    mXCalFileLocation = "\\csv\\B2TxRfResponse.csv";
                    break;
                case 3:
                    mResultFileLocation = "\\csv\\B2p2TxLevelAcc.csv";
                    mXCalFileLocation = "\\csv\\B2p2TxRfResponse.csv";
                    break;
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    mResultFileLocation = "\\csv\\C2p0TxLevelAcc.csv";
                    mXCalFileLocation = "\\csv\\C2p0TxRfResponse.csv";
                    break;
                default:
                string hwrevmessage = "Incorrect source h/w rev " + Dut.BoardHwRev(137) + ". Verify will fail.";
                        LoggingUtils.logErrorMessage("UserAssemble()", hwrevmessage);
                        throw new System.Exception(hwrevmessage);
            }

            mSource = Dut.Source;

            // The analyzer is fetched under the SA resource name, the same name given in the
            // field's resource attribute.
            mAnalyzer = (IIqWaveformAnalyzer)SubmoduleService.GetSubmodule(this, "SA", typeof(IIqWaveformAnalyzer));
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            // The DUT is reset and the analyzer preset first, so the settings below start from
            // known defaults.
            Dut.Reset();
            mAnalyzer.ModePreset();
            
            mAnalyzer.NumAverages = 3;
            mAnalyzer.AveragingOn = true;
            mAnalyzer.SweepContinuous = false;
            mAnalyzer.Attenuation = 10;
            mAnalyzer.ReferenceLevel_dBm = -10;

            // Specific port names are tested before the bare TX, HD and FD tokens, and TX is
            // tested before HD and FD; otherwise Contains would let a general token claim a more
            // specific name. A string matching no token leaves routing as the reset left it.
            if(mRfPath.Contains("FD2") || mRfPath.Contains("RFIO1"))
            {
                Dut.RfPathSettingTx = "1";
            }
            else if(mRfPath.Contains("FD1") || mRfPath.Contains("RFIO2"))
            {
                Dut.RfPathSettingTx = "2";
            }
            else if(mRfPath.Contains("HD1") || mRfPath.Contains("RFIO4"))
            {
                Dut.RfPathSettingTx = "RFIO4";
            }
            else if(mRfPath.Contains("HD2") || mRfPath.Contains("RFIO3"))
            {
                Dut.RfPathSettingTx = "RFIO3";
            }
            else if(mRfPath.Contains("TX"))
            {
                Dut.WriteDevice("SERV:RF:PATH:LOOP OFF");
                Dut.WriteDevice("SENS:FEED:RF:PORT:OUTP RFOUT");
            }
            else if (mRfPath.Contains("HD"))
            {
                Dut.WriteDevice("SERV:RF:PATH:LOOP OFF");
                mDut.RfPathSettingTx = "RFHD";
            }
            else if (mRfPath.Contains("FD"))
            {
                Dut.WriteDevice("SERV:RF:PATH:LOOP OFF");
                mDut.RfPathSettingRx = "RFFD";
                mDut.RfPathSettingTx = "RFFD";
            }

            // Source output is enabled last, after the path has been routed.
            Dut.Source.RFState = true;
        }

        protected override void UserCleanup()
        {
            // leave all RF paths on at returned to default
            
            // no call made to drivers close methods because they are used in other parts of cal
        }

        /// <summary>
        /// Searches the header row for a column titled with the amplitude plus " dBm" (for -20,
        /// "-20 dBm"). Each later row then adds that column's value plus the amplitude, so a cell
        /// of 0.4 yields -19.6. If titles repeat, the last matching column wins; if none matches,
        /// an error is logged and an empty list is returned.
        /// </summary>
        public List<double> ReadXCalFromCsv(string readFileLocation, double xCalAmpl)
        {
            List<double> values = new List<double>();

            using StreamReader measurements = new StreamReader(File.OpenRead(readFileLocation));

            // set up target string to include xCal Amplitude so user can change xCalPoints
            string ampHeading = xCalAmpl + " dBm";

            // Sentinel meaning no header matched.
            int foundMatch = -999;

            // find heading that matches asked for XCalPoint
            string headings = measurements.ReadLine();
            string[] hArray = headings.Split(',');   

            for (int i = 0; i < hArray.Length; i++)
            {
                if (hArray[i] == ampHeading)
                {
                    foundMatch = i;
                }
            }

            if (foundMatch == -999)
            {
                LoggingUtils.logErrorMessage("ReadXCalFromCsv", "Data not found for specified xCal Point");
            }
            else
            {
                while (!measurements.EndOfStream)
                {
                    string line = measurements.ReadLine();
                    string[] vArray = line.Split(',');
                    // Row order must follow frequency step order, because callers index this list
                    // by step number.
                    values.Add(Convert.ToDouble(vArray[foundMatch]) + xCalAmpl);
                }
            }
            return values;
        }

        /// <summary>
        /// Writes the headings as one comma-terminated row, then one row per inner list. Every row
        /// gets as many cells as the first list holds, so calArray needs at least one list and no
        /// list may be shorter than the first.
        /// </summary>
        public void WriteResultToCsvFile(string writeFileLocation, List<string> headings, List<List<double>> calArray)
        {
            using StreamWriter measurements = new StreamWriter(writeFileLocation);

            string line = "";

            int cols = 0;
            while (cols < headings.Count)
            {
                line = line + headings[cols] + ",";
                cols++;
            }
            measurements.WriteLine(line);

            // number of points per frequency step is the size of the first value array
            int numDataPoints = calArray[0].Count;
            int numFreqs = calArray.Count;

            int row = 0;
            while (row < numFreqs)
            {
                line = "";
                cols = 0;
                while (cols < numDataPoints)
                {
                    line = line + calArray[row][cols] + ",";
                    cols++;
                }
                measurements.WriteLine(line);
                row++;
            }
            measurements.Close();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Reset test status
            Status = PrimaryOutcome.Incomplete;

            // attach current working directory to file names
            string resultFileLocation = ConfigurationService.WorkingDirectory + mResultFileLocation;
            string xCalFileLocation = ConfigurationService.WorkingDirectory + mXCalFileLocation;

            // These starting limits are replaced at every frequency before any point is checked.
            double DefaultLoSpec = -0.3;
            double DefaultHiSpec = 0.3;

            // This read sits outside the try block, so a missing or unreadable reference file
            // throws out of UserRun instead of setting Error.
            mXCalValues = ReadXCalFromCsv(xCalFileLocation, mHiXCalPower);

            bool testPassed = true;

            try
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, String.Format("{0,10} {1,10} {2,10} {3,10} ", "Freq(MHz)", "Setting(dBm)", "Meas(dBm)", "Err dB"));

                List<string> headings = new List<string>();
                List<List<double>> calArray = new List<List<double>>();

                headings.Add("Freq(MHz)");
                headings.Add("LL");
                headings.Add("UL");
                // Math.Abs keeps a negative step walking downward. The row cells and the
                // measurements use the same loop shape, so the column count stays aligned with
                // these headings.
                for (int i = mUpperPower_mdB; i >= mLowestPowerLevel_mdB; i -= Math.Abs(mPowerStep_mdB))
                {
                    headings.Add(i / 1000.0 + " dBm");
                }

                int pnts = 0;
                int freqstep = -1;
                // freq / 1000 is integer division, so frequencies are set and reported in whole
                // MHz: 59000 kHz becomes 59.
                for (int freq = mStartFreq_kHz; freq <= mStopFreq_kHz; freq += mFreqStep_kHz)
                {
                    freqstep++;
                    pnts = 0;
                        // Each row is pre-filled with the frequency, two limit cells and one zero
                        // per power level, so an abort partway through still leaves a full-width
                        // row.
                        calArray.Add(new List<double>());
                        calArray[freqstep].Add(freq / 1000);
                        calArray[freqstep].Add(0);
                        calArray[freqstep].Add(0);

                    for (int power = mUpperPower_mdB; power >= mLowestPowerLevel_mdB; power -= Math.Abs(mPowerStep_mdB))
                    {
                        calArray[freqstep].Add(0);
                    }

                    mSource.Frequency_MHz = freq / 1000;
                    mAnalyzer.Frequency_MHz = freq / 1000;

                    // At 59 MHz FreqIsInBand is false, giving limits of -2 to 2 dB. At 400 MHz it
                    // is true, giving -0.5 to 0.5 dB.
                    if (!FreqIsInBand(freq / 1000))  // if frequency is not in band, try to pass at +/- 2 dBm, otherwise +/- 0.5dBm
                    {
                        DefaultHiSpec = 2;
                        DefaultLoSpec = -2;
                    }
                    else
                    {
                        DefaultHiSpec = 0.5;
                        DefaultLoSpec = -0.5;
                    }
                    // Powers run from highest to lowest, and makeAnalyzerMeasurement relies on
                    // that order: the high reference level sets the correction, and the low
                    // reference level re-derives it before weaker levels are measured.
                    for (int power = mUpperPower_mdB; power >= mLowestPowerLevel_mdB && !AbortRequested; power -= Math.Abs(mPowerStep_mdB))
                    {
                        mSource.Amplitude_dBm = power / 1000.0;
                        // pnts is 1 for the first level, so its error lands at index 3, after the
                        // frequency and the two limits.
                        pnts = pnts + 1;

                       double measuredPower = Math.Round(makeAnalyzerMeasurement(freqstep, (double)power / 1000), 3);
                       double powererror = Math.Round(measuredPower - ((double)power / 1000), 3);

                        // -70 is the transition point
                        if (power < -70000)
                       {
                            // Below -70 dBm the attenuator latch states are logged at high
                            // verbosity.
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.High, string.Format("ATT5 = {0}, ATT6 = {1}, ATT3x = {2}", Dut.ReadLatch("Source RfioControl-ATT5"), Dut.ReadLatch("Source RfioControl-ATT6"), Dut.ReadLatch("Source RfAtten-ATT3X")));
                       }

                        calArray[freqstep][1] = DefaultLoSpec;
                        calArray[freqstep][2] = DefaultHiSpec;
                        calArray[freqstep][pnts + 2] = powererror;

                        string testDetail = string.Format("TxLevelAccuracy;{0}MHz;{1}dBm", freq / 1000, power / 1000.0);
                        bool pass;

                        pass = MiscUtils.CheckLimits(powererror, DefaultLoSpec, DefaultHiSpec);
                        StatusService.UpdateConditionStatus(this, testDetail, powererror, DefaultHiSpec, DefaultLoSpec, pass ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);

                        // the test only passes if every point has passed
                        testPassed = testPassed && pass;

                        this.PauseService.Check(this);
                    }
                }

                try
                {
                    // A write failure is logged and makes the outcome Failed rather than Error.
                    WriteResultToCsvFile(resultFileLocation, headings, calArray);

                }
                catch
                {
                   LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Error, "Problem when writing to CSV file.  Make sure it is accessible");
                   testPassed = false;
                }
            }
            catch
            {
                // Any other exception during the sweep sets Error, and the check below keeps it
                // instead of overwriting it with Passed or Failed.
                Status = PrimaryOutcome.Error;
            }
            if (Status != PrimaryOutcome.Error)
            {
                if (testPassed) { Status = PrimaryOutcome.Passed; } else { Status = PrimaryOutcome.Failed; }
            }
            return Status;

        }

        // very simple check because TxLevelAcc does not have same high frequency band as the other Rf parts
        private bool FreqIsInBand(double frequency)
        {
            // Band edges are inclusive and in MHz: 380 and 490 are in band, 495 is not.
            if ((frequency >= 380 && frequency <= 490) || (frequency >= 695 && frequency <= 920) || (frequency >= 1100 && frequency <= 1325) || (frequency >= 1425 && frequency <= 1485) || (frequency >= 1620 && frequency <= 2030) || (frequency >= 2300 && frequency <= 2700) || (frequency >= 3400 && frequency <= 3800) || (frequency >= 4900 && frequency <= 6000))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the corrected analyzer reading in dBm for the expected power, by one of three
        /// paths. At the high reference level it derives mXcalCorrection so the result equals the
        /// file value. At the low reference level it returns a corrected reading, then re-measures
        /// at 0 dB attenuation to derive a new correction. Every other level applies the current
        /// correction.
        /// </summary>
        private double makeAnalyzerMeasurement(int freqIndex, double expectedPower_dBm)
        {
            int msec = 0; // delay time in milliseconds after changing Source output level before pausing for measurement

            //0 = -60/-20 dBm
            //1 = -85 dBm
            //2 = -105 dBm
            //3 = -120 dBm
            //4 = -121 to -125 dBm
            int range = 999;

            // Boundary values fall to the lower range: -60 gives 1, -85 gives 2, -105 gives 3 and
            // exactly -120 gives 4. Anything below -120 stays at 999, which no settings case
            // matches.
            if (expectedPower_dBm > -60)
            {
                range = 0;
            }
            else if (expectedPower_dBm > -85)
            {
                range = 1;
            }
            else if (expectedPower_dBm > -105)
            {
                range = 2;
            }
            else if (expectedPower_dBm > -120)
            {
                range = 3;
            }
            else if (expectedPower_dBm == -120)
            {
                range = 4;
            }


                // if expected range is the xCalRange, set SA attenutation to 10 dB and do not  apply level correction
                if (mHiXCalPower == expectedPower_dBm)
                {
                    mPreviousRange = 0;
                    mAnalyzer.ReferenceLevel_dBm = 0;  // make sure mAnalyzer.Attenuation value can be set, since max power is lower than current attenuation level
                    mAnalyzer.Attenuation = mHiXCalAtten;
                    mAnalyzer.ReferenceLevel_dBm = 0; //no correction in this case.
                    mAnalyzer.DigIfBw_kHz = 3;
                    mAnalyzer.MeasTime_ms = 1;
                    mAnalyzer.NumAverages = 1;
                    MiscUtils.sleep(msec);

                    mDut.OperationComplete();
                    mAnalyzer.InitiateMeasurement();

                    double xCalMeas = mAnalyzer.MeanPower_dBm;
                    // With a reading of -19.8 and a file value of -19.6, the correction is -0.2
                    // and the returned value is -19.6, the file value itself.
                    mXcalCorrection = xCalMeas - mXCalValues[freqIndex];  

                    return xCalMeas - mXcalCorrection;
                }
                else if (expectedPower_dBm == mLoXCalPower)
                {
                    mPreviousRange = 1;
                    MiscUtils.sleep(msec);

                    mDut.OperationComplete();
                    mAnalyzer.InitiateMeasurement();

                    // The correction set at the high reference level still applies here.
                    double result = mAnalyzer.MeanPower_dBm - mXcalCorrection;

                    mAnalyzer.Attenuation = 0; // set SA attenuation to 0 to re-measure xCal point to value gotten from Power Meter
                    mAnalyzer.ReferenceLevel_dBm = -50;
                    mAnalyzer.DigIfBw_kHz = 3;
                    mAnalyzer.MeasTime_ms = 10;
                    MiscUtils.sleep(msec);

                    mAnalyzer.InitiateMeasurement();
                    // The new correction is the 0 dB attenuation reading minus the corrected
                    // result, so weaker levels measured later at that attenuation are referenced
                    // to the reading taken just above.
                    mXcalCorrection = mAnalyzer.MeanPower_dBm - result;  // get offset to apply to subsequent measurements
                    
                    return result;
                }
                else // other power levels apply correction and perform measurement as appropriate
                {                    

                    // Only ranges 2 and 3 record themselves in mPreviousRange. Ranges 0, 1 and 4
                    // leave it unchanged, so their settings are re-applied on every call while it
                    // differs.
                    if (range != mPreviousRange)
                    {
                        // Test setup and expected result is different for each range
                        switch (range)
                        {
                            case 0:
                                mAnalyzer.NumAverages = 1;
                                
                                break;
                            case 1:
                                
                                break;
                            case 2:
                                mAnalyzer.DigIfBw_kHz = 0.5;
                                mAnalyzer.MeasTime_ms = 10;
                                mPreviousRange = 2;
                                break;
                            case 3:
                                mAnalyzer.DigIfBw_kHz = 0.1;
                                mAnalyzer.MeasTime_ms = 500;
                                mPreviousRange = 3;
                                break;
                            case 4:
                                mAnalyzer.NumAverages = 3;
                                
                                break;
                        }
                    }
                    MiscUtils.sleep(msec);

                    mDut.OperationComplete();
                    mAnalyzer.InitiateMeasurement();

                    return mAnalyzer.MeanPower_dBm - mXcalCorrection; // any result not at xCal point should have level correction applied
                }
        }
    }
}
