namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Timers;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.CalTest.Common.CommonTypes;
    using Agilent.CalTest.M9430xCalibration.Configurations;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.ModuleCommon.DeviceIdentities;
    using Agilent.CalTest.ModuleCommon.Exceptions;
    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMFramework.Common.SequenceObjects;
    using Agilent.TMFramework.ComponentModel;

    /// <summary>
    /// Base module for the receiver RF response alignments.
    /// Reads the stored alignment data back from the instrument and checks every point
    /// against limits interpolated from the band information file.
    /// </summary>
    public class RxAlignmentBaseCannon2 : M9430xCalibrationBase
    {
        /// <summary>
        /// Its enum name is matched against the "Meas" column in UserAssemble, so a derived module
        /// must set it before UserAssemble runs to select other rows.
        /// </summary>
        protected AlignmentItem sCurrentAlignment = AlignmentItem.Alignment200;

        protected enum AlignmentItem
        {
            Alignment200,
            Alignment201,
            Alignment202           
        }

        /// <summary>
        /// store freqindex file
        /// </summary>
        protected List<double> FreqIndex;
        /// <summary>
        /// store FE8LLLimit file
        /// </summary>
        protected List<double> LL_FE8dBm;
        /// <summary>
        /// store FE8ULimit file
        /// </summary>
        protected List<double> UL_FE8dBm;
        /// <summary>
        /// store band info
        /// </summary>
        protected List<int> BandIndex;
        /// <summary>
        /// how many points we need to read
        /// </summary>
        protected int FreqPointNum;
        /// <summary>
        /// store file IDs info from csv file
        /// </summary>
        protected List<string> FileIDs;
        /// <summary>
        /// Store FE gains info from csv file
        /// </summary>
        protected List<string> FEGains;
        /// <summary>
        /// Filename of the datapoints
        /// </summary>
        protected string DatapointFileName;
        /// <summary>
        /// Filename of the cal file IDs
        /// </summary>
        protected string CalFileIDFileName;

        /// <summary>
        /// Constructor that takes as IContainer as a parameter
        /// </summary>
        /// <param name="container">IContainer to host the module</param>
        public RxAlignmentBaseCannon2(IContainer container) : base(container)
        {
        }

        /// <summary>
        /// Constructor that does NOT take a an IContainer as a parameter
        /// </summary>
        public RxAlignmentBaseCannon2() : base()
        {
        }

        /// <summary>
        /// Called by the framework to request the module configure itself and build its submodule objects
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();

            FreqIndex = new List<double>();
            LL_FE8dBm = new List<double>();
            UL_FE8dBm = new List<double>();
            BandIndex = new List<int>();
            FileIDs = new List<string>();
            FEGains = new List<string>();


            DatapointFileName = "\\csv\\C2RxBandInfo.csv";
            CalFileIDFileName = "\\csv\\C2RxAlignmentFileIDs.csv";

            // Gives the member name as text, for example "Alignment200", which must equal the
            // "Meas" cell exactly.
            string alignmentItem = Enum.GetName(typeof(AlignmentItem), sCurrentAlignment);

            //read configuration file
            CSVDrivingData csvData = new CSVDrivingData(ConfigurationService.WorkingDirectory + DatapointFileName);
            // An empty band info file leaves this list empty, and the keys[0] read below then
            // throws.
            ArrayList keys = csvData.GetKeyDataList();

            // figure out how many entries we need to read
            csvData.GetData(keys[0].ToString(), "Points", out FreqPointNum);

            int hwband;
            double fMhz; //freq
            double lowLimit;
            double highLimit;
            // Rows are appended in file order, so the four lists stay index-aligned. Interpolation
            // expects each band's rows in ascending frequency.
            for (int j = 0; j < keys.Count; j++)
            {
	            bool b_ret = csvData.GetData(keys[j].ToString(),"HW Band",out hwband);
                b_ret = csvData.GetData(keys[j].ToString(),"Freq (MHz)", out fMhz);
                b_ret = csvData.GetData(keys[j].ToString(),"LL_FE8dBm",out lowLimit);
                b_ret = csvData.GetData(keys[j].ToString(),"UL_FE8dBm",out highLimit);
                BandIndex.Add(hwband);
                FreqIndex.Add(fMhz);
                LL_FE8dBm.Add(lowLimit);
                UL_FE8dBm.Add(highLimit);
            }
            csvData.Clear();
            keys.Clear();


            //now generate some alignment items
            csvData = new CSVDrivingData(ConfigurationService.WorkingDirectory + CalFileIDFileName);
            keys = csvData.GetKeyDataList();
            for (int j = 0; j < keys.Count; j++)
            {
	            string meas;
                bool b_ret = csvData.GetData(keys[j].ToString(), "Meas", out meas);
                // Only rows for the current alignment are kept. FileIDs and FEGains are appended
                // together, so index i in one matches index i in the other.
                if (meas == alignmentItem)
                {
                    string fileID, fegain;

                    //find gain for alignment item, extract gain and file ID
                    b_ret = csvData.GetData(keys[j].ToString(), "FEGain", out fegain);
                    b_ret = csvData.GetData(keys[j].ToString(), "FileID", out fileID);
                    FileIDs.Add(fileID);
                    FEGains.Add(fegain);
                }
            }
            csvData.Clear();
            keys.Clear();
        }

        /// <summary>
        /// Called by the framework to request the module to perform final preparation for being run in a sequence
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            // Allow some extra time
            Dut.TimeOut_ms = 600000;
            // Latches are unlocked before the reset-transceiver latch is written, and the reset
            // follows that write.
            Dut.UnlockLatch("ALL");  
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();

            Dut.Analyzer.ModePreset();

            Dut.UnlockLatch("Receiver_UseShiftIF"); // ER6
            Dut.WriteDevice("*CLS");

        }

        /// <summary>
        /// Called by the framework to request the module clean up anything it did in UserSetup() and return to its pre-setup state
        /// </summary>
        protected override void UserCleanup()
        {
            // Puts back a 2 s timeout after the 600000 ms (10 min) one set in UserSetup.
            Dut.TimeOut_ms = 2000;
            Dut.UnlockLatch("ALL");       
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
        }


        /// <summary>
        /// Called by the framework to request the execution of the main runtime of a module's algorithm.
        /// </summary>
        /// <param name="vars">A parameter array (can be null) that receives URL-like parameters and dependant module/variable values</param>
        /// <returns>The result of the module</returns>
        public override PrimaryOutcome UserRun(params object[] vars)
        {
            // Set outcome
            Status = PrimaryOutcome.Pass;

            // One progress step per gain entry, not per point.
            SetProgressBarTotalSteps(FEGains.Count);

            double lo2Frequency;
            double lowlimit;
            double highlimit;
            double measuredGain;
            int bandNumber;

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "FEGain(String);Band(Int);Freq(double);FileID(dobule)");

            for (int i = 0; i < FEGains.Count; i++)
            {
                // Each stored point is a triplet: band at index 3j, LO2 frequency in Hz at 3j+1,
                // gain at 3j+2. The highest index read must not exceed FreqPointNum, so
                // FreqPointNum = 9 reads j = 0..2, which is indices 0..8.
                for (int j = 0; j*3+2 <= FreqPointNum; j++)
                {
                    Dut.WriteDevice(string.Format("SERV:CAL? {0},{1}",FileIDs[i],(j*3)));
                    // Parsed as a double and then truncated, so a numeric reply such as "3.0"
                    // gives band 3.
                    bandNumber = (int)Convert.ToDouble(Dut.ReadDevice());

                    Dut.WriteDevice(string.Format("SERV:CAL? {0},{1}",FileIDs[i],(j*3+1)));
                    
                    // Converted to MHz to match the "Freq (MHz)" column used for interpolation.
                    lo2Frequency = Convert.ToDouble(Dut.ReadDevice()) / 1.0e6; //Hz to MHz

                    Dut.WriteDevice(string.Format("SERV:CAL? {0},{1}",FileIDs[i],(j*3+2)));
                    
                    measuredGain = Convert.ToDouble(Dut.ReadDevice());

                    // Limits come only from rows of the band reported by the instrument, not from
                    // the band the table would assign.
                    lowlimit = interpolateStationCalData(bandNumber, lo2Frequency, BandIndex, FreqIndex, LL_FE8dBm);
                    highlimit = interpolateStationCalData(bandNumber, lo2Frequency, BandIndex, FreqIndex, UL_FE8dBm);

                    String FEGainsStr;
                    double FEGainsNum;
                    double FEGainsLowLmt, FEGainsHighLmt;
                    // A "*" suffix marks an external-LO setpoint. The number before it is used, so
                    // "32*" gives 32. With lowlimit -5 the low limit is -5 - 30 + 32 + 8 - 3 = 2.
                    if (FEGains[i].Contains("*")) //test point use external LO
                    {
                        FEGainsStr = FEGains[i].Substring(0, FEGains[i].IndexOf("*"));
                        FEGainsNum = int.Parse(FEGainsStr);
                        FEGainsLowLmt = lowlimit - 30 + FEGainsNum + 8 - 3; //3 is external attenuation
                        FEGainsHighLmt = highlimit - 30 + FEGainsNum + 8;
                    }

                    else
                    {
                        // Positive setpoints take 3 off the low limit only. For "8" with limits -5
                        // and 1 this gives 8 and 17. For "-8" it gives -5 and 1.
                        FEGainsNum = int.Parse(FEGains[i]);
                        if (FEGainsNum > 0)
                            FEGainsLowLmt = lowlimit + FEGainsNum + 8 - 3;  //3 : Pre-FE attenuation
                        else
                            FEGainsLowLmt = lowlimit + FEGainsNum + 8;

                        FEGainsHighLmt = highlimit + FEGainsNum + 8;

                        // The setpoints listed below override the computed limits with fixed ones.
                        // They apply only to entries without "*", so "16*" keeps its computed
                        // limits.
                        int FEGainSetpoint = Convert.ToInt16(FEGains[i]);
                        
                        if ((FEGainSetpoint == -6) ||
                            (FEGainSetpoint == -4) ||
                            (FEGainSetpoint == -2) ||
                            (FEGainSetpoint == 0) ||
                            (FEGainSetpoint == 10) ||
                            (FEGainSetpoint == 12) ||
                            (FEGainSetpoint == 14) || 
                            (FEGainSetpoint == 16))
                        {
                            FEGainsLowLmt = -0.1;
                            FEGainsHighLmt = 0.1;
                        }

                        // Setpoints 18 to 32 get a ±100 window. This comes after the ±0.1 check,
                        // but the two ranges do not overlap.
                        if ((FEGainSetpoint <= 32) && (FEGainSetpoint>=18))
                        {
                            FEGainsLowLmt = -100.0;
                            FEGainsHighLmt = 100.0;
                        }
                    }
                    
                    // The fields follow the semicolon-separated header written before the loop.
                    string cMessage = string.Format("{0};{1};{2:F1};{3}", FEGains[i], bandNumber,lo2Frequency,FileIDs[i]);

                    bool withinLimits = MiscUtils.CheckLimits(measuredGain, FEGainsLowLmt, FEGainsHighLmt);

                    this.StatusService.UpdateConditionStatus(this, cMessage, measuredGain, FEGainsLowLmt,
                                                                  FEGainsHighLmt,
                                                                    withinLimits
                                                                        ? CalTestStatusEnum.HighPass
                                                                        : CalTestStatusEnum.HighFail);

                    // One failing point fails the whole module, and nothing sets Pass again during
                    // the run.
                    if (!withinLimits)
                        Status = PrimaryOutcome.Fail;

                    // This only leaves the point loop. The outer loop still advances the progress
                    // bar once and then breaks on the same flag.
                    if (AbortRequested)  
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose,
                                                               "Abort requested by user. Exiting");
                        UpdateStatus(false);
                        break;                        
                    }
                        
                }

               
                IncrementProgress();

                if (AbortRequested)
                    break;
            }
            return Status;
        }

        /// <summary>
        /// Collects the rows of the requested band in table order and interpolates linearly in
        /// frequency. Outside the band's range it returns the end value. For points (100 MHz, -2)
        /// and (200 MHz, 0), 150 MHz gives 2/100 * 50 - 2 = -1. A band absent from the table leaves
        /// the lists empty, and tfreq[0] then throws.
        /// </summary>
        protected double interpolateStationCalData(int dSearchBand, double dSearchFrequency, List<int> dBand, List<double> dFrequency, List<double> dLimits)
        {
            double Limit = 0;
            List<double> tfreq = new List<double>();

            List<double> tlimits = new List<double>();
            // find FE gain for given FE setpoint
            for (int j = 0; j < dBand.Count; j++)
            {
	            if (dBand[j] == dSearchBand)
	            {
		            tfreq.Add(dFrequency[j]);
                    tlimits.Add(dLimits[j]);
	            }
            }

            // check search freq within lowest freq
            if (dSearchFrequency <= tfreq[0])
            {
                return tlimits[0];
            }

            // check searchg frequency within highest freq
            if (dSearchFrequency >= tfreq[tfreq.Count - 1])
            {
                return tlimits[tfreq.Count - 1];
            }

            // else interpolate
            for (int j = 0; j <= tfreq.Count - 2; j++)
            {
                if (dSearchFrequency>=tfreq[j] && dSearchFrequency <= tfreq[j+1])
                {
                    Limit = (tlimits[j+1] - tlimits[j])/(tfreq[j+1] - tfreq[j])* (dSearchFrequency - tfreq[j]) +tlimits[j];
                    return Limit;
                }
            }

            // Reached only when no segment brackets the frequency, as with non-ascending
            // frequencies, and then returns 0.
            return Limit;
        }
    }
}
