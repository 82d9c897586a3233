/*
 * Turns the receiver alignment CSV driving files in the working directory's csv folder into XML
 * files that hold the same data. UserRun calls one writer per data set in a fixed sequence:
 * datapoints, cal file IDs, calculations, frequency index, limits, then the IF slope cal files.
 * Each writer builds its input path, reads the CSV through CSVDrivingData, and sorts the rows into
 * instance collections keyed by alignment mode or FE gain state. It then writes an indented XML
 * document with an XmlWriter over a FileStream opened with FileMode.Create, so any earlier output
 * file is overwritten. The collections are only ever added to, so one instance is meant to run
 * once.
 */
namespace Agilent.CalTest.M9430xCalibration.Utilities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    
    using System.IO;
    using System.Globalization;

    using System.Xml;

    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.M9430xCalibration.Measurements;

    using Agilent.SAFaultDetectives.TestLib;

    using Agilent.TMFramework.ComponentModel;

    using Agilent.Apa.MfgTools.MfgUtils;

    [DesignerCategory("Code")]
    [CalTestAlgorithm(0,
        "Build receiver alignment driving data XML files", 
        OperationTypeEnum.Analytical, 
        OperationRecoverTypeEnum.None)]
    public partial class RXBuildXML : M9430xCalibrationBase
    {
        /// <summary>
        /// Datapoints chosen per alignment mode; one RXAlignDatapoint object can sit in more than
        /// one of these lists when its CSV row sets several mode flags.
        /// </summary>
        List<RXAlignDatapoint> Factory_Align_Datapoints = new List<RXAlignDatapoint>();
        List<RXAlignDatapoint> Full_Align_Datapoints = new List<RXAlignDatapoint>();
        List<RXAlignDatapoint> Fast_Align_Datapoints = new List<RXAlignDatapoint>();
        /// <summary>
        /// Outer key is the mode name ("FactoryAlign", "UserFullAlign", "UserFastAlign"), inner key
        /// is the FE gain state and the value is that mode's cal file ID.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> CalFileIDs = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Calculation terms grouped by FE gain state, each list kept in the order its rows appear
        /// in the CSV.
        /// </summary>
        Dictionary<string, List<RXAlignCalcTerm>> Calculations = new Dictionary<string, List<RXAlignCalcTerm>>();
        Dictionary<string, List<double>> Limit_FreqLists = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> Limit_UpperLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> Limit_LowerLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> Limit_DeltaEs = new Dictionary<string, List<double>>();
        
        // B2.2 Related Limits
        Dictionary<string, List<double>> B2_2_Limit_FreqLists = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2_Limit_UpperLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2_Limit_LowerLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2_Limit_DeltaEs = new Dictionary<string, List<double>>();

        // B2.2 New Limits -- RfCal Checks / Only available via Fd Port, Stored for HdPort and FdPort cases
        Dictionary<string, List<double>> B2_2RfCalFdPort_Limit_FreqLists = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2RfCalFdPort_Limit_UpperLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2RfCalFdPort_Limit_LowerLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2RfCalHdPort_Limit_FreqLists = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2RfCalHdPort_Limit_UpperLimits = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> B2_2RfCalHdPort_Limit_LowerLimits = new Dictionary<string, List<double>>();
        /// <summary>
        /// FreqIndex and BandIndex are filled together by WriteFreqIndexXML, so entry i of each
        /// forms one frequency/band pair.
        /// </summary>
        List<double> FreqIndex;
        List<int> BandIndex;
        /// <summary>
        /// The CSV readers are kept in fields after their writer returns, so the parsed data stays
        /// reachable from the instance.
        /// </summary>
        CSVDrivingData DatapointCSV;
        CSVDrivingData CalFileIDCSV;
        CSVDrivingData CalculationsCSV;
        CSVDrivingData LimitsCSV;
        /// <summary>
        /// Shared key list, reassigned by each of the three writers that use it before that writer
        /// reads it, so the order of those writers does not matter to this field.
        /// </summary>
        ArrayList CSVSubTests;
        #region Constructors
        public RXBuildXML(System.ComponentModel.IContainer container) : base(container) {
        }
        public RXBuildXML()
        {
        }
        #endregion


        protected override void UserAssemble()
        {
            base.UserAssemble();
        }


        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
        }

        /// <summary>
        /// Reads B2RXAlignFreqIndex.csv and writes B2RXAlignFreqIndex.xml with two sections: the
        /// original set and the B2.2 set. Each CSV row has an independent flag for each set, so one
        /// row can feed both sets, either one, or neither. Frequencies are stored in the CSV in MHz
        /// and written as whole hertz.
        /// </summary>
        private void WriteFreqIndexXML() 
        {
            string WorkingDirectory = ConfigurationService.WorkingDirectory + "\\csv\\";
            string FreqIndexCSV = WorkingDirectory + "B2RXAlignFreqIndex.csv";
            string FreqIndexXML = WorkingDirectory + "B2RXAlignFreqIndex.xml";
            List<double> B2_2FreqIndex;
            List<int> B2_2BandIndex;

            // Read in FreqIndex CSV - Create lists of Freqs and Bands
            CSVDrivingData FreqIndexCSV_Data = new CSVDrivingData(FreqIndexCSV);
            XmlWriterSettings FreqIndexXML_Settings = new XmlWriterSettings();
            FreqIndexXML_Settings.Indent = true;
            FreqIndexXML_Settings.ConformanceLevel = ConformanceLevel.Document;
            using FileStream FreqIndexXML_FileStream = File.Open(FreqIndexXML, FileMode.Create, FileAccess.Write);
            // The XmlWriter wraps the stream and buffers its output, so nothing is certain to
            // reach the file until the Flush near the end.
            XmlWriter FreqIndexXML_Writer = XmlWriter.Create(FreqIndexXML_FileStream, FreqIndexXML_Settings);

            ArrayList SubTests = FreqIndexCSV_Data.GetKeyDataList();
            FreqIndex = new List<double>();
            BandIndex = new List<int>();
            B2_2FreqIndex = new List<double>();
            B2_2BandIndex = new List<int>();
            string subtestname;
            int use_freq_val;
            // Rows are visited in CSV key order, and that order is kept in the XML; nothing here
            // sorts by band or frequency.
            for (int i = 0; i < SubTests.Count; i++) {
                subtestname = SubTests[i].ToString();
                FreqIndexCSV_Data.GetData(subtestname, "Use Freq", out use_freq_val);
                // Only a flag of exactly 1 includes the row; 0 or any other value skips it for
                // this set.
                if (use_freq_val == 1) {
                    double freq_MHz;
                    int band_ind;
                    FreqIndexCSV_Data.GetData(subtestname, "Frequency (MHz)", out freq_MHz);
                    FreqIndexCSV_Data.GetData(subtestname, "HW Band", out band_ind);
                    FreqIndex.Add(freq_MHz);
                    BandIndex.Add(band_ind);
                }
                // The same use_freq_val variable is reused for the B2.2 flag, which is read fresh,
                // so the first flag has no effect on this test.
                FreqIndexCSV_Data.GetData(subtestname, "B2.2 Use Freq", out use_freq_val);
                if (use_freq_val == 1) {
                    double freq_MHz;
                    int band_ind;
                    FreqIndexCSV_Data.GetData(subtestname, "B2.2 Frequency (MHz)", out freq_MHz);
                    FreqIndexCSV_Data.GetData(subtestname, "B2.2 HW Band", out band_ind);
                    B2_2FreqIndex.Add(freq_MHz);
                    B2_2BandIndex.Add(band_ind);
                }
            }

            // Write Out XML File
            // File ordered by HwBand and then by Frequency per band, nested arrays
            FreqIndexXML_Writer.WriteStartDocument();
            FreqIndexXML_Writer.WriteStartElement("FreqIndexRoot");
            FreqIndexXML_Writer.WriteStartElement("B2OrigRelease_FreqIndex");
            for (int i = 0; i < FreqIndex.Count; i++) {
                FreqIndexXML_Writer.WriteStartElement("FreqBandPair");
                // MHz to Hz, rounded to the nearest integer by Convert.ToInt64, e.g. 2400.5 MHz
                // becomes 2400500000.
                Int64 FreqIndex_NormFreqInHz = Convert.ToInt64(FreqIndex[i] * 1e6);
                FreqIndexXML_Writer.WriteElementString("Frequency", FreqIndex_NormFreqInHz.ToString(CultureInfo.InvariantCulture));
                FreqIndexXML_Writer.WriteElementString("Band", BandIndex[i].ToString(CultureInfo.InvariantCulture));
                FreqIndexXML_Writer.WriteEndElement();
            }
            FreqIndexXML_Writer.WriteEndElement();
            // A dot is legal inside an XML element name, so "B2.2Release_FreqIndex" is written as
            // given.
            FreqIndexXML_Writer.WriteStartElement("B2.2Release_FreqIndex");
            for (int i = 0; i < B2_2FreqIndex.Count; i++) {
                FreqIndexXML_Writer.WriteStartElement("FreqBandPair");
                Int64 B2_2FreqIndex_NormFreqInHz = Convert.ToInt64(B2_2FreqIndex[i] * 1e6);
                FreqIndexXML_Writer.WriteElementString("Frequency", B2_2FreqIndex_NormFreqInHz.ToString(CultureInfo.InvariantCulture));
                FreqIndexXML_Writer.WriteElementString("Band", B2_2BandIndex[i].ToString(CultureInfo.InvariantCulture));
                FreqIndexXML_Writer.WriteEndElement();
            }
            FreqIndexXML_Writer.WriteEndElement();
            // Closes FreqIndexRoot; the two earlier end calls closed the two section elements.
            FreqIndexXML_Writer.WriteEndElement();
            FreqIndexXML_Writer.WriteEndDocument();
            // Flush must come before the stream is closed, or buffered XML would be lost.
            FreqIndexXML_Writer.Flush();
            FreqIndexXML_FileStream.Close();
        }

        /// <summary>
        /// Reads B2RXAlignDatapointsMaster.csv and sorts each row into the factory, user full and
        /// user fast datapoint lists by that row's three mode flags. It then writes one XML file
        /// per mode, each with its own root element and the list serialized by
        /// M9430xUtils.WriteXmlList. A row with no flag set to 1 is still parsed but lands in no
        /// list.
        /// </summary>
        void WriteDatapointXML()
        {
            string WorkingDirectory = ConfigurationService.WorkingDirectory + "\\csv\\";
            string Factory_Align_Datapoints_FileName = "B2RXFactoryAlignDatapoints.xml";            
            string User_Fast_Align_Datapoints_FileName = "B2RXUserFastAlignDatapoints.xml";
            string User_Full_Align_Datapoints_FileName = "B2RXUserFullAlignDatapoints.xml";
            string DatapointMasterCSVFile = "B2RXAlignDatapointsMaster.csv";

            // Construct XML writer
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.ConformanceLevel = ConformanceLevel.Document;

            // Read in Datapoints Master CSV and sort datapoints into correct categories
            DatapointCSV = new CSVDrivingData(WorkingDirectory + DatapointMasterCSVFile);
            CSVSubTests = DatapointCSV.GetKeyDataList();
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Total number of datapoints in CSV: " + CSVSubTests.Count.ToString());
            for (int i = 0; i < CSVSubTests.Count; i++) {
                // A new object for each row, because the same instance may be added to several
                // mode lists and must not be shared across rows.
                RXAlignDatapoint dp = new RXAlignDatapoint();
                string subtestname = CSVSubTests[i].ToString();
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Reading Datapoint #: " + subtestname);
                int val;
                DatapointCSV.GetData(subtestname, "Factory Alignment", out val);
                int val2;
                DatapointCSV.GetData(subtestname, "User Full Alignment", out val2);
                int val3;
                DatapointCSV.GetData(subtestname, "User Fast Alignment", out val3);
                // The datapoint's own fields are filled from the row before the mode flags decide
                // which lists it joins.
                dp.ReadFromCSV(DatapointCSV, subtestname);
                if (val == 1)
                    Factory_Align_Datapoints.Add(dp);
                if (val2 == 1)
                    Full_Align_Datapoints.Add(dp);
                if (val3 == 1)
                    Fast_Align_Datapoints.Add(dp);
            }
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of Factory Alignment Datapoints read: " + Factory_Align_Datapoints.Count.ToString());
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of User Full Alignment Datapoints read: " + Full_Align_Datapoints.Count.ToString());
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of User Fast Alignment Datapoints read: " + Fast_Align_Datapoints.Count.ToString());

            // Write Datapoints File -- Factory Alignment Datapoints Only
            FileStream ModeDatapoints_FileStream = File.Open(WorkingDirectory + Factory_Align_Datapoints_FileName, FileMode.Create, FileAccess.Write);
            XmlWriter ModeDatapoints_Writer = XmlWriter.Create(ModeDatapoints_FileStream, settings);
            ModeDatapoints_Writer.WriteStartDocument();
            ModeDatapoints_Writer.WriteStartElement("B2RXFactoryAlignDatapoints");
            M9430xUtils.WriteXmlList<RXAlignDatapoint>(ModeDatapoints_Writer, Factory_Align_Datapoints);
            ModeDatapoints_Writer.WriteEndElement();
            ModeDatapoints_Writer.WriteEndDocument();
            ModeDatapoints_Writer.Flush();
            ModeDatapoints_FileStream.Close();

            // Write Datapoints File -- Full Alignment Datapoints Only
            ModeDatapoints_FileStream = File.Open(WorkingDirectory + User_Full_Align_Datapoints_FileName, FileMode.Create, FileAccess.Write);
            ModeDatapoints_Writer = XmlWriter.Create(ModeDatapoints_FileStream, settings);
            ModeDatapoints_Writer.WriteStartDocument();
            ModeDatapoints_Writer.WriteStartElement("B2RXUserFullAlignDatapoints");
            M9430xUtils.WriteXmlList<RXAlignDatapoint>(ModeDatapoints_Writer, Full_Align_Datapoints);
            ModeDatapoints_Writer.WriteEndElement();
            ModeDatapoints_Writer.WriteEndDocument();
            ModeDatapoints_Writer.Flush();
            ModeDatapoints_FileStream.Close();

            // Write Datapoints File -- Fast AlignmentDatapoints Only
            ModeDatapoints_FileStream = File.Open(WorkingDirectory + User_Fast_Align_Datapoints_FileName, FileMode.Create, FileAccess.Write);
            ModeDatapoints_Writer = XmlWriter.Create(ModeDatapoints_FileStream, settings);
            ModeDatapoints_Writer.WriteStartDocument();
            ModeDatapoints_Writer.WriteStartElement("B2RXUserFastAlignDatapoints");
            M9430xUtils.WriteXmlList<RXAlignDatapoint>(ModeDatapoints_Writer, Fast_Align_Datapoints);
            ModeDatapoints_Writer.WriteEndElement();
            ModeDatapoints_Writer.WriteEndDocument();
            ModeDatapoints_Writer.Flush();
            ModeDatapoints_FileStream.Close();
        }

        /// <summary>
        /// Reads B2RXAlignCalFileIDs.csv, where each row pairs an FE gain state with one cal file
        /// ID per alignment mode. It writes B2RXAlignCalFileIDs.xml with one element per mode, each
        /// listing GainStateIDPair entries. The three mode dictionaries are added with
        /// Dictionary.Add, so calling this a second time on the same instance throws
        /// ArgumentException.
        /// </summary>
        void WriteCalFileIDXML()
        {
            string WorkingDirectory = ConfigurationService.WorkingDirectory + "\\csv\\";
            string XML_FileName = "B2RXAlignCalFileIDs.xml";
            string CSV_FileName = "B2RXAlignCalFileIDs.csv";
            CalFileIDs.Add("FactoryAlign", new Dictionary<string,string>());
            CalFileIDs.Add("UserFullAlign", new Dictionary<string, string>());
            CalFileIDs.Add("UserFastAlign", new Dictionary<string, string>());
            string gainstate;
            string userFullID;
            string factoryID;
            string userFastID;

            // Construct XML Write Settings
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.ConformanceLevel = ConformanceLevel.Document;

            // Read in CalFileID CSV and sort into categories
            CalFileIDCSV = new CSVDrivingData(WorkingDirectory + CSV_FileName);
            CSVSubTests = CalFileIDCSV.GetKeyDataList();
            for (int i = 0; i < CSVSubTests.Count; i++)
            {
                string subtestname = CSVSubTests[i].ToString();
                CalFileIDCSV.GetData(subtestname, "FE Gain State", out gainstate);
                CalFileIDCSV.GetData(subtestname, "Factory Alignment ID", out factoryID);
                CalFileIDCSV.GetData(subtestname, "User Full Alignment ID", out userFullID);
                CalFileIDCSV.GetData(subtestname, "User Fast Alignment ID", out userFastID);
                // An ID of "0" means the gain state has no cal file in that mode, so no pair is
                // stored. The same gain state appearing twice with nonzero IDs for one mode throws
                // ArgumentException from Add.
                if (factoryID != "0")
                    CalFileIDs["FactoryAlign"].Add(gainstate, factoryID);
                if (userFullID != "0")
                    CalFileIDs["UserFullAlign"].Add(gainstate, userFullID);
                if (userFastID != "0")
                    CalFileIDs["UserFastAlign"].Add(gainstate, userFastID);
            }
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of Factory Align Cal File IDs read: " + CalFileIDs["FactoryAlign"].Count.ToString());
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of User Full Align Cal File IDs read: " + CalFileIDs["UserFullAlign"].Count.ToString());
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of User Fast Align Cal File IDs read: " + CalFileIDs["UserFastAlign"].Count.ToString());

            // Write Cal File ID XML File
            FileStream cfid_FileStream = File.Open(WorkingDirectory + XML_FileName, FileMode.Create, FileAccess.Write);
            XmlWriter cfid_Writer = XmlWriter.Create(cfid_FileStream, settings);

            cfid_Writer.WriteStartDocument();
            cfid_Writer.WriteStartElement("B2RXAlignCalFileIDs");
            // Mode names become element names directly, so they must stay valid XML names; pairs
            // are written in the dictionary's enumeration order.
            foreach (KeyValuePair<string, Dictionary<string, string>> pair in CalFileIDs)
            {
                cfid_Writer.WriteStartElement(pair.Key);
                foreach (KeyValuePair<string, string> pair2 in pair.Value)
                {
                    cfid_Writer.WriteStartElement("GainStateIDPair");
                    cfid_Writer.WriteElementString("FEGainState", pair2.Key);
                    cfid_Writer.WriteElementString("CalFileID", pair2.Value);
                    cfid_Writer.WriteEndElement();
                }
                cfid_Writer.WriteEndElement();
            }
            cfid_Writer.WriteEndElement();
            cfid_Writer.WriteEndDocument();

            cfid_Writer.Flush();
            cfid_FileStream.Close();
        }

        /// <summary>
        /// Reads B2RXAlignCalcs.csv and groups RXAlignCalcTerm rows by FE gain state. It writes one
        /// GainStateCalculation element per state, holding the state name followed by its
        /// serialized terms.
        /// </summary>
        void WriteCalculationXML()
        {
            string WorkingDirectory = ConfigurationService.WorkingDirectory + "\\csv\\";
            string XML_FileName = "B2RXAlignCalcs.xml";
            string CSV_FileName = "B2RXAlignCalcs.csv";
            string gainstate;
            string subtestname;

            // Construct XML write settings
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.ConformanceLevel = ConformanceLevel.Document;

            // Read in CSV and separate into categories
            CalculationsCSV = new CSVDrivingData(WorkingDirectory + CSV_FileName);
            CSVSubTests = CalculationsCSV.GetKeyDataList();
            for (int i = 0; i < CSVSubTests.Count; i++)
            {
                subtestname = CSVSubTests[i].ToString();
                CalculationsCSV.GetData(subtestname, "FE Gain State", out gainstate);
                // The first row seen for a gain state creates its list, so rows for states A, B, A
                // give A with rows 1 and 3 and B with row 2.
                if (!Calculations.ContainsKey(gainstate))
                    Calculations.Add(gainstate, new List<RXAlignCalcTerm>());
                // Each term parses its own columns from the row; this loop only reads the gain
                // state used for grouping.
                RXAlignCalcTerm temp = new RXAlignCalcTerm();
                temp.ReadFromCSV(CalculationsCSV, subtestname);
                Calculations[gainstate].Add(temp);
            }

            // Write Calc term XML file
            FileStream ct_FileStream = File.Open(WorkingDirectory + XML_FileName, FileMode.Create, FileAccess.Write);
            XmlWriter ct_Writer = XmlWriter.Create(ct_FileStream, settings);
            ct_Writer.WriteStartDocument();
            ct_Writer.WriteStartElement("B2RXAlignCalculations");
            foreach (KeyValuePair<string, List<RXAlignCalcTerm>> pair in Calculations)
            {
                ct_Writer.WriteStartElement("GainStateCalculation");
                ct_Writer.WriteElementString("FEGainState", pair.Key);
                // Terms are written in the order they were added, which is CSV order within each
                // gain state.
                M9430xUtils.WriteXmlList<RXAlignCalcTerm>(ct_Writer, pair.Value);
                ct_Writer.WriteEndElement();
            }
            ct_Writer.WriteEndElement();
            ct_Writer.WriteEndDocument();
            ct_Writer.Flush();
            ct_FileStream.Close();
        }

        /// <summary>
        /// Converts the 40 MHz IF slope cal datapoint CSV and frequency index CSV into XML through
        /// M9430xUtils.GenericCSVListToXML, passing the column names to carry over. It then reads
        /// each generated XML back with ReadGenericXMLDatapoints and logs the row count, which
        /// shows that the round trip produced rows.
        /// </summary>
        void WriteIfCalXML()
        {
            string WorkingDirectory = ConfigurationService.WorkingDirectory + "\\csv\\";
            string B40mCalDatapointsXML = WorkingDirectory + "B2p2RxB40mIfSlopeCalDatapoints.xml";
            string B40mCalFreqIndexXML = WorkingDirectory + "B2p2RxB40mIfSlopeCalFreqIndex.xml";
            string B80mCalDatapointsXML = WorkingDirectory + "B2p2RxB80mIfSlopeCalDatapoints.xml";
            string B80mCalFreqIndexXML = WorkingDirectory + "B2p2RxB80mIfSlopeCalFreqIndex.xml";
            string B160mCalDatapointsXML = WorkingDirectory + "B2p2RxB160mIfSlopeCalDatapoints.xml";
            string B160mCalFreqIndexXML = WorkingDirectory + "B2p2RxB160mIfSlopeCalFreqIndex.xml";

            string B40mCalDatapointsCSV = WorkingDirectory + "B2p2RxB40mIfSlopeCalDatapoints.csv";
            string B40mCalFreqIndexCSV = WorkingDirectory + "B2p2RxB40mIfSlopeCalFreqIndex.csv";
            string B80mCalDatapointsCSV = WorkingDirectory + "B2p2RxB80mIfSlopeCalDatapoints.csv";
            string B80mCalFreqIndexCSV = WorkingDirectory + "B2p2RxB80mIfSlopeCalFreqIndex.csv";
            string B160mCalDatapointsCSV = WorkingDirectory + "B2p2RxB160mIfSlopeCalDatapoints.csv";
            string B160mCalFreqIndexCSV = WorkingDirectory + "B2p2RxB160mIfSlopeCalFreqIndex.csv";

            // Column names must match the CSV headers; Dpt_Cols is for the datapoint files and
            // Fidx_Cols is for the frequency index files.
            List<string> Dpt_Cols = new List<string>() { "Measurement", "Port", "Compensation", "IfOffset"};
            List<string> Fidx_Cols = new List<string>() { "Freq", "HW Band", "KT Band", "Ampl", "Order"};
            M9430xUtils.GenericCSVListToXML(B40mCalDatapointsCSV, B40mCalDatapointsXML, Dpt_Cols);
            List<Dictionary<string, string>> Mode40MHzIFSlopeDpt = M9430xUtils.ReadGenericXMLDatapoints(B40mCalDatapointsXML);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of Rx IF Slope Cal Datapoints read: " + Mode40MHzIFSlopeDpt.Count);
            M9430xUtils.GenericCSVListToXML(B40mCalFreqIndexCSV, B40mCalFreqIndexXML, Fidx_Cols);
            // The read-back lists are only counted for the log and are not kept beyond this
            // method.
            List<Dictionary<string, string>> Mode40MHzIFSlopeFreq= M9430xUtils.ReadGenericXMLDatapoints(B40mCalFreqIndexXML);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of Rx IF Slope Cal Freqs read: " + Mode40MHzIFSlopeFreq.Count);
        }

        /// <summary>
        /// Runs a CSV-to-XML-and-back round trip on fixed relative file names, which are resolved
        /// against the process's current directory rather than the configured working directory.
        /// </summary>
        void GenericCSVToXMLTest()
        {
            string GenericFileName = "generic_csv.csv";
            string XMLSaveFileName = "generic_xml.xml";

            List<string> Column_List = new List<string>() { "FE Gain State", "Factory Alignment ID", "User Full Alignment ID", "User Fast Alignment ID"};
            M9430xUtils.GenericCSVListToXML(GenericFileName, XMLSaveFileName, Column_List);
            List<Dictionary<string, string>> ReadCal = M9430xUtils.ReadGenericXMLDatapoints(XMLSaveFileName);
        }

        /// <summary>
        /// Runs the XML writers in sequence, advancing the progress bar after each of the first
        /// five, and reports Passed only when every writer returns.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Pre-Measurement Set
            Status = PrimaryOutcome.Failed;
            SetProgressBarTotalSteps(6);
            WriteDatapointXML();
            IncrementProgress();
            WriteCalFileIDXML();
            IncrementProgress();
            WriteCalculationXML();
            IncrementProgress();
            WriteFreqIndexXML();
            IncrementProgress();
            WriteLimitsXML();
            IncrementProgress();
            WriteIfCalXML();
            Status = PrimaryOutcome.Passed;
            return Status;
        }
    }
}
