/*
 * Runs a receiver alignment on the instrument under test, or a verification of the alignment
 * already stored when Verify is set. UserAssemble names the embedded tables, and UserSetup reads
 * them: limits, frequency/band pairs, the ordered datapoint list, cal file IDs and gain-state
 * calculations. It then resets the instrument and picks a source level plan. UserRun walks the
 * datapoints in order and dispatches on each Measurement string. Calibrate steps sweep every
 * frequency and fill Cal_data and SNR_data by gain state, calculate steps derive gain states as
 * signed sums of measured ones, and write/store steps push Cal_data into the instrument's cal
 * files. UserCleanup turns back on the corrections that UserSetup switched off.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.StandardConnections;
using Agilent.CalTest.Common.TestSetSupport;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.CalTest.M9430xCalibration.Utilities;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    /// <summary>
    /// Registers the class with the test framework as an operation on an independent unit under
    /// test, with recover-and-restart as its recovery type.
    /// </summary>
    [CalTestAlgorithm(200, "Receiver factory alignment", OperationTypeEnum.IndependentUUT, OperationRecoverTypeEnum.RecoverAndRestart)]
    [DesignerCategory("Code")]
    public class RxFactoryAlign : M9430xCalibrationBase
    {
        #region Public Members

        /// <summary>
        /// Both constructors do no work of their own; collections and file names are filled later
        /// by UserAssemble and UserSetup.
        /// </summary>
        public RxFactoryAlign(IContainer container)
            : base(container)
        {
        }

        public RxFactoryAlign()
        {
        }

        /// <summary>
        /// When true, UserRun skips every step that initializes, writes or stores cal data, and
        /// skips '*' gain states. Setup also turns flatness and temperature compensation on and
        /// leaves the receiver band unlocked, so readings include the stored corrections.
        /// </summary>
        [Category("User Defined")]
        [Browsable(true)]
        [Description("Perform verify instead of calibration")]
        public bool Verify
        {
            get { return mVerify; }
            set { mVerify = value; }
        }

        /// <summary>
        /// Read only when Verify is true. True keeps the LOOPBACK2 path and the source plan based
        /// on maximum source power; false switches to LOOPBACK1 and uses VerifySourceLevel as the
        /// source amplitude.
        /// </summary>
        [Browsable(true)]
        [Category("User Defined")]
        [Description("Use limiting amp path instead of loopback bypass path during verify")]
        public bool VerifyLimitingAmp
        {
            get { return mVerifyLimitingAmp; }
            set { mVerifyLimitingAmp = value; }
        }

        /// <summary>
        /// Becomes mCompressionAmpl_dBm only when Verify is true and VerifyLimitingAmp is false. It
        /// then sets the source amplitude of the first sweep, unless RunCompTest replaces it with a
        /// searched level.
        /// </summary>
        [Browsable(true)]
        [Category("User Defined")]
        [Description("Source power setting for verify when using loopback bypass path")]
        public int VerifySourceLevel
        {
            get { return mVerifySourceLevel; }
            set { mVerifySourceLevel = value; }
        }

        /// <summary>
        /// UserSetup overwrites this from Dut.RfioHwRev before any use: true when the revision is
        /// zero or below (apart from -999, which aborts setup).
        /// </summary>
        public bool Proto1HW
        {
            get { return mProto1HW; }
            set { mProto1HW = value; }
        }

        /// <summary>
        /// When true, the first calibrate sweep searches each frequency for the compression point
        /// and sources 5 dB above it. When false, every frequency uses the fixed
        /// mCompressionAmpl_dBm.
        /// </summary>
        [Description("Run compression test during first frequency sweep")]
        [Browsable(true)]
        [Category("User Defined")]
        public bool RunCompTest
        {
            get { return mRunCompTest; }
            set { mRunCompTest = value; }
        }

        /// <summary>
        /// When true, UserRun writes Cal_data to a timestamped CSV after the datapoint loop, even
        /// after an abort, and this flag also gates the SNR export.
        /// </summary>
        [Description("Export cal data to xml")]
        [Browsable(true)]
        [Category("User Defined")]
        public bool ExportCalData
        {
            get { return mExportCalData; }
            set { mExportCalData = value; }
        }

        /// <summary>
        /// Takes effect in two places: FindMeasSNR logs each peak-to-mean and SNR value, and
        /// UserRun writes per-gain-state SNR XML files, but only when ExportCalData is also true.
        /// </summary>
        [Browsable(true)]
        [Category("User Defined")]
        [Description("Export cal data to xml")]
        public bool PrintSNR
        {
            get { return mPrintSNR; }
            set { mPrintSNR = value; }
        }

        /// <summary>
        /// Must run before UserSetup, because the CSV readers use the resource names and column
        /// lists set here. Each resource name is the executing assembly's name plus ".csv." plus
        /// the file name; for an assembly named "X", the calcs table resolves to
        /// "X.csv.B2RXAlignCalcs.csv".
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();

            //CSV file information
            EmbeddedCSVPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".csv.";
            CalcsCSVPath = EmbeddedCSVPath + "B2RXAlignCalcs.csv";
            CalFileIDsCSVPath = EmbeddedCSVPath + "B2RXAlignCalFileIDs.csv";
            DatapointsCSVPath = EmbeddedCSVPath + "B2RXAlignDatapointsMaster.csv";
            FreqIndexCSVPath = EmbeddedCSVPath + "B2RXAlignFreqIndex.csv";
            LimitsCSVPath = EmbeddedCSVPath + "B2RXAlignLimits.csv";
            DatapointsCSVColumn = "Factory Alignment";
            // Header order sets the index order of Cal_file_IDs: index 0 is the factory column.
            // WriteCalData logs CalFileIDXmlAlignTag at the same index, so the two lists must keep
            // matching length and order.
            CalFileIDsCSVColumnHeaders.Clear();
            CalFileIDsCSVColumnHeaders.Add("Factory Alignment ID");
            CalFileIDsCSVColumnHeaders.Add("User Full Alignment ID"); //not used by this cal/verify, but still defined in the CSV
            CalFileIDsCSVColumnHeaders.Add("User Fast Alignment ID"); //not used by this cal/verify, but still defined in the CSV

            //XML file information
            CalFileIDXmlFileName = "B2RXAlignCalFileIDs";
            CalcXmlFileName = "B2RXAlignCalcs";
            DatapointXmlFileName = "B2RXFactoryAlignDatapoints";
            // Parallels CalFileIDsCSVColumnHeaders entry for entry; ReadCalFileIDXML builds one
            // dictionary per tag in this order.
            CalFileIDXmlAlignTag.Clear();
            CalFileIDXmlAlignTag.Add("FactoryAlign");
            CalFileIDXmlAlignTag.Add("UserFullAlign"); //not used by this cal/verify, but still defined in the XML
            CalFileIDXmlAlignTag.Add("UserFastAlign"); //not used by this cal/verify, but still defined in the XML

            //Used for update of info table
            CalInfoTableRow.Clear();
            CalInfoTableRow.Add(6);
            CalInfoTableRow.Add(13);
            CalInfoTableRow.Add(14);

            //turn off the use of the delta E column in the limits CSV
            useDeltaE = false;
        }

        /// <summary>
        /// DUTisB2_2 must be decided before ReadEmbeddedCSVs, because the limits and
        /// frequency-index readers pick their column names from it. The driver references must be
        /// set before SetupDefaultDutState, which drives the source and analyzer. Cal_data and
        /// SNR_data are rebuilt on every setup, so results from a previous run are dropped.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            Cal_data = new Dictionary<string, List<RXAlignCalPoint>>();
            SNR_data = new Dictionary<string, List<RXAlignCalPoint>>();

            //rev check for multi revision alignment support: limits CSV, freq index CSV
            if (Dut.BoardHwRev(137) > 2)
            {
                // Boards above revision 2 take the B2.2 columns in the CSVs; the XML tags chosen
                // here are read only by the XML readers.
                DUTisB2_2 = true;
                FreqIndexXmlTag = "B2.2Release_FreqIndex";
                LimitsXmlTag = "B2.2Release_Limits";
            }
            else
            {
                DUTisB2_2 = false;
                FreqIndexXmlTag = "B2OrigRelease_FreqIndex";
                LimitsXmlTag = "B2OrigRelease_Limits";
            }

            // Any missing resource, missing column or badly formatted number in the tables throws
            // here and aborts setup before the instrument is touched.
            ReadEmbeddedCSVs();

            // Cached so later steps can set frequency, amplitude and measurement state without
            // repeated Dut lookups.
            mSource = Dut.Source;
            mAnalyzer = Dut.Analyzer;

            //DUT reset
            Dut.UnlockLatch("ALL");
            // Writes 1 to the transceiver reset latch after unlocking all latches, then unlocks
            // that latch again; the same sequence appears at the end of UserCleanup.
            Dut.WriteLatch("Receiver ResetTransceiver", 1);
            Dut.UnlockLatch("Receiver ResetTransceiver");
            //Initialize the ABUS since the ABUS may be compromised by abort
            Dut.InitializeAbus();
            // Resets the instrument again and applies the path, compensation and analyzer defaults
            // that depend on Verify.
            SetupDefaultDutState();

            //Determine Proto vs. HW1.0+ state
            if (Dut.RfioHwRev == -999)
            {
                // -999 is the revision value this method rejects, with the board-header message
                // below.
                throw new Exception("Invalid RFIO HW revision.  Please check RFIO board headers to make sure they are correct.");
            }
            else if (Dut.RfioHwRev > 0)
            {
                // Any revision above 0 counts as production hardware; 0 and other negative values
                // count as prototype.
                mProto1HW = false;
            }
            else
            {
                mProto1HW = true;
            }

            //Determine mInternalAlignment and mCompressionAmpl_dBm
            if (!mVerify || mVerifyLimitingAmp)
            {
                // The first element of the source amplitude base cal array decides the source
                // level plan. Above 5 dBm gives 15 dBm (prototype -5); otherwise it gives -5 dBm
                // (prototype -25). In every case prototype hardware sits 20 dB lower. For example,
                // 8 dBm on production hardware gives 15.
                mMaxSrcPower_dBm = Dut.GetCalArray("Source_AMPLITUDE_BASE")[0];
                if (mMaxSrcPower_dBm > 5)
                {
                    mInternalAlignment = true;
                    if (mProto1HW)
                    {
                        mCompressionAmpl_dBm = -5;
                    }
                    else
                    {
                        mCompressionAmpl_dBm = 15;
                    }
                }
                else
                {
                    mInternalAlignment = false;
                    if (mProto1HW)
                    {
                        mCompressionAmpl_dBm = -25;
                    }
                    else
                    {
                        mCompressionAmpl_dBm = -5;
                    }
                }
            }
            else
            {
                // Loopback-bypass verify skips the branch above, so mMaxSrcPower_dBm stays 0.
                // Compression-test limits then become 5 and -30.
                mCompressionAmpl_dBm = mVerifySourceLevel;
            }

            // These three receiver latches and the two Tx corrections stay off for the whole run;
            // UserCleanup turns shift-IF, IF slope correction and both Tx corrections back on.
            Dut.WriteLatch("Receiver_UseShiftIF", 0);
            Dut.WriteLatch("Receiver UseIFResponse2Offset", 0);
            Dut.WriteLatch("Receiver UseIfSlopeCorrection", 0);
            Dut.UseTxTemperatureCorrection = false;
            Dut.UseTxIfCompCorrection = false;
        }

        /// <summary>
        /// Restores automatic gain-state selection, compensation and Tx path settings, then unlocks
        /// the band before the final reset. OperationComplete after the reset latch write makes the
        /// reset finish before the latch is unlocked and the instrument is reset.
        /// </summary>
        protected override void UserCleanup()
        {
            Dut.WriteLatch("Receiver_UseShiftIF", 1);
            Dut.WriteLatch("Receiver UseIfSlopeCorrection", 1);
            Dut.UseTxTemperatureCorrection = true;
            Dut.UseTxIfCompCorrection = true;

            Dut.FEGainStateAutoMode = true;
            // The Tx path goes to "OFF" first and then to "1".
            Dut.RfPathSettingTx = "OFF";
            Dut.RfPathSettingTx = "1";
            Dut.RxFlatnessComp = true;
            Dut.RxTempComp = true;

            Dut.UnlockRxFrequencyBand();

            //DUT reset so rx path correctly gets cleaned up
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Receiver ResetTransceiver", 1);
            Dut.OperationComplete();
            Dut.UnlockLatch("Receiver ResetTransceiver");
            Dut.Reset();
        }

        /// <summary>
        /// Status starts as Passed and each step reports through UpdateStatus. Datapoints run
        /// strictly in table order, so a table must measure every gain state that a CALCULATE row
        /// references before that row, and must zero or calculate a state before writing it.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Passed;

            // Marks the next calibrate sweep as the one that picks source powers.
            // ExecuteCalDatapoint clears the flag afterwards, and later sweeps reuse Source_powers
            // by frequency position.
            mFirstCalFlag = true;
            bool success = false;
            double value;

            // One progress step per datapoint, whatever the number of frequencies a datapoint
            // sweeps.
            SetProgressBarTotalSteps(Datapoints.Count);
            if (mVerify) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HighlightsOnly, "Running Verify instead of Cal.");


            foreach (RXAlignDatapoint DP in Datapoints)
            {
                switch (DP.Measurement)
                {
                    case "CALIBRATE":
                        // A '*' in the gain state marks states that verify skips, as the comment
                        // below says; in calibration they are measured like any other.
                        if (mVerify && DP.FeGainState.Contains('*'))
                        {
                            //skip ignore gain states when verifying, since they aren't used when reading source cal
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HighlightsOnly, "Skipping verify on state: " + DP.FeGainState);
                            break;
                        }
                        else
                        {   //cal gain state
                            ExecuteCalDatapoint(DP);
                            break;
                        }
                    case "CALCULATE":
                        if (!mVerify)
                        {
                            // Records success as 1.0 or 0.0 against the row's limits, so a row
                            // whose limits bracket 1 passes only when the calculation succeeds.
                            success = CalculateGainState(DP.FeGainState);
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString(), Convert.ToDouble(success), DP.ResultUnits, DP.UpperLimit, DP.LowerLimit, DP.FieldsString());
                        }
                        break;
                    // Replaces any list for this gain state with zero values at every frequency,
                    // keeping FreqIndex order, so a later WRITE CAL DATA writes zeros unless a
                    // CALCULATE step replaces them first.
                    case "ZERO GAIN STATE":
                        //zero out all of the data in preparation for the calculated signals (during cal only)
                        if (!mVerify)
                        {
                            Cal_data[DP.FeGainState] = new List<RXAlignCalPoint>();
                            for (int i = 0; i < FreqIndex.Count; i++)
                            {
                                RXAlignCalPoint newDatum = new RXAlignCalPoint(BandIndex[i], FreqIndex[i], 0);
                                Cal_data[DP.FeGainState].Add(newDatum);
                            }
                            success = true;
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString(), Convert.ToDouble(success), DP.ResultUnits, DP.UpperLimit, DP.LowerLimit, DP.FieldsString());
                        }
                        break;
                    // WriteCalData reads Cal_data for this gain state only if some cal file ID
                    // column lists it, so writing a state that was never measured or zeroed throws
                    // only in that case.
                    case "WRITE CAL DATA":
                        if (!mVerify)
                        {
                            success = WriteCalData(DP.FeGainState);
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString(), Convert.ToDouble(success), DP.ResultUnits, DP.UpperLimit, DP.LowerLimit, DP.FieldsString());
                        }
                        break;
                    // Stores every cal file column, then sends the default-data command only if no
                    // instrument errors appear.
                    case "STORE CAL DATA":
                        if (!mVerify)
                        {
                            success = StoreCalData();
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString(), Convert.ToDouble(success), DP.ResultUnits, DP.UpperLimit, DP.LowerLimit, DP.FieldsString());
                        }
                        break;
                    // Calls InitCalArray for every cal file ID in every column, including the user
                    // alignment columns that no WRITE step targets.
                    case "INIT CAL DATA":
                        if (!mVerify)
                        {
                            success = InitCalData();
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString(), Convert.ToDouble(success), DP.ResultUnits, DP.UpperLimit, DP.LowerLimit, DP.FieldsString());
                        }
                        break;
                    // Runs in both calibration and verify, and locks the band at every frequency
                    // even in verify. The reported value is the returned source amplitude, checked
                    // against the maximum source power +5 and -30; with 8 dBm max the limits are
                    // 13 and -22. The step's own status is always set to true.
                    case "COMPRESSION TEST":
                        if (Dut.FEGainState != DP.FeGainState) Dut.FEGainState = DP.FeGainState; //switch to current gain state, if necessary
                        for (int freqIndex = 0; freqIndex < FreqIndex.Count; freqIndex++)
                        {
                            Dut.LockRxFrequencyBand(BandIndex[freqIndex]);
                            mAnalyzer.Frequency_MHz = FreqIndex[freqIndex];
                            mSource.Frequency_MHz = FreqIndex[freqIndex];
                            value = FindLimitingAmpCompressionPoint();
                            success = true;
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString()+ ";" + FreqIndex[freqIndex], value, "dB", mMaxSrcPower_dBm + 5, mMaxSrcPower_dBm - 30);
                        }
                        break;
                    // Reads the receiver temperature from the ABUS and checks it against the row
                    // limits; start_temp is kept for the delta and for the stored average.
                    case "START TEMP":
                        value = Dut.ReadAbus("Receiver_DC_A_TEMP", 1);
                        success = compareDatumToLimits(value, DP.UpperLimit, DP.LowerLimit);
                        UpdateStatus(success);
                        UpdateTestResult(DP.ConditionString(), value, "C", DP.UpperLimit, DP.LowerLimit);

                        start_temp = value;

                        break;
                    // Uses start_temp from an earlier START TEMP row; with 40.0 at start and 42.5
                    // now, 2.5 is checked against the row limits. end_temp is reused when the
                    // calibration time and temperature are stored.
                    case "ALIGN TEMP DELTA":
                        end_temp = Dut.ReadAbus("Receiver_DC_A_TEMP", 1);
                        value = end_temp - start_temp;
                        success = compareDatumToLimits(value, DP.UpperLimit, DP.LowerLimit);
                        UpdateStatus(success);
                        UpdateTestResult(DP.ConditionString(), value, "C", DP.UpperLimit, DP.LowerLimit);

                        break;
                    // Only the error check made after the writes decides the result; the first
                    // check's return value is not used.
                    case "STORE CAL TIME AND TEMP":
                        if (!mVerify)
                        {
                            M9430xCalUtils.CheckInstErrors(Dut);

                            //store date
                            string dateStr = Dut.GenerateDateOfCalString();
                            foreach (int infoTableRow in CalInfoTableRow)
                            {
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Writing RX cal info table row #: " + infoTableRow.ToString());
                                int writeOffset = 2 * infoTableRow;
                                double avgTemp = (start_temp + end_temp) / 2.0;
                                Dut.WriteCal<int>(Convert.ToInt32(CalInfoTableID), writeOffset, avgTemp);
                                writeOffset += 1;
                                Dut.WriteCal<int>(Convert.ToInt32(CalInfoTableID), writeOffset, Convert.ToDouble(dateStr));
                            }

                            //PASS/FAIL output
                            if (M9430xCalUtils.CheckInstErrors(Dut))
                            {
                                value = 0;
                                success = false;
                            }
                            else
                            {
                                value = 1;
                                success = true;
                            }
                            UpdateStatus(success);
                            UpdateTestResult(DP.ConditionString(), value, "P/F", DP.UpperLimit, DP.LowerLimit);
                        }
                        break;
                    // An unknown Measurement string is logged and skipped, but it still advances
                    // the progress bar.
                    default:
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.All, "Warning: Found invalid datapoint. Please fix driving data.");
                        break;
                }

                IncrementProgress();

                // Checked once per datapoint, after its work finishes; ExecuteCalDatapoint also
                // checks AbortRequested between frequencies.
                if (AbortRequested || ExitFlag)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HighlightsOnly | LogVerbosityEnum.Errors, "Abort requested by user. Exiting");
                    UpdateStatus(false);
                    break;
                }
            }

            // Runs after the loop even when it ended early, so a partial Cal_data can be exported.
            if (mExportCalData)
            {
                WriteAllCalDataToCSV();
                if (mPrintSNR)
                {
                    WriteAllSNRDataToXML();
                }
            }
            return Status;
        }

        #endregion

        #region Private Members

        //written in constructor
        protected List<RXAlignDatapoint> Datapoints = null;
        /// <summary>
        /// FreqIndex (MHz) and BandIndex are parallel: index i in one matches index i in the other.
        /// Every sweep walks them together, and Source_powers is indexed by the same position.
        /// </summary>
        protected List<double> FreqIndex;
        protected List<int> BandIndex;
        protected string DatapointXmlFileName;
        protected string CalFileIDXmlFileName;
        protected string CalcXmlFileName;

        //written in cal loop
        protected List<double> Source_powers = new List<double>();

        //written in Read Cal XML
        protected string XmlFilePath = "";
        /// <summary>
        /// One dictionary per cal file column, in CalFileIDsCSVColumnHeaders order, mapping FE gain
        /// state text to cal file ID text.
        /// </summary>
        protected List<Dictionary<string, string>> Cal_file_IDs = null;
        /// <summary>
        /// Per gain state, one RXAlignCalPoint per frequency. Values are measured, zero-filled or
        /// calculated, and the list order follows FreqIndex.
        /// </summary>
        protected Dictionary<string, List<RXAlignCalPoint>> Cal_data = null;
        /// <summary>
        /// Same layout as Cal_data but holding the SNR estimate from FindMeasSNR. It is filled only
        /// by calibrate sweeps and exported only when ExportCalData and PrintSNR are both true.
        /// </summary>
        protected Dictionary<string, List<RXAlignCalPoint>> SNR_data = null;
        /// <summary>
        /// Maps a target gain state to the signed terms whose Cal_data is summed to produce it.
        /// CalculateGainState removes cancelling pairs from these lists in place.
        /// </summary>
        protected Dictionary<string, List<RXAlignCalcTerm>> Calculated_states = null;
        protected List<string> CalFileIDXmlAlignTag = new List<string>();
        private string LimitXMLName = "B2RXAlignLimits";

        //constructed UserSetup
        protected List<int> CalInfoTableRow = new List<int>();
        /// <summary>
        /// Cal file ID of the info table that the time and temperature step writes into.
        /// </summary>
        private string CalInfoTableID = "6000";

        //user flags
        private bool ExitFlag = false; //used to break out when ExecuteCalDatapoint fails

        //limits/deltaE
        private Dictionary<string, List<double>> Limit_FreqLists;
        /// <summary>
        /// Upper, lower and delta-E lists are keyed by gain state and parallel to Limit_FreqLists,
        /// which FindLimits assumes ascends.
        /// </summary>
        private Dictionary<string, List<double>> Limit_UpperLimits;
        private Dictionary<string, List<double>> Limit_LowerLimits;
        private Dictionary<string, List<double>> Limit_DeltaEs;
        protected bool useDeltaE;

        //other values that don't fit elsewhere
        private double start_temp; //starting temperature for temp update
        private double end_temp; //ending temperature for temp update
        /// <summary>
        /// Set only in calibration or limiting-amp verify; otherwise it stays 0.
        /// </summary>
        private double mMaxSrcPower_dBm;
        /// <summary>
        /// Source amplitude for the first sweep when RunCompTest is off.
        /// </summary>
        private double mCompressionAmpl_dBm;
        private bool mInternalAlignment;
        //default receiver state
        private int Current_Band;

        private bool mProto1HW;

        //driver references
        private IObtSource mSource;
        private IIqWaveformAnalyzer mAnalyzer;

        //verify
        private bool mVerify = false;
        private bool mVerifyLimitingAmp = true;
        /// <summary>
        /// Default -20 dBm for loopback-bypass verify.
        /// </summary>
        private int mVerifySourceLevel = -20;

        //first frequency flag
        protected bool mFirstCalFlag;
        private bool mRunCompTest = false;

        private bool mExportCalData = false;
        private bool mPrintSNR = false;

        protected List<string> CalFileIDsCSVColumnHeaders = new List<string>();
        /// <summary>
        /// XML root tags chosen by board revision in UserSetup.
        /// </summary>
        private string FreqIndexXmlTag; //changes based on HW rev.
        private string LimitsXmlTag; //changes based on HW rev.
        //intermediate variables, to make things simpler?
        private string EmbeddedCSVPath;
        private string CalcsCSVPath;
        private string CalFileIDsCSVPath;
        private string DatapointsCSVPath;
        private string FreqIndexCSVPath;
        private string LimitsCSVPath;

        protected string DatapointsCSVColumn;

        /// <summary>
        /// Set in UserSetup before the tables are read; selects the "B2.2 " prefixed CSV columns.
        /// </summary>
        bool DUTisB2_2 = false;

        #endregion

        #region CSV/XML

        /// <summary>
        /// Each reader replaces its own collection, and none reads another's output, so the order
        /// here does not matter. An exception from any one stops the rest.
        /// </summary>
        private void ReadEmbeddedCSVs()
        {
            ReadLimitsCSV();
            ReadFreqIndexCSV();
            ReadDatapointsCSV();
            ReadCalFileIDsCSV();
            ReadCalculationsCSV();
        }

        /// <summary>
        /// Each CSV row holds one gain state with semicolon-separated lists that pair up by
        /// position; frequencies "100;1000" with upper limits "5;8" give 5 at 100 MHz and 8 at 1000
        /// MHz. The limit and delta-E lists need at least as many entries as the frequency list,
        /// and extra entries are ignored. A repeated gain state throws from Dictionary.Add.
        /// </summary>
        private void ReadLimitsCSV()
        {
            //Establish column names
            string freqListColName;
            string upperLimitListColName;
            string lowerLimitListColName;
            string deltaEListColName;
            if (!DUTisB2_2)
            {
                freqListColName = "Frequency List";
                upperLimitListColName = "Upper Limits";
                lowerLimitListColName = "Lower Limits";
                deltaEListColName = "Delta E";
            }
            else
            {
                freqListColName = "B2.2 Frequency List";
                upperLimitListColName = "B2.2 Upper Limits";
                lowerLimitListColName = "B2.2 Lower Limits";
                deltaEListColName = "B2.2 Delta E";
            }

            // Read Limits CSV
            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream(this.LimitsCSVPath));
            List<Dictionary<string, string>> Limits = M9430xUtils.ReadGenericCsvDatapoints(sr);
            sr.Close();

            Limit_FreqLists = new Dictionary<string, List<double>>();
            Limit_LowerLimits = new Dictionary<string, List<double>>();
            Limit_UpperLimits = new Dictionary<string, List<double>>();
            Limit_DeltaEs = new Dictionary<string, List<double>>();

            for (int i = 0; i < Limits.Count; i++)
            {
                string gainState = Limits[i]["FE Gain State"];
                string freqListStr = Limits[i][freqListColName];
                string upperLimitListStr = Limits[i][upperLimitListColName];
                string lowerLimitListStr = Limits[i][lowerLimitListColName];
                string deltaEListStr = Limits[i][deltaEListColName];

                string[] freqList = freqListStr.Split(';');
                string[] upperLimitList = upperLimitListStr.Split(';');
                string[] lowerLimitList = lowerLimitListStr.Split(';');
                string[] deltaEList = deltaEListStr.Split(';');
                Limit_FreqLists.Add(gainState, new List<double>());
                Limit_UpperLimits.Add(gainState, new List<double>());
                Limit_LowerLimits.Add(gainState, new List<double>());
                Limit_DeltaEs.Add(gainState, new List<double>());
                for (int j = 0; j < freqList.Length; j++)
                {
                    Limit_FreqLists[gainState].Add(Convert.ToDouble(freqList[j]));
                    Limit_UpperLimits[gainState].Add(Convert.ToDouble(upperLimitList[j]));
                    Limit_LowerLimits[gainState].Add(Convert.ToDouble(lowerLimitList[j]));
                    Limit_DeltaEs[gainState].Add(Convert.ToDouble(deltaEList[j]));
                }
            }
        }

        /// <summary>
        /// Keeps only rows whose use column is exactly "1", in file order. That order becomes the
        /// sweep order for every datapoint and the row order of Cal_data.
        /// </summary>
        private void ReadFreqIndexCSV()
        {
            string freqColName, hwBandColName, useFreqColName;
            if (!DUTisB2_2)
            {
                freqColName = "Frequency (MHz)";
                hwBandColName = "HW Band";
                useFreqColName = "Use Freq";
            }
            else
            {
                freqColName = "B2.2 Frequency (MHz)";
                hwBandColName = "B2.2 HW Band";
                useFreqColName = "B2.2 Use Freq";
            }

            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream(this.FreqIndexCSVPath));
            List<Dictionary<string, string>> csvData = M9430xUtils.ReadGenericCsvDatapoints(sr);
            sr.Close();

            this.BandIndex = new List<int>();
            this.FreqIndex = new List<double>();

            for (int i = 0; i < csvData.Count; i++)
            {
                if (csvData[i][useFreqColName] == "1")
                {
                    this.BandIndex.Add(int.Parse(csvData[i][hwBandColName]));
                    this.FreqIndex.Add(double.Parse(csvData[i][freqColName]));
                }
            }
        }

        /// <summary>
        /// Rows are kept when the DatapointsCSVColumn column is exactly "1", and their file order
        /// becomes the execution order in UserRun. Limits must parse as doubles or setup fails.
        /// </summary>
        private void ReadDatapointsCSV()
        {
            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream(this.DatapointsCSVPath));
            List<Dictionary<string, string>> csvData = M9430xUtils.ReadGenericCsvDatapoints(sr);
            sr.Close();

            Datapoints = new List<RXAlignDatapoint>();

            for (int i = 0; i < csvData.Count; i++)
            {
                if (csvData[i][this.DatapointsCSVColumn] == "1")
                {
                    RXAlignDatapoint dp = new RXAlignDatapoint();
                    dp.Measurement = csvData[i]["Measurement"];
                    dp.FeGainState = csvData[i]["FE Gain State"];
                    dp.UpperLimit = double.Parse(csvData[i]["Upper Limit"]);
                    dp.LowerLimit = double.Parse(csvData[i]["Lower Limit"]);
                    dp.ResultUnits = csvData[i]["Units"];
                    Datapoints.Add(dp);
                }
            }
        }

        /// <summary>
        /// Builds one dictionary per header column and skips "0" entries. A gain state row with
        /// "7001" in the factory column and "0" elsewhere adds only "-40"→"7001"-style pairs to
        /// index 0. A gain state repeated with a non-zero ID in the same column throws.
        /// </summary>
        private void ReadCalFileIDsCSV()
        {
            // Read CSV
            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream(this.CalFileIDsCSVPath));
            List<Dictionary<string, string>> csvData = M9430xUtils.ReadGenericCsvDatapoints(sr);
            sr.Close();

            Cal_file_IDs = new List<Dictionary<string, string>>();
            for (int i = 0; i < CalFileIDsCSVColumnHeaders.Count; i++)
            {
                Cal_file_IDs.Add(new Dictionary<string, string>());
                for (int j = 0; j < csvData.Count; j++)
                {
                    if (csvData[j][CalFileIDsCSVColumnHeaders[i]] != "0")
                    {
                        Cal_file_IDs[i].Add(csvData[j]["FE Gain State"], csvData[j][CalFileIDsCSVColumnHeaders[i]]);
                    }
                }
            }
        }

        /// <summary>
        /// Rows with the same FE Gain State gather into one term list in file order. Target T with
        /// rows (+, A) and (-, B) gives T = A - B at each frequency.
        /// </summary>
        private void ReadCalculationsCSV()
        {
            // Read CSV
            StreamReader sr = new StreamReader(this.GetType().Assembly.GetManifestResourceStream(this.CalcsCSVPath));
            List<Dictionary<string, string>> csvData = M9430xUtils.ReadGenericCsvDatapoints(sr);
            sr.Close();

            Calculated_states = new Dictionary<string, List<RXAlignCalcTerm>>();
            for (int i = 0; i < csvData.Count; i++)
            {
                string state = csvData[i]["FE Gain State"];
                if (!Calculated_states.ContainsKey(state))
                {
                    Calculated_states.Add(state, new List<RXAlignCalcTerm>());
                }
                RXAlignCalcTerm term = new RXAlignCalcTerm();
                term.Sign = csvData[i]["Sign"];
                term.State = csvData[i]["State"];
                Calculated_states[state].Add(term);
            }
        }

        /// <summary>
        /// Reads the same five tables from XML files under XmlFilePath instead of embedded CSVs.
        /// Each reader opens, parses and closes its own file.
        /// </summary>
        private void ReadXMLFiles()
        {
            ReadDatapointXML();
            ReadCalFileIDXML();
            ReadCalculationsXML();
            ReadFreqIndexXML();
            ReadLimitsXML();
        }

        /// <summary>
        /// Searches forward to the revision's limits element. Each GainStateLimits child must give
        /// FEGainState, then FreqList, UpperLimitList, LowerLimitList and DeltaEList in that order,
        /// because ReadStartElement with a name throws XmlException on any other element. Unknown
        /// siblings are skipped one node at a time.
        /// </summary>
        private void ReadLimitsXML()
        {
            Limit_FreqLists = new Dictionary<string, List<double>>();
            Limit_LowerLimits = new Dictionary<string, List<double>>();
            Limit_UpperLimits = new Dictionary<string, List<double>>();
            Limit_DeltaEs = new Dictionary<string, List<double>>();
            bool success = true;

            // Read XML data
            FileStream inputFileStream = File.Open(XmlFilePath + LimitXMLName + ".xml", System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            XmlReaderSettings inputXMLSettings = new XmlReaderSettings();
            inputXMLSettings.IgnoreWhitespace = true;
            XmlReader inputXMLReader = XmlReader.Create(inputFileStream, inputXMLSettings);
            // A newly created reader sits before the first node, so ReadToFollowing does the
            // search for the root tag.
            if (inputXMLReader.LocalName != LimitsXmlTag)
            {
                success = inputXMLReader.ReadToFollowing(LimitsXmlTag);
            }
            if (success)
            {
                inputXMLReader.ReadStartElement();
                while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                {
                    if (inputXMLReader.LocalName == "GainStateLimits")
                    {

                        inputXMLReader.ReadStartElement();
                        string gainState = inputXMLReader.ReadElementString("FEGainState");
                        Limit_FreqLists.Add(gainState, new List<double>());
                        Limit_LowerLimits.Add(gainState, new List<double>());
                        Limit_UpperLimits.Add(gainState, new List<double>());
                        Limit_DeltaEs.Add(gainState, new List<double>());

                        inputXMLReader.ReadStartElement("FreqList");
                        while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                        {
                            if (inputXMLReader.LocalName == "Frequency")
                                Limit_FreqLists[gainState].Add(Convert.ToDouble(inputXMLReader.ReadElementString("Frequency")));
                            else
                                inputXMLReader.Read();
                        }
                        inputXMLReader.ReadEndElement();

                        inputXMLReader.ReadStartElement("UpperLimitList");
                        while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                        {
                            if (inputXMLReader.LocalName == "UpperLimit")
                                Limit_UpperLimits[gainState].Add(Convert.ToDouble(inputXMLReader.ReadElementString("UpperLimit")));
                            else
                                inputXMLReader.Read();
                        }
                        inputXMLReader.ReadEndElement();

                        inputXMLReader.ReadStartElement("LowerLimitList");
                        while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                        {
                            if (inputXMLReader.LocalName == "LowerLimit")
                                Limit_LowerLimits[gainState].Add(Convert.ToDouble(inputXMLReader.ReadElementString("LowerLimit")));
                            else
                                inputXMLReader.Read();
                        }
                        inputXMLReader.ReadEndElement();

                        inputXMLReader.ReadStartElement("DeltaEList");
                        while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                        {
                            if (inputXMLReader.LocalName == "DeltaE")
                                Limit_DeltaEs[gainState].Add(Convert.ToDouble(inputXMLReader.ReadElementString("DeltaE")));
                            else
                                inputXMLReader.Read();
                        }
                        inputXMLReader.ReadEndElement();

                        inputXMLReader.ReadEndElement();
                    }
                    else
                    {
                        inputXMLReader.Read();
                    }
                }
            }
            else
            {
                throw new Exception("Unable to find root XML element: " + LimitsXmlTag);
            }
            inputXMLReader.Close();
            inputFileStream.Close();
        }

        /// <summary>
        /// Frequencies are stored in Hz and divided by 1e6, so 1500000000 becomes 1500 MHz. The
        /// loop stops at the first end element it meets outside a pair, which is the end of the
        /// root element.
        /// </summary>
        private void ReadFreqIndexXML()
        {
            bool success = true;

            // Read XML data
            FileStream inputFileStream = File.Open(XmlFilePath + "B2RXAlignFreqIndex.xml", System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            XmlReaderSettings inputXMLSettings = new XmlReaderSettings();
            inputXMLSettings.IgnoreWhitespace = true;
            XmlReader inputXMLReader = XmlReader.Create(inputFileStream, inputXMLSettings);
            if (inputXMLReader.LocalName != FreqIndexXmlTag)
            {
                success = inputXMLReader.ReadToFollowing(FreqIndexXmlTag);
            }

            // Initialize class frequency list and band list class variables
            FreqIndex = new List<double>();
            BandIndex = new List<int>();

            // isolate and store frequency and band pairs from the xml file
            if (success)
            {
                while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                {
                    if (inputXMLReader.LocalName == "FreqBandPair")
                    {
                        inputXMLReader.ReadStartElement();
                        long freqHz = System.Int64.Parse(inputXMLReader.ReadElementString("Frequency"));
                        FreqIndex.Add(Convert.ToDouble(freqHz) / 1000000);
                        BandIndex.Add(System.Int32.Parse(inputXMLReader.ReadElementString("Band")));
                        inputXMLReader.ReadEndElement();
                    }
                    else
                    {
                        inputXMLReader.Read();
                    }
                }
            }
            else
            {
                throw new Exception("Unable to find root XML element: " + FreqIndexXmlTag);
            }
            inputXMLReader.Close();
            inputFileStream.Close();
        }

        /// <summary>
        /// The root element must share its name with DatapointXmlFileName; its children are parsed
        /// by ReadXmlList into the list that UserRun walks.
        /// </summary>
        private void ReadDatapointXML()
        {
            bool success = true;

            // Read XML data
            FileStream inputFileStream = File.Open(XmlFilePath + DatapointXmlFileName + ".xml", System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            XmlReaderSettings inputXMLSettings = new XmlReaderSettings();
            inputXMLSettings.IgnoreWhitespace = true;
            XmlReader inputXMLReader = XmlReader.Create(inputFileStream, inputXMLSettings);
            if (inputXMLReader.LocalName != DatapointXmlFileName)
            {
                success = inputXMLReader.ReadToFollowing(DatapointXmlFileName);
            }

            if (success)
            {
                inputXMLReader.ReadStartElement();
                Datapoints = M9430xUtils.ReadXmlList<RXAlignDatapoint>(inputXMLReader);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Read " + Datapoints.Count + " datapoints from XML file.");
            }
            else
            {
                throw new Exception("Unable to find root XML element: " + DatapointXmlFileName);
            }
            inputXMLReader.Close();
            inputFileStream.Close();
        }

        /// <summary>
        /// The file is reopened for each tag because ReadToFollowing only moves forward, so the
        /// tags can appear in any order. A repeated gain state overwrites the earlier ID instead of
        /// throwing as the CSV reader does.
        /// </summary>
        private void ReadCalFileIDXML()
        {
            Cal_file_IDs = new List<Dictionary<string, string>>();
            for (int i = 0; i < CalFileIDXmlAlignTag.Count; i++)
            {
                Cal_file_IDs.Add(new Dictionary<string, string>());
                bool success = true;

                // Read XML data
                FileStream inputFileStream = File.Open(XmlFilePath + CalFileIDXmlFileName + ".xml", System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlReaderSettings inputXMLSettings = new XmlReaderSettings();
                inputXMLSettings.IgnoreWhitespace = true;
                XmlReader inputXMLReader = XmlReader.Create(inputFileStream, inputXMLSettings);
                if (inputXMLReader.LocalName != CalFileIDXmlAlignTag[i])
                {
                    success = inputXMLReader.ReadToFollowing(CalFileIDXmlAlignTag[i]);
                }
                if (success)
                {
                    inputXMLReader.ReadStartElement();
                    while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                    {
                        inputXMLReader.ReadStartElement("GainStateIDPair");
                        string gainState = inputXMLReader.ReadElementString("FEGainState");
                        string calFileID = inputXMLReader.ReadElementString("CalFileID");
                        Cal_file_IDs[i][gainState] = calFileID;
                        inputXMLReader.ReadEndElement();
                    }
                }
                else
                {
                    throw new Exception("Unable to find root XML element: " + CalFileIDXmlAlignTag[i]);
                }
                inputXMLReader.Close();
                inputFileStream.Close();
            }
        }

        /// <summary>
        /// Each GainStateCalculation must start with FEGainState followed by its term list; a
        /// repeated gain state replaces the earlier terms.
        /// </summary>
        private void ReadCalculationsXML()
        {
            Calculated_states = new Dictionary<string, List<RXAlignCalcTerm>>();
            bool success = true;

            // Read XML data
            FileStream inputFileStream = File.Open(XmlFilePath + CalcXmlFileName + ".xml", System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            XmlReaderSettings inputXMLSettings = new XmlReaderSettings();
            inputXMLSettings.IgnoreWhitespace = true;
            XmlReader inputXMLReader = XmlReader.Create(inputFileStream, inputXMLSettings);
            if (inputXMLReader.LocalName != "B2RXAlignCalculations")
            {
                success = inputXMLReader.ReadToFollowing("B2RXAlignCalculations");
            }
            if (success)
            {
                inputXMLReader.ReadStartElement();
                while (inputXMLReader.NodeType != XmlNodeType.EndElement)
                {
                    inputXMLReader.ReadStartElement("GainStateCalculation");
                    string gainState = inputXMLReader.ReadElementString("FEGainState");
                    Calculated_states[gainState] = M9430xUtils.ReadXmlList<RXAlignCalcTerm>(inputXMLReader);
                    inputXMLReader.ReadEndElement();
                }
            }
            else
            {
                throw new Exception("Unable to find root XML element: B2RXAlignCalculations");
            }
            inputXMLReader.Close();
            inputFileStream.Close();
        }
        #endregion

        /// <summary>
        /// Calibration and limiting-amp verify use LOOPBACK2, and loopback-bypass verify uses
        /// LOOPBACK1. Calibration turns flatness and temperature compensation off and verify turns
        /// them on. The source ends on at -50 dBm and 1000 MHz until the first sweep changes it.
        /// </summary>
        private void SetupDefaultDutState()
        {
            Dut.UnlockLatch("ALL");
            Dut.Reset();
            SetupDefaultIQAnalyzerSettings();
            if (!mVerify || mVerifyLimitingAmp)
            {
                Dut.RfPathSettingTx = "LOOPBACK2";
            }
            else
            {
                Dut.RfPathSettingTx = "LOOPBACK1";
            }
            if (!mVerify)
            {
                Dut.RxFlatnessComp = false;
                Dut.RxTempComp = false;
            }
            else
            {
                Dut.RxFlatnessComp = true;
                Dut.RxTempComp = true;
            }
            mSource.Amplitude_dBm = -50;
            mSource.Frequency_MHz = 1000;
            mSource.RFState = true;
        }

        /// <summary>
        /// Turns automatic gain-state mode off and starts at "-40", so ExecuteCalDatapoint can
        /// force each state. Calibration locks band 0 and records it in Current_Band, so the sweep
        /// relocks only on a band change. The final OperationComplete waits for all these settings
        /// to apply.
        /// </summary>
        private void SetupDefaultIQAnalyzerSettings()
        {   // Reset the state of the analyzer
            mAnalyzer.ModePreset();
            // Digital Conditioning
            mAnalyzer.IfPath = "B40M";
            Dut.FEGainStateAutoMode = false;
            Dut.FEGainState = "-40";
            mAnalyzer.DigIfBw_kHz = 10;
            mAnalyzer.AveragingOn = false;
            mAnalyzer.AdcDitherAuto = false;
            mAnalyzer.AdcDitherState = false;
            mAnalyzer.Frequency_MHz = 1000;
            if (!mVerify)
            {
                Dut.LockRxFrequencyBand(0);
                Current_Band = 0;
            }
            else
            {   //don't lock the band for verify measurements
                Dut.UnlockRxFrequencyBand();
            }
            mAnalyzer.MeasTime_ms = 5;
            mAnalyzer.TrigCont = false;
            mAnalyzer.AutoAlign = "OFF";
            Dut.OperationComplete();
        }

        /// <summary>
        /// Sweeps every frequency at the datapoint's gain state. At each point it sets the source,
        /// measures mean power and SNR, appends both, and checks the power against interpolated
        /// limits. The frequency must be set before the gain state, as the comment below explains.
        /// </summary>
        private void ExecuteCalDatapoint(RXAlignDatapoint datapoint)
        {   // Make sure gain state is properly set
            mSource.Frequency_MHz = 76;
            mSource.Frequency_MHz = 77;

            if (Dut.FEGainState != datapoint.FeGainState) Dut.FEGainState = datapoint.FeGainState;

            int intGainState;
            // Longer measurement times for lower integer gain states: "-44" or below gets 1000 ms,
            // "-40" gets 500 ms and "-30" gets 50 ms. "-20" and above, and non-integer states such
            // as "-10*", keep whatever time the previous datapoint or setup (5 ms) left.
            if (Int32.TryParse(datapoint.FeGainState, out intGainState))
            {   //If gain state can be converted to an int, use SNR minimization algorithm
                if (intGainState <= -44)
                {
                    mAnalyzer.MeasTime_ms = 1000;
                }
                else if (intGainState < -36)
                {
                    mAnalyzer.MeasTime_ms = 500;
                }
                else if (intGainState < -20)
                {
                    mAnalyzer.MeasTime_ms = 50;
                }
            }

            // Lists are created on first use and then appended, so calibrating the same gain state
            // twice doubles its list. CalculateGainState then rejects it for a length mismatch.
            if (!Cal_data.ContainsKey(datapoint.FeGainState)) Cal_data[datapoint.FeGainState] = new List<RXAlignCalPoint>();
            if (!SNR_data.ContainsKey(datapoint.FeGainState)) SNR_data[datapoint.FeGainState] = new List<RXAlignCalPoint>();

            double powerMeas;
            double srcPower;
            for (int i = 0; i < FreqIndex.Count; i++)
            {   //only lock receiver if not in verify mode
                // In verify the band stays unlocked from setup, so only calibration relocks, and
                // only when the band changes from Current_Band.
                if (!mVerify && !(BandIndex[i] == Current_Band))
                {
                    Dut.LockRxFrequencyBand(BandIndex[i]);
                    Current_Band = BandIndex[i];
                }

                mAnalyzer.Frequency_MHz = FreqIndex[i];
                mSource.Frequency_MHz = FreqIndex[i];


                // Source power has to be set in every datapoint to prevent problems with 
                //     the ganged fundamental and harmonic attens.  The source freq should
                //     be changed before the gain state to avoid jumping gain states at
                //     frequencies where the gain state boundaryies are different.
                if (mFirstCalFlag)
                {
                    // The first sweep fixes one source level per frequency position. A compression
                    // point found at -2 dBm gives a 3 dBm source. Later datapoints reuse
                    // Source_powers[i], so FreqIndex must not change between datapoints.
                    if (RunCompTest)
                    {
                        double srcAmp = FindLimitingAmpCompressionPoint();
                        srcPower = srcAmp + 5;
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Using source level of: " + srcPower);
                    }
                    else
                    {
                        srcPower = mCompressionAmpl_dBm;
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "User chose not to run compression test.  Setting source level to " + srcPower);
                    }
                    mSource.Amplitude_dBm = srcPower;
                    Source_powers.Add(srcPower);
                }
                else
                {
                    mSource.Amplitude_dBm = Source_powers[i];
                }
                Dut.OperationComplete();

                double UpperLimit, LowerLimit;
                // Throws if the gain state has no limits entry or the interpolation fails, which
                // stops the run at this datapoint.
                FindLimits(datapoint.FeGainState, FreqIndex[i], out UpperLimit, out LowerLimit);

                // The condition gains band and frequency, and the field names gain matching names,
                // so UpdateTestResult pairs them by position after splitting on ';'.
                string condition = datapoint.ConditionString() + ";" + BandIndex[i].ToString() + ";" + FreqIndex[i].ToString();
                string fieldNameString = datapoint.FieldsString() + ";HWBand;Frequency(MHz)";
                powerMeas = ReadDUTPower();
                // Reads the peak-to-mean of the measurement ReadDUTPower just ran, so it must
                // follow that call.
                double powerSNR = FindMeasSNR();
                RXAlignCalPoint newSNRdatum = new RXAlignCalPoint(BandIndex[i], FreqIndex[i], powerSNR);
                SNR_data[datapoint.FeGainState].Add(newSNRdatum);
                RXAlignCalPoint newDatum = new RXAlignCalPoint(BandIndex[i], FreqIndex[i], powerMeas);
                Cal_data[datapoint.FeGainState].Add(newDatum);
                if (compareDatumToLimits(powerMeas, UpperLimit, LowerLimit))
                {
                    UpdateStatus(true);
                }
                else
                {
                    UpdateStatus(false);
                }
                UpdateTestResult(condition, powerMeas, datapoint.ResultUnits, UpperLimit, LowerLimit, fieldNameString);
                // An abort leaves this gain state's lists shorter than FreqIndex, and the
                // first-sweep flag is still cleared after the loop.
                if (AbortRequested)
                {
                    break;
                }
            }//end of frequency loop
            mFirstCalFlag = false;
        }

        /// <summary>
        /// First checks that every term's state has as many points as the first term's state. It
        /// then drops terms that cancel (the same state with opposite signs) and sums the rest by
        /// sign at each frequency. With +A = -30.2 and -B = -40.1 at one point, the result is 9.9.
        /// A missing state throws KeyNotFoundException. If every term cancels, an empty list is
        /// stored.
        /// </summary>
        private bool CalculateGainState(string GainState)
        {
            bool success = true;

            // Check to make sure that calculation terms are paired off correctly
            List<RXAlignCalcTerm> removeTerm = new List<RXAlignCalcTerm>();
            // Each cancelling pair is collected twice, once from each side. The extra Remove calls
            // find nothing and have no effect.
            foreach (RXAlignCalcTerm term1 in Calculated_states[GainState])
            {
                if (Cal_data[term1.State].Count != Cal_data[Calculated_states[GainState][0].State].Count)
                {
                    success = false;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HighlightsOnly | LogVerbosityEnum.Errors,
                        "Error calculating gain state: cal data for calculation terms do not match.");
                    break;
                }

                foreach (RXAlignCalcTerm term2 in Calculated_states[GainState])
                {
                    if (term1.State == term2.State && term1.Sign != term2.Sign)
                    {
                        removeTerm.Add(term1);
                        removeTerm.Add(term2);
                    }
                }
            }

            // Calculate gain state cal data
            if (success)
            {
                foreach (RXAlignCalcTerm term in removeTerm)
                {
                    Calculated_states[GainState].Remove(term);
                }

                List<RXAlignCalPoint> sumCalData = new List<RXAlignCalPoint>();
                foreach (RXAlignCalcTerm term in Calculated_states[GainState])
                {
                    for (int i = 0; i < Cal_data[term.State].Count; i++)
                    {
                        // The first surviving term creates the points; later terms must have
                        // exactly equal band and frequency at the same index, or the calculation
                        // fails without changing Cal_data.
                        if (i >= sumCalData.Count) sumCalData.Add(new RXAlignCalPoint(Cal_data[term.State][i].HWBand, Cal_data[term.State][i].Freq_MHz, 0));
                        if (sumCalData[i].Freq_MHz == Cal_data[term.State][i].Freq_MHz && sumCalData[i].HWBand == Cal_data[term.State][i].HWBand)
                        {
                            if (term.Sign == "+")
                                sumCalData[i].CalValue += Cal_data[term.State][i].CalValue;
                            else
                                sumCalData[i].CalValue -= Cal_data[term.State][i].CalValue;
                        }
                        else
                        {
                            success = false;
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HighlightsOnly | LogVerbosityEnum.Errors,
                                "Error calculating gain state cal data: Freq/Band mismatch.");
                            break;
                        }
                    }
                    if (!success)
                    {
                        break;
                    }
                }
                if (success)
                {   // Set calculated gain value cal data
                    Cal_data[GainState] = sumCalData;
                }
            }

            return success;
        }

        /// <summary>
        /// Raises the source from -60 dBm in 5 dB steps, and in 1 dB steps after any rise under 4.5
        /// dB. It stops at 20 dBm or after six rises in a row under 0.1 dB. If readings flatten at
        /// the step to -3 and stay flat through 2 dBm, the count reaches zero there and 2 is
        /// returned. The source is left at the returned amplitude.
        /// </summary>
        private double FindLimitingAmpCompressionPoint()
        {
            double currAmp = -60;
            double step = 5;
            double meas;
            double delta;
            double low_comp_delta_threshold = 4.5;
            bool in_compression = false;
            int reverse_count = 5;

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Attempting to find limiting amp compression point.\n");

            mSource.Amplitude_dBm = currAmp;
            meas = ReadDUTPower();
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Curr Amp(dBm); Curr Meas; Prev Meas; Delta\n");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, string.Format("{0}\t{1}\t{2}\t{3}", currAmp, meas, "N/A", "N/A"));
            do
            {
                currAmp += step;
                mSource.Amplitude_dBm = currAmp;
                double prevMeas = meas;
                meas = ReadDUTPower();
                delta = meas - prevMeas;
                string condition = string.Format("{0}\t{1}\t{2}\t{3}", currAmp, meas, prevMeas, delta);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, condition);
                // A falling reading (below -0.1 dB) or a rise above twice the step just taken
                // throws, ending the run.
                if (delta < -0.1 || delta > 2 * step) throw new Exception("Compression test aborted due to erratic source levels. Source may need to be re-calibrated.");
                if (delta < low_comp_delta_threshold) step = 1;
                // The count drops before this step's delta is checked, and any step of 0.1 dB or
                // more resets it to 5, so all six steps must be flat.
                if (in_compression) reverse_count--;
                if (delta < .1)
                {
                    in_compression = true;
                }
                else
                {
                    in_compression = false;
                    reverse_count = 5;
                }
            } // 20dBm is max input level of instrument
            while (currAmp < 20 && reverse_count > 0);

            return currAmp;
        }

        /// <summary>
        /// The first error check clears nothing the result depends on; only the check after every
        /// InitCalArray call decides the return value.
        /// </summary>
        private bool InitCalData()
        {
            M9430xCalUtils.CheckInstErrors(this.Dut);

            for (int i = 0; i < Cal_file_IDs.Count; i++)
            {
                foreach (KeyValuePair<string, string> pair in Cal_file_IDs[i])
                {
                    Dut.InitCalArray(Convert.ToInt32(pair.Value));
                    Dut.OperationComplete();
                }
            }

            if (M9430xCalUtils.CheckInstErrors(Dut))
                return false;

            return true;
        }

        /// <summary>
        /// Uses each column's "32*" entry as the cal file to store, so every column's dictionary
        /// must contain that key or KeyNotFoundException is thrown. The default-data command is
        /// sent only when the store left no instrument errors.
        /// </summary>
        private bool StoreCalData()
        {
            M9430xCalUtils.CheckInstErrors(Dut);

            for (int i = 0; i < Cal_file_IDs.Count; i++)
            {
                Dut.StoreCal<int>(Convert.ToInt32(Cal_file_IDs[i]["32*"]));
                Dut.OperationComplete(600000);
            }

            if (M9430xCalUtils.CheckInstErrors(Dut))
                return false;

            Dut.WriteDevice("CAL:DATA:DEF");
            Dut.OperationComplete(120000);

            return true;
        }

        /// <summary>
        /// Writes the gain state to every column whose dictionary lists it. Each point takes three
        /// words: band, frequency in Hz and value. Point 2 at 1500 MHz in band 3 writes 3,
        /// 1500000000 and its value to offsets 6, 7 and 8.
        /// </summary>
        private bool WriteCalData(string GainState)
        {
            M9430xCalUtils.CheckInstErrors(Dut);

            int writeOffset;

            for (int i = 0; i < Cal_file_IDs.Count; i++)
            {
                if (Cal_file_IDs[i].ContainsKey(GainState))
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Writing " + CalFileIDXmlAlignTag[i] + " cal file for gain state " + GainState);
                    int calFile = Convert.ToInt32(Cal_file_IDs[i][GainState]);
                    for (int j = 0; j < Cal_data[GainState].Count; j++)
                    {
                        long cvtFreq = Convert.ToInt64(Cal_data[GainState][j].Freq_MHz * 1000000);
                        writeOffset = 3 * j;
                        Dut.WriteCal<int>(calFile, writeOffset, Convert.ToDouble(Cal_data[GainState][j].HWBand));
                        writeOffset++;
                        Dut.WriteCal<int>(calFile, writeOffset, Convert.ToDouble(cvtFreq));
                        writeOffset++;
                        Dut.WriteCal<int>(calFile, writeOffset, Cal_data[GainState][j].CalValue);
                    }
                    Dut.OperationComplete();
                }
            }

            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a measurement, waits for the instrument to finish, then returns mean power in dBm
        /// at the current analyzer settings.
        /// </summary>
        private double ReadDUTPower()
        {
            mAnalyzer.InitiateMeasurement();
            Dut.OperationComplete();
            return (mAnalyzer.MeanPower_dBm);
        }

        //SNR formula from http://www.tetragenics.com/ratioconversionmatrix.html
        //The theoretical peak to mean for a sinusoidal signal is 3 dB, but the calculated p/m value doesn't match the theoretical
        private double FindMeasSNR()
        {
            // The peak-to-mean in dB is scaled by its theoretical 3 dB and converted as in the
            // comment above. A reading of 3 dB gives -20·log10(1/8.69) - 3.01 ≈ 15.77 dB; 6 dB
            // gives about 9.75 dB, so doubling the ratio costs about 6 dB.
            double peakToMean_dB = mAnalyzer.PkToMeanPower_dB;
            double peakToMean = peakToMean_dB / 3;
            double SNR = -20 * Math.Log10(peakToMean / 8.69) - 3.01; //theoretical peakToMean = 3, yields 8.69 from conversion formula

            if (mPrintSNR)
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "The peak to mean ratio of the measurement is: " + peakToMean_dB + " and the SNR is: " + SNR);
            }

            return SNR;
        }

        /// <summary>
        /// Outside the frequency list the end values apply. Inside, limits are interpolated
        /// linearly between the bracketing points, which needs an ascending list: frequencies 100
        /// and 1000 with upper limits 5 and 8 give 5 + 450·3/900 = 6.5 at 550 MHz. With useDeltaE,
        /// delta-E widens both limits by the interpolated amount.
        /// </summary>
        private void FindLimits(string FEGainState, double Freq, out double UpperLimit, out double LowerLimit)
        {
            int ind = Limit_FreqLists[FEGainState].Count - 1;
            double tmpUpper = 999, tmpLower = -999, tmpDltE = 0;
            if (Freq <= Limit_FreqLists[FEGainState][0])
            {
                tmpUpper = Limit_UpperLimits[FEGainState][0];
                tmpLower = Limit_LowerLimits[FEGainState][0];
                tmpDltE = Limit_DeltaEs[FEGainState][0];
            }
            else if (Freq >= Limit_FreqLists[FEGainState][ind])
            {
                tmpUpper = Limit_UpperLimits[FEGainState][ind];
                tmpLower = Limit_LowerLimits[FEGainState][ind];
                tmpDltE = Limit_DeltaEs[FEGainState][ind];
            }
            else
            {
                for (int i = 1; i <= ind; i++)
                {
                    if (Freq == Limit_FreqLists[FEGainState][i])
                    {
                        tmpUpper = Limit_UpperLimits[FEGainState][i];
                        tmpLower = Limit_LowerLimits[FEGainState][i];
                        tmpDltE = Limit_DeltaEs[FEGainState][i];
                        break;
                    }
                    else if (Freq < Limit_FreqLists[FEGainState][i])
                    {
                        //change in upper per step
                        double delta = (Limit_UpperLimits[FEGainState][i] - Limit_UpperLimits[FEGainState][i - 1]) / (Limit_FreqLists[FEGainState][i] - Limit_FreqLists[FEGainState][i - 1]);
                        //y=m(x-x0)+y0
                        tmpUpper = delta * (Freq - Limit_FreqLists[FEGainState][i - 1]) + Limit_UpperLimits[FEGainState][i - 1];

                        //change in lower per step
                        delta = (Limit_LowerLimits[FEGainState][i] - Limit_LowerLimits[FEGainState][i - 1]) / (Limit_FreqLists[FEGainState][i] - Limit_FreqLists[FEGainState][i - 1]);
                        tmpLower = delta * (Freq - Limit_FreqLists[FEGainState][i - 1]) + Limit_LowerLimits[FEGainState][i - 1];

                        //change of deltaE per step
                        delta = (Limit_DeltaEs[FEGainState][i] - Limit_DeltaEs[FEGainState][i - 1]) / (Limit_FreqLists[FEGainState][i] - Limit_FreqLists[FEGainState][i - 1]);
                        tmpDltE = delta * (Freq - Limit_FreqLists[FEGainState][i - 1]) + Limit_DeltaEs[FEGainState][i - 1];

                        break;
                    }
                }
            }

            // 999 and -999 are the starting values, so a limit left at either one, even when the
            // table itself holds that value, triggers this exception.
            if (tmpUpper == 999 || tmpLower == -999)
            {
                throw new Exception("Limits not calculated correctly for gain state: " + FEGainState + " at frequency: " + Freq + ".  Please review code and limits.");
            }

            if (useDeltaE)
            {
                UpperLimit = tmpUpper + tmpDltE;
                LowerLimit = tmpLower - tmpDltE;
            }
            else
            {
                UpperLimit = tmpUpper;
                LowerLimit = tmpLower;
            }
        }

        /// <summary>
        /// Builds a simulated reading: random noise within ±0.1, plus the integer gain state, plus
        /// -30 for a '*' state, plus -0.0000025 per kHz. "-20*" at 1000000 kHz comes to about -20 -
        /// 30 - 2.5 = -52.5. A new Random is created on every call.
        /// </summary>
        private double FakeDUTPowerReading(string GainState, int Freq_kHz)
        {
            double retVal = 0;
            double freqCompSlope = -0.0000025;
            double GainOffset = 0;
            Random r = new Random();

            retVal += r.NextDouble();
            retVal = (retVal - 0.5) / 5.0;

            if (GainState.Contains("*"))
            {
                GainState = GainState.Substring(0, GainState.IndexOf("*"));
                GainOffset = -30;
            }

            int iGSValue = int.Parse(GainState);
            retVal += iGSValue;
            retVal += GainOffset;
            retVal += Freq_kHz * freqCompSlope;

            return retVal;
        }

        /// <summary>
        /// Reads each source attenuator latch, converts the raw value to dB for its attenuator and
        /// logs it. The logged name is the KeyValuePair text, which includes both the enum and the
        /// latch name.
        /// </summary>
        private void dumpSourceAttLatchesToLog()
        {
            double val;
            Dictionary<M9430xAttenuator, string> attMap = new Dictionary<M9430xAttenuator, string>() {
                                                                        {M9430xAttenuator.Att1, "Source RfAtten-ATT1"},
                                                                        {M9430xAttenuator.Att2, "Source RfAtten-ATT2" },
                                                                        {M9430xAttenuator.Att3X, "Source RfAtten-ATT3X" },
                                                                        {M9430xAttenuator.Att3, "Source RfAtten-ATT3" },
                                                                        {M9430xAttenuator.Att5, "Source RfioControl-ATT5" },
                                                                        {M9430xAttenuator.Att6, "Source RfioControl-ATT6" } };

            foreach (KeyValuePair<M9430xAttenuator, string> att in attMap)
            {
                val = Dut.AttenValue_dB(Convert.ToInt32(Dut.ReadLatch(att.Value)), att.Key);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Value of \"" + att + "\" is: " + val.ToString());
            }
        }

        /// <summary>
        /// Both limits are inclusive, so a value equal to either limit passes.
        /// </summary>
        private bool compareDatumToLimits(double datum, double UpperLimit, double LowerLimit)
        {
            if (datum <= UpperLimit && datum >= LowerLimit)
                return true;
            else
                return false;
        }

        /// <summary>
        /// A null field string falls back to the base five-argument result. Otherwise the condition
        /// and field strings are split on ';' and paired by index, so the field list must be at
        /// least as long. A condition ending in "(...)" is split into value and units: "1500(MHz)"
        /// gives "1500" with units "MHz".
        /// </summary>
        protected void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL, string fieldNameString)
        {
            if (fieldNameString == null)
            {
                base.UpdateTestResult(condition, value, valueUnits, uL, lL);
            }
            else
            {
                //craft conditions
                string unitPattern = @"(\(.*\)\Z)"; //only match at end of string
                ResultsService.Open(this, "TestPoint", "TestPoint", null);
                //field names are the same length and order as condition, so this simply iterates along both in parallel
                string[] conditionArray = condition.Split(';');
                string[] fieldArray = fieldNameString.Split(';');
                for (int i = 0; i < conditionArray.Length; i++)
                {
                    // The greedy pattern starts at the first '(' that reaches a closing ')' at the
                    // end, so "a(b)c(d)" yields "a" and the units "b)c(d".
                    Match unitMatch = Regex.Match(conditionArray[i], unitPattern);
                    if (unitMatch.Success) //matches units
                    {
                        string strippedCondition = conditionArray[i].Substring(0, unitMatch.Index);
                        string units = unitMatch.Value.Substring(1, unitMatch.Value.Length - 2);
                        ResultsService.AddValue(
                            this, fieldArray[i], strippedCondition, new PropertyKindAttribute(PropertyKinds.Condition),
                            new UnitsAttribute(units));
                    }
                    else
                    {
                        ResultsService.AddValue(
                        this, fieldArray[i], conditionArray[i], new PropertyKindAttribute(PropertyKinds.Condition));
                    }
                }
                //craft datum
                ResultsService.AddValue(this, "Datum", value, new PropertyKindAttribute(PropertyKinds.Value), new UnitsAttribute(valueUnits));
                //craft limits
                ResultsService.Open(this, "Limit", "Limit", null);
                ResultsService.AddValue(this, "UL", uL, valueUnits);
                ResultsService.AddValue(this, "LL", lL, valueUnits);

                ResultsService.Publish(this);
                // To Publish final Result
                ResultsService.Publish(this);
            }
        }

        /// <summary>
        /// Writes one XML file per gain state to the working directory, with '*' replaced by 's':
        /// "-10*" becomes "CalData_GainState_-10s.xml".
        /// </summary>
        private void WriteAllCalDataToXML()
        {
            string fileName;
            foreach (KeyValuePair<string, List<RXAlignCalPoint>> ent in Cal_data)
            {
                fileName = "CalData_GainState_" + ent.Key.Replace("*", "s") + ".xml";
                M9430xUtils.WriteXmlList<RXAlignCalPoint>(fileName, ent.Value);
            }
        }

        /// <summary>
        /// Same naming as the cal data export but with an "SNRData_" prefix, one file per entry in
        /// SNR_data.
        /// </summary>
        private void WriteAllSNRDataToXML()
        {
            string fileName;
            foreach (KeyValuePair<string, List<RXAlignCalPoint>> ent in SNR_data)
            {
                fileName = "SNRData_GainState_" + ent.Key.Replace("*", "s") + ".xml";
                M9430xUtils.WriteXmlList<RXAlignCalPoint>(fileName, ent.Value);
            }
        }

        /// <summary>
        /// One column per gain state in dictionary enumeration order, headed
        /// "Band,Frequency,-40,..." with values in "F4". Band and frequency come from the first
        /// gain state, so its list length sets the row count. Shorter columns get empty cells and
        /// rows past the first state's length are not written. The minute-level timestamp means a
        /// second export in the same minute overwrites the file.
        /// </summary>
        private void WriteAllCalDataToCSV()
        {
            string fileName = "RXAlignCalData_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Writing cal data to: " + fileName);
            using StreamWriter sw = new StreamWriter(fileName, false);
            List<List<double>> calValues = new List<List<double>>();
            List<string> gsKeys = new List<string>();
            List<double> freqColumn = new List<double>();
            List<int> bandColumn = new List<int>();
            foreach (KeyValuePair<string, List<RXAlignCalPoint>> gsCalData in Cal_data)
            {
                gsKeys.Add(gsCalData.Key);
                calValues.Add(new List<double>());
                int colIndex = calValues.Count - 1;
                for (int i = 0; i < gsCalData.Value.Count; i++)
                {
                    if (colIndex == 0)
                    {
                        freqColumn.Add(gsCalData.Value[i].Freq_MHz);
                        bandColumn.Add(gsCalData.Value[i].HWBand);
                    }
                    calValues[colIndex].Add(gsCalData.Value[i].CalValue);
                }
            }
            // Write header
            string line = "Band,Frequency";
            for (int i = 0; i < gsKeys.Count; i++)
            {
                line += "," + gsKeys[i];
            }
            sw.WriteLine(line);

            // Write one row at a time
            for (int frqIndex = 0; frqIndex < freqColumn.Count; frqIndex++)
            {
                line = bandColumn[frqIndex].ToString() + "," + freqColumn[frqIndex].ToString();
                for (int gsIndex = 0; gsIndex < gsKeys.Count; gsIndex++)
                {
                    line += "," + (frqIndex < calValues[gsIndex].Count ? calValues[gsIndex][frqIndex].ToString("F4") : "");
                }
                sw.WriteLine(line);
            }

            sw.Flush();
            sw.Close();
        }
    }
}
