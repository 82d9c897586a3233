/*
 * Converts CSV driving data in the working directory's csv folder into XML files for receiver
 * calibration. UserRun calls, in order, the datapoint, cal-file-ID, frequency-index, limits and
 * IF-slope conversions. Most conversions hand a CSV path, an XML path and a list of column names
 * to M9430xUtils.GenericCSVListToXML, then read the XML back with ReadGenericXMLDatapoints.
 * WriteFreqIndexXML instead reads the CSV row by row through CSVDrivingData and writes the XML
 * itself, filling FreqIndex and BandIndex along the way.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.CalTest.M9430xCalibration;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Instruments;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Xml.Serialization;

namespace Agilent.CalTest.M9430xCalibration.Utilities
    {
    [DesignerCategory( "Code" )]
    [CalTestAlgorithmAttribute( 1, "Build receiver Calibration driving data XML files", default( OperationTypeEnum ), default( OperationRecoverTypeEnum ) )]
    public partial class RXCalBuildXML : Agilent.CalTest.M9430xCalibration.Measurements.M9430xCalibrationBase
        {
        #region "Rx HW Calibration Datatypes"

        /// <summary>
        /// String-keyed tables of calibration IDs, calculation terms and limit lists.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> CalFileIDs = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<String, List<RXAlignCalcTerm>> Calculations = new Dictionary<string, List<RXAlignCalcTerm>>();

        private Dictionary<String, List<double>> Limit_FreqLists = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> Limit_UpperLimits = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> Limit_LowerLimits = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> Limit_DeltaEs = new Dictionary<string, List<double>>();

        private Dictionary<String, List<double>> B2_2_Limit_FreqLists = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2_Limit_UpperLimits = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2_Limit_LowerLimits = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2_Limit_DeltaEs = new Dictionary<string, List<double>>();


        private Dictionary<String, List<double>> B2_2RfCalFdPort_Limit_FreqLists = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2RfCalFdPort_Limit_UpperLimits = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2RfCalFdPort_Limit_LowerLimits = new Dictionary<string, List<double>>();

        private Dictionary<String, List<double>> B2_2RfCalHdPort_Limit_FreqLists = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2RfCalHdPort_Limit_UpperLimits = new Dictionary<string, List<double>>();
        private Dictionary<String, List<double>> B2_2RfCalHdPort_Limit_LowerLimits = new Dictionary<string, List<double>>();
        #endregion
        /// <summary>
        /// Parallel lists filled by WriteFreqIndexXML: entry k of FreqIndex is in MHz and belongs
        /// to the band at entry k of BandIndex.
        /// </summary>
        private List<double> FreqIndex;
        private List<int> BandIndex;

        private CSVDrivingData DatapointCSV;
        private CSVDrivingData CalFileIDCSV;
        private CSVDrivingData CalculationsCSV;
        private CSVDrivingData LimitsCSV;
        private ArrayList CSVSubTests;

        public RXCalBuildXML( IContainer container )
            : base( container )
            {
            }
        public RXCalBuildXML()
            {
            }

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
        /// Reads B2RXCalFreqIndex.csv and writes B2RXCalFreqIndex.xml, overwriting any existing
        /// file. The output is a FreqIndexRoot element holding two lists of FreqBandPair elements:
        /// one for the original release columns and one for the B2.2 columns.
        /// </summary>
        private void WriteFreqIndexXML()
            {
            List<double> B2_2_FreqIndex;
            List<int> B2_2_BandIndex; 

            string CSVFileLoc = ConfigurationService.WorkingDirectory + "\\csv\\";

            CSVDrivingData FreqIndexCSV = new CSVDrivingData(CSVFileLoc + "B2RXCalFreqIndex.csv");

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.ConformanceLevel = ConformanceLevel.Document;
            using FileStream fStream = File.Open(CSVFileLoc + "B2RXCalFreqIndex.xml", FileMode.Create, FileAccess.Write);
            XmlWriter writer = XmlWriter.Create(fStream, settings);

            // Each key identifies one CSV row. A row can add a point to the original list, the
            // B2.2 list, both or neither, depending on its two "Use Freq" flags.
            ArrayList keyList = FreqIndexCSV.GetKeyDataList();

            FreqIndex = new List<double>();
            BandIndex = new List<int>();
            B2_2_FreqIndex = new List<double>(); 
            B2_2_BandIndex = new List<int>();  
             
            string key;
            for (int i = 0; i < keyList.Count; i++)
                {
                Dictionary<string, string> value = new Dictionary<string, string>();

                key = keyList[i].ToString();
                FreqIndexCSV.GetData(key, "Use Freq", out int useAlignFreq);

                // Only rows flagged 1 contribute, and they keep CSV order, so FreqIndex and
                // BandIndex stay aligned index by index.
                if(useAlignFreq == 1)
                    {
                    FreqIndexCSV.GetData(key, "Frequency (MHz)", out double alignFreq);
                    FreqIndexCSV.GetData(key, "HW Band", out int alignBand);

                    FreqIndex.Add(alignFreq);
                    BandIndex.Add(alignBand);
                    }

                FreqIndexCSV.GetData(key, "B2.2 Use Freq", out useAlignFreq);

                if (useAlignFreq == 1)
                    {
                    FreqIndexCSV.GetData(key, "B2.2 Frequency (MHz)", out double alignFreq);
                    FreqIndexCSV.GetData(key, "B2.2 HW Band", out int alignBand);

                    B2_2_FreqIndex.Add(alignFreq);
                    B2_2_BandIndex.Add(alignBand);
                    }
                }

            writer.WriteStartDocument();
            writer.WriteStartElement("FreqIndexRoot");
            writer.WriteStartElement("B2OrigRelease_FreqIndex");

            for (int i = 0; i < FreqIndex.Count; i++)
                {
                writer.WriteStartElement("FreqBandPair");

                // Stores MHz as whole Hz. For example, 2400.5 MHz becomes 2400500000.
                // Convert.ToInt64 rounds any fractional Hz to the nearest integer.
                Int64 freqInHz = Convert.ToInt64(FreqIndex[i] * 1E6);

                // Invariant culture keeps the numbers free of locale-specific formatting.
                writer.WriteElementString("Frequency", freqInHz.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Band", BandIndex[i].ToString(CultureInfo.InvariantCulture));

                writer.WriteEndElement();
                }

            // Closes the original-release list before the B2.2 list is opened as a sibling under
            // the root.
            writer.WriteEndElement();

            writer.WriteStartElement("B2.2Release_FreqIndex");

            for (int i = 0; i < B2_2_FreqIndex.Count; i++)
                {
                writer.WriteStartElement("FreqBandPair");

                Int64 freqInHz = Convert.ToInt64(B2_2_FreqIndex[i] * 1E6);

                writer.WriteElementString("Frequency", freqInHz.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Band", B2_2_BandIndex[i].ToString(CultureInfo.InvariantCulture));

                writer.WriteEndElement();
                }

            writer.WriteEndElement();

            // Closes FreqIndexRoot.
            writer.WriteEndElement();

            writer.WriteEndDocument();
            // The writer buffers its output and is not disposed, so Flush must run before the
            // stream is closed, or the XML would not reach the file.
            writer.Flush();
            fStream.Close();
            }

        /// <summary>
        /// Converts B2RXCalDatapoints.csv to XML using the listed columns, then reads the XML back
        /// as one dictionary per datapoint.
        /// </summary>
        private void WriteDatapointXML()
            {
            string CSVFileLoc = ConfigurationService.WorkingDirectory + "\\csv\\";
            string xmlFileName = "B2RXCalDatapoints.xml";
            string csvFileName = "B2RXCalDatapoints.csv";

            List<string> fields = new List<string>();
            fields.Add("Measurement");
            fields.Add("FE Gain State");
            fields.Add("FD Amplitude");
            fields.Add("HD Amplitude");
            fields.Add("Upper Limit");
            fields.Add("Lower Limit");
            fields.Add("Units");

            M9430xUtils.GenericCSVListToXML(CSVFileLoc + csvFileName, CSVFileLoc + xmlFileName, fields);

            List<Dictionary<string, string>> datapoints = M9430xUtils.ReadGenericXMLDatapoints(CSVFileLoc + xmlFileName);
            }

        /// <summary>
        /// Same conversion for the per-FE-gain-state cal file IDs of the FD1–FD4 and HD1–HD2 ports.
        /// </summary>
        private void WriteCalFileIDXML()
            {
            string CSVFileLoc = ConfigurationService.WorkingDirectory + "\\csv\\";
            string xmlFileName = "B2RXPortCalCalFileIDs.xml";
            string csvFileName = "B2RXPortCalCalFileIDs.csv";

            List<string> fields = new List<string>();
            fields.Add("FE Gain State");
            fields.Add("FD1");
            fields.Add("FD2");
            fields.Add("HD1");
            fields.Add("HD2");
            fields.Add("FD3");
            fields.Add("FD4");

            M9430xUtils.GenericCSVListToXML(CSVFileLoc + csvFileName, CSVFileLoc + xmlFileName, fields);

            List<Dictionary<string, string>> datapoints = M9430xUtils.ReadGenericXMLDatapoints(CSVFileLoc + xmlFileName);
            }

        /// <summary>
        /// Converts two IF slope cal CSVs, one for datapoints and one for frequency points, each
        /// with its own column list. It reads each one back and logs the counts at Detailed
        /// verbosity.
        /// </summary>
        private void WriteIfCalXML()
            {
            string CSVFileLoc = ConfigurationService.WorkingDirectory + "\\csv\\";

            string datapointsXML = CSVFileLoc + "B2p2RxIfSlopeCalDatapoints.xml";
            string freqPointsXML = CSVFileLoc + "B2p2RxIfSlopeCalFreqIndex.xml";

            string datapointsCSV = CSVFileLoc + "B2p2RxIfSlopeCalDatapoints.csv";
            string freqPointsCSV = CSVFileLoc + "B2p2RxIfSlopeCalFreqIndex.csv";

            List<string> fields = new List<string>();
            fields.Add("Measurement");
            fields.Add("Port");
            fields.Add("IF Path");
            fields.Add("IF Offset");

            List<string> freqFields = new List<string>();
            freqFields.Add("Freq");
            freqFields.Add("B40M");
            freqFields.Add("B80M");
            freqFields.Add("B160M");
            freqFields.Add("B40MB8");
            freqFields.Add("B80MB8");
            freqFields.Add("B160MB8");
            freqFields.Add("B40M Order");
            freqFields.Add("B80M Order");
            freqFields.Add("B160M Order");
            freqFields.Add("D80");
            freqFields.Add("Band Lock");
            freqFields.Add("KT Band");
            freqFields.Add("Ampl");
            freqFields.Add("Lower Limit");
            freqFields.Add("Upper Limit");

            M9430xUtils.GenericCSVListToXML(datapointsCSV, datapointsXML, fields);

            List<Dictionary<string, string>> datapoints = M9430xUtils.ReadGenericXMLDatapoints(datapointsXML);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Number of Rx IF Slope Cal Datapoints read: " + datapoints.Count.ToString());

            M9430xUtils.GenericCSVListToXML(freqPointsCSV, freqPointsXML, freqFields);

            List<Dictionary<string, string>> freqPoints = M9430xUtils.ReadGenericXMLDatapoints(freqPointsXML);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Number of Rx IF Slope Cal Freqs read: " + freqPoints.Count.ToString());
            }

        /// <summary>
        /// Uses bare file names, which resolve against the process's current directory rather than
        /// the csv folder.
        /// </summary>
        private void GenericCSVToXMLTest()
            {
            string genericFileName = "generic_csv.csv";
            string xmlSaveFileName = "generic_xml.xml";

            List<string> fields = new List<string>();
            fields.Add("FE Gain State");
            fields.Add("Factory Alignment ID");
            fields.Add("User Full Alignment ID");
            fields.Add("User Fast Alignment ID");

            M9430xUtils.GenericCSVListToXML(genericFileName, xmlSaveFileName, fields);

            List<Dictionary<string, string>> readCal = M9430xUtils.ReadGenericXMLDatapoints(xmlSaveFileName);
            }

        /// <summary>
        /// Runs the five conversions in a fixed order. No exception handling is present, so a
        /// failing step leaves the method before Status is set to Pass and skips the later steps.
        /// The progress bar is sized for 6 steps but advanced after only the first four
        /// conversions.
        /// </summary>
        public override PrimaryOutcome UserRun( object[] vars )
            {
            Status = PrimaryOutcome.Incomplete;

            SetProgressBarTotalSteps( 6 );

            WriteDatapointXML();
            IncrementProgress();

            WriteCalFileIDXML();
            IncrementProgress();

            WriteFreqIndexXML();
            IncrementProgress();

            WriteLimitsXML();
            IncrementProgress();

            WriteIfCalXML();

            Status = PrimaryOutcome.Pass;
            return Status;
            }
        }
    }
