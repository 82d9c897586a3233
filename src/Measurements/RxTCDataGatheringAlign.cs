/*
 * Gathers receiver loopback power data across front-end gain states and frequencies for
 * temperature compensation. Setup reads a list of frequency and band pairs from an XML file,
 * picking the section by board hardware revision, and puts the DUT into a loopback state. It also
 * picks a source level from the stored maximum source amplitude and the RFIO hardware revision.
 * The run sets each entry of Gain_States in turn, sweeps every frequency, and stores the
 * analyzer's mean power per gain state in Cal_data. Source levels chosen on the first gain state
 * are reused by index for the rest. Temperatures are logged before and after, the data is written
 * to a CSV, and cleanup restores the latches and resets the DUT.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework;
using Agilent.CalTest.ModuleCommon;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.Linq;
using mboRsa = Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using rsa = Agilent.Etms.MeasurementDrivers.Interfaces;
using System.ComponentModel;


namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [CalTestAlgorithm(203, "Receiver Temp Comp gata gathering alignment", OperationTypeEnum.ReadSyncCoupledOnline, OperationRecoverTypeEnum.RerunAlgorithm)]
    [DesignerCategory("Code")]
    public class RxTCDataGatheringAlign : M9430xCalibrationBase
    {

        #region Local Variables

        /// <summary>
        /// FreqIndex and BandIndex are parallel lists filled in the same order by ReadFreqIndexXML,
        /// so index ii of one pairs with index ii of the other when ExecuteCalDatapoint sweeps
        /// them.
        /// </summary>
        protected List<double> FreqIndex;
        protected List<int> BandIndex;

        protected string XmlFilePath;
        /// <summary>
        /// Chosen in UserSetup from the board hardware revision; names the XML element whose
        /// FreqBandPair children are read.
        /// </summary>
        private string FreqIndexXmlTag;
        /// <summary>
        /// Keyed by gain state string; each list holds one point per FreqIndex entry in sweep
        /// order, or fewer if an abort cut the sweep short.
        /// </summary>
        protected Dictionary<string, List<RXAlignCalPoint>> Cal_data;

        private double start_temp, end_temp;
        /// <summary>
        /// mCompressionAmpl_dBm is the source level applied to every frequency during the first
        /// gain state.
        /// </summary>
        private double mMaxSrcPower_dBm, mCompressionAmpl_dBm;
        private bool mInternalAlignment;
        /// <summary>
        /// Tracks the band last locked so LockRxFrequencyBand is only called when the band changes;
        /// SetupDefaultIQAnalyzerSettings resets it to 0 alongside LockRxFrequencyBand(0).
        /// </summary>
        int Current_Band;

        /// <summary>
        /// One source level per FreqIndex position, recorded during the first gain state and read
        /// back by index afterwards, so FreqIndex must not change between gain states.
        /// </summary>
        protected List<double> Source_powers = new List<double>();
        /// <summary>
        /// Order sets the run order and the progress step count; the first entry is the one that
        /// fixes source levels. Starred entries do not parse as integers, so ExecuteCalDatapoint
        /// leaves the measurement time unchanged for them.
        /// </summary>
        List<string> Gain_States = new List<string>()
        {
            "32*",
            "16*",  
            "30*",
            "28*",
            "26*",
            "24*",
            "22*",
            
            "16",
            "14",
            "12",
            "10",
            "8",
            "6",
            "4",
            "2",
            "0",
            "-2",
            "-4",
            "-6",
            "-8",
            "-10",
            "-12",
            "-14",
            "-16",
            "-18",
            "-20",
            "-22",
            "-24",
            "-26",
            "-28",
            "-30",
            "-32",
            "-34",
            "-36",
            "-38",
            "-40",
            "-42",
            "-44",
        };

        private bool mProto1HW;

        private IObtSource mSource;
        private IIqWaveformAnalyzer mAnalyzer;
        private bool ExitFlag = false;

        /// <summary>
        /// True only until the first gain state finishes; it decides whether source levels are
        /// chosen and recorded or reused.
        /// </summary>
        protected bool mFirstCalFlag;

        #endregion

        public RxTCDataGatheringAlign(System.ComponentModel.IContainer container) : base(container)
        {
        }

        public RxTCDataGatheringAlign() 
        {
        }

        /// <summary>
        /// UserSetup overwrites this from Dut.RfioHwRev, so a value set beforehand does not survive
        /// setup.
        /// </summary>
        public bool Proto1HW
        {
            get { return mProto1HW; }
            set { mProto1HW = value; }
        }


        #region User Setup/CleanUp/Run

        protected override void UserAssemble()
        {
            base.UserAssemble();
            XmlFilePath = ConfigurationService.WorkingDirectory + "\\csv\\";
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            Cal_data = new Dictionary<string, List<RXAlignCalPoint>>();

           


            if (Dut.BoardHwRev(137) > 2)
                FreqIndexXmlTag = "B2.2Release_FreqIndex";
            else
                FreqIndexXmlTag = "B2OrigRelease_FreqIndex";


            // Must follow the tag selection above, because ReadFreqIndexXML searches for
            // FreqIndexXmlTag.
            ReadFreqIndexXML();
            // The source and analyzer must be cached before SetupDefaultDutState, which drives
            // both.
            mSource = Dut.Source;
            mAnalyzer = Dut.Analyzer;
            Dut.UnlockLatch("ALL");
            SetupDefaultDutState();

            // get HW version
            if (Dut.RfioHwRev > 0)                
                mProto1HW = false;
            else
                mProto1HW = true;

            // Turned back to 1 in UserCleanup.
            Dut.WriteLatch("Receiver_UseShiftIF", 0);

            // get max power setting
            mMaxSrcPower_dBm = Dut.GetCalArray("Source_AMPLITUDE_BASE")[0];
            // Example: a base amplitude of 10 with RfioHwRev 1 gives 15 dBm, while 3 with
            // RfioHwRev 0 gives -25 dBm.
            if (mMaxSrcPower_dBm > 5)
            {
                mInternalAlignment = true;
                if (mProto1HW)
                    mCompressionAmpl_dBm = -5;
                else
                    mCompressionAmpl_dBm = 15;
            }
            else
            {
                mInternalAlignment = false;
                if (mProto1HW)
                    mCompressionAmpl_dBm = -25;
                else
                    mCompressionAmpl_dBm = -5;
            }


            // turn off RFIO calibration
            Dut.WriteLatch("Source UseRfResponseCorrection", 0);
        }

        /// <summary>
        /// Reverses UserSetup: both latches go back to 1, the band is unlocked, gain state returns
        /// to auto, and flatness compensation is re-enabled before the reset.
        /// </summary>
        protected override void UserCleanup()
        {
            Dut.WriteLatch("Receiver_UseShiftIF", 1);
            Dut.WriteLatch("Source UseRfResponseCorrection", 1);
            Dut.UnlockRxFrequencyBand();
            Dut.UnlockLatch("ALL");
            Dut.FEGainStateAutoMode = true;
            Dut.RfPathSettingTx = "OFF";
            Dut.RfPathSettingTx = "1";
            Dut.RxFlatnessComp = true;
            Dut.Reset();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Stays InconclusiveOnline unless UpdateStatus changes it; this method calls
            // UpdateStatus only on abort.
            Status = PrimaryOutcome.InconclusiveOnline;
 

            // Reset on every run so the first gain state chooses and records source levels.
            mFirstCalFlag = true;



            {
                // One progress step per gain state.
                SetProgressBarTotalSteps(Gain_States.Count);
                PrintTempsToLog();
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.verbose, "Gain State\tHW Band\tFrequency(MHz)\tResult");
                for (int ii = 0; ii < Gain_States.Count; ii++)
                {
                    // execute a point
                    ExecuteCalDatapoint(Gain_States[ii]);
                    // increment progress bar
                    IncrementProgress();

                    // Checked after each gain state completes. ExecuteCalDatapoint also stops its
                    // own sweep on abort, so the last column may be short. The temperatures and
                    // CSV below are still written with the data gathered so far.
                    if (AbortRequested || ExitFlag)
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.error, "Abort requested by user. Exiting");                        
                        UpdateStatus(false);
                        break;
                    }
                }
                PrintTempsToLog();
                WriteAllCalDataToCSV();
            }

            return Status;
        }

        #endregion

        #region Run Sub-Functions

        private void PrintTempsToLog()
        {
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.none, "Current Temperatures:");
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.none, "Sensor\tTemp");
            double val = Dut.ReadAbus("Receiver_DC_A_TEMP", 1, 1.0, 0.0);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.none, "DownConv\t" + val.ToString("F2"));
            val = Dut.ReadAbus("Source_TEMP_RFIO", 1, 1.0, 0.0);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.none, "RFIO\t" + val.ToString("F2"));
            val = Dut.ReadAbus("Source_SourceTemp", 1, 1.0, 0.0);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.none, "Source\t" + val.ToString("F2"));
        }

        /// <summary>
        /// Opens B2RXAlignFreqIndex.xml under XmlFilePath and moves the reader to the
        /// FreqIndexXmlTag element. Each FreqBandPair is read as a Frequency in whole hertz
        /// followed by a Band, until the first end element. For example, 2400000000 becomes 2400
        /// MHz. It throws if the tag is absent.
        /// </summary>
        private void ReadFreqIndexXML()
        {
            bool success = true;
            
            using FileStream fs = File.Open(XmlFilePath + "B2RXAlignFreqIndex.xml", FileMode.Open, FileAccess.Read);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(fs, settings);

            //check if xmlfile is startwith root
            if (reader.LocalName != FreqIndexXmlTag)
            {
                // ReadToFollowing returns false when no element with this name follows, which
                // leads to the exception below.
                success = reader.ReadToFollowing(FreqIndexXmlTag);
            }
            
            FreqIndex = new List<double>();
            BandIndex = new List<int>();
            if (success)
            {
                // Inside a FreqBandPair, Frequency must come before Band because ReadElementString
                // reads sequentially; long.Parse and int.Parse throw on non-integer text.
                while (!(reader.NodeType == XmlNodeType.EndElement))
                {
                    if (reader.LocalName == "FreqBandPair")
                    {
                        reader.ReadStartElement();
                        long freqHz = long.Parse(reader.ReadElementString("Frequency"));
                        double freq_MHz = Convert.ToDouble(freqHz) / 1e6;
                        FreqIndex.Add(freq_MHz);
                        int band = int.Parse(reader.ReadElementString("Band"));
                        BandIndex.Add(band);
                        reader.ReadEndElement();
                    }
                    else
                        reader.Read();
                }
            }
            else
            {
                throw new Exception("Unable to find root XML element: FreqIndexRoot");
            }
            reader.Close();
            fs.Close();
        }

        /// <summary>
        /// Resets the DUT and applies analyzer defaults. It then routes the transmit path to
        /// LOOPBACK2, turns off RxFlatnessComp (restored in cleanup) and leaves the source on at
        /// -50 dBm and 1000 MHz.
        /// </summary>
        private void SetupDefaultDutState()
        {
            Dut.UnlockLatch("ALL");
            Dut.Reset();

            // setup default tx state
            SetupDefaultIQAnalyzerSettings();

            Dut.RfPathSettingTx = "LOOPBACK2";
            Dut.RxFlatnessComp = false;

            mSource.Amplitude_dBm = -50;
            mSource.Frequency_MHz = 1000.0;
            mSource.RFState = true;
        }

        private void SetupDefaultIQAnalyzerSettings()
        {
            // preset analyzer
            mAnalyzer.ModePreset();

            // set default analyzer state

            // IF path
            mAnalyzer.IfPath = "B40M";

            // Front End Gain state
            Dut.FEGainStateAutoMode = false;
            // A manual gain state that holds until ExecuteCalDatapoint applies each entry from
            // Gain_States.
            Dut.FEGainState = "-40";

            // IF BW
            mAnalyzer.DigIfBw_kHz = 10.0;

            // Averaging
            mAnalyzer.AveragingOn = false;

            // ADC Dither
            mAnalyzer.AdcDitherAuto = false;
            mAnalyzer.AdcDitherState = false;

            // frequency

            mAnalyzer.Frequency_MHz = 1000.0;

            // band
            Dut.LockRxFrequencyBand(0);
            Current_Band = 0;

            // measure time
            mAnalyzer.MeasTime_ms = 5;
            mAnalyzer.TrigCont = false;
            mAnalyzer.AutoAlign = "OFF";
            Dut.OperationComplete();
        }


        /// <summary>
        /// Applies one gain state and its measurement time. It then sweeps every FreqIndex entry,
        /// locking bands, tuning the source and analyzer together and setting the source level, and
        /// appends one measured point per frequency to Cal_data.
        /// </summary>
        private void ExecuteCalDatapoint(string FEGainState)
        {
            if (Dut.FEGainState != FEGainState)
                Dut.FEGainState = FEGainState;

            

            int gs_val;
            if (int.TryParse(FEGainState, out gs_val))
            {
                // Times only lengthen, since Gain_States descends. For example, -20 keeps 5 ms,
                // -22 gets 50 ms, -38 gets 500 ms and -44 gets 1000 ms.
                if (gs_val <= -44)                
                    mAnalyzer.MeasTime_ms = 1000.0;                
                else if (gs_val < -36)                
                    mAnalyzer.MeasTime_ms = 500.0;                
                else if (gs_val < -20)                
                    mAnalyzer.MeasTime_ms = 50.0;
            }

            // A repeated gain state appends to its existing list; "16*" and "16" are different
            // keys.
            if (!Cal_data.ContainsKey(FEGainState))
                Cal_data[FEGainState] = new List<RXAlignCalPoint>();

            double power_out;
            
            for (int ii = 0; ii < FreqIndex.Count; ii++)
            {
                // lock band only when it changes
                if (BandIndex[ii] != Current_Band)
                {
                    Dut.LockRxFrequencyBand(BandIndex[ii]);
                    Current_Band = BandIndex[ii];
                }                
                
                 
                // set frequency
                mAnalyzer.Frequency_MHz = FreqIndex[ii];
                mSource.Frequency_MHz = FreqIndex[ii];

                //setting Source power only during the first time
                if (mFirstCalFlag)
                {
                    double source_power;
                    source_power = mCompressionAmpl_dBm;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.verbose, "User chose not to run compression test.  Setting source level to " + source_power.ToString());
                    mSource.Amplitude_dBm = source_power;
                    Source_powers.Add(source_power);
                }
                else
                {
                    mSource.Amplitude_dBm = Source_powers[ii];
                }
                Dut.OperationComplete();
                power_out = ReadDUTPower();
                

                // CalValue holds the measured mean power in dBm.
                RXAlignCalPoint point = new RXAlignCalPoint(BandIndex[ii], FreqIndex[ii], power_out);
                Cal_data[FEGainState].Add(point);

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.verbose, FEGainState + "\t" + point.HWBand + "\t" + point.Freq_MHz + "\t" + point.CalValue.ToString("F4"));
                if (AbortRequested)
                {                   
                    break;
                }
            }

            // Cleared even after an abort, so later gain states reuse whatever levels were
            // recorded.
            mFirstCalFlag = false;

            
        }

        /// <summary>
        /// Triggers one measurement and waits on OperationComplete before reading the analyzer's
        /// mean power.
        /// </summary>
        private double ReadDUTPower()
        {
            mAnalyzer.InitiateMeasurement();
            Dut.OperationComplete();
            return mAnalyzer.MeanPower_dBm;
        }

        /// <summary>
        /// Writes one row per frequency, with Band, Frequency and one column per gain state in
        /// Cal_data's enumeration order. The file name is timestamped to the minute and is a
        /// relative path, so it lands in the process's current directory, and two runs in the same
        /// minute overwrite each other.
        /// </summary>
        private void WriteAllCalDataToCSV()
        {
            string fname = "RXLoopbackTCData_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".csv";
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.verbose, "Writing cal data to: " + fname);
            using StreamWriter sw = new StreamWriter(fname, false);

            // get unique variables for columns
            List<List<double>> col_data = new List<List<double>>();
            List<string> col_names = new List<string>();
            List<double> freq_MHz_col = new List<double>();
            List<int> band_col = new List<int>();

            foreach (KeyValuePair<string, List<RXAlignCalPoint>> kvp in Cal_data)
            {
                col_names.Add(kvp.Key);
                col_data.Add(new List<double>());

                int this_col_index = col_data.Count - 1;
                for (int jj = 0; jj < kvp.Value.Count; jj++)
                {
                    // Row band and frequency come from the first gain state only, so the row count
                    // equals that column's point count.
                    if (this_col_index == 0)
                    {
                        freq_MHz_col.Add(kvp.Value[jj].Freq_MHz);
                        band_col.Add(kvp.Value[jj].HWBand);
                    }
                    col_data[this_col_index].Add(kvp.Value[jj].CalValue);
                }
            }

            string header_band_freq = "Band,Frequency";
            for (int ii = 0; ii < col_names.Count; ii++)
                header_band_freq = header_band_freq + "," + col_names[ii];
            sw.WriteLine(header_band_freq);

            string thisline;
            for (int ii = 0; ii < freq_MHz_col.Count; ii++)
            {
                thisline = band_col[ii].ToString() + "," + freq_MHz_col[ii].ToString();
                for (int jj = 0; jj < col_names.Count; jj++)
                    thisline = thisline + "," + (ii < col_data[jj].Count ? col_data[jj][ii].ToString("F4") : "");

                sw.WriteLine(thisline);
            }

            sw.Flush();
            sw.Close();

        }

        #endregion


    }
}
