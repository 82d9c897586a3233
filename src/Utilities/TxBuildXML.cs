/*
 * Converts nine CSV files for the Tx alignment bands into XML files in the working directory's csv
 * folder, reads each XML back, and logs the total number of datapoints. UserRun sets the status to
 * Pass and sets the progress bar total, then calls GenericCSVToXMLTest. That method pairs each CSV
 * path with its XML path and with one of three column-name lists. The default-calibration-array
 * files use mFields, the single attenuation-progression file uses mFields2, and the band-info
 * files use mFields3. Properties expose only the first CSV name, the first XML name and mFields;
 * the other names are fixed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.CalTest.Common;
using Agilent.CalTest.Common.MessageServices;
using Agilent.CalTest.Common.Storage;
using Agilent.CalTest.Common.VeriCenter;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.ModuleCommon.Exceptions;
using Agilent.CalTest.ModuleCommon.RootClasses;
using Agilent.CalTest.ModuleCommon.Units;
using Agilent.CalTest.ModuleCommon.Data;
using Agilent.CalTest.ModuleCommon.DataObjects;
using Agilent.CalTest.ModuleCommon.StaticClasses;
using Agilent.Etms.Drivers.Interfaces.Infinicon;
using Agilent.Etms.MeasurementDrivers.Commands;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.Etms.MeasurementDrivers.Standalone;
using Agilent.Etms.MeasurementDrivers.Standalone.EstablishMeasurements;
using Agilent.Etms.MeasurementDrivers.Standalone.TransmitterMeasurements;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.Runtime.CompilerServices;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TMDeveloper.ComponentModel.Air;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.MutableConfig;
using Agilent.TMFramework.StepEngine;
using Agilent.TMDeveloper.SupportUtilities.Logging;
using Agilent.CalTest.M9430xLC.Utilities;
using Agilent.CalTest.M9430xCalibration.Measurements;
using Agilent.CalTest.ModuleCommon.MBO;
using Agilent.CalTest.M9430xLC;
using Agilent.CalTest.M9430xCalibration.RootClasses;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Utilities
{
    /// <summary>
    /// this is a utility sequence to convert the local-calibration CSVs into XMLs 
    /// </summary>
    [CalTestAlgorithm(10,"Build XML files needed for Tx alignments", OperationTypeEnum.Auxiliary, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    public class TxBuildXML : M9430xCalibrationBase
    {
        #region data Members        
        //B2Tx Files XML's
        private string mXMLfilename = @"\csv\B2TxDefaultCalArrays.xml";
        /// <summary>
        /// Each XML name pairs with the CSV name that has the same numeric suffix; the conversion
        /// writes to this path and then reads the data back from it.
        /// </summary>
        private string mXMLfilename2 = @"\csv\B2TxAttenProgression.xml";
        private string mXMLfilename3 = @"\csv\B2TxBandInfo.xml";
        //B2p2Tx Files XML's
        private string mXMLfilename4 = @"\csv\B2p2TxDefaultCalArrays.xml";
        private string mXMLfilename5 = @"\csv\B2p2TxBandInfo.xml";
        //C2p0Tx Files XML's
        private string mXMLfilename6 = @"\csv\C2p0TxDefaultCalArrays.xml";
        private string mXMLfilename7 = @"\csv\C2p0TxBandInfo.xml";
        //C2p5Tx Files XML's
        private string mXMLfilename8 = @"\csv\C2p5TxDefaultCalArrays.xml";
        private string mXMLfilename9 = @"\csv\C2p5TxBandInfo.xml";        

        //B2Tx Files CSV's
        private string mCSVfilename = @"\csv\B2TxDefaultCalArrays.csv";
        /// <summary>
        /// Every path here starts with a backslash and is appended directly to the working
        /// directory, so a working directory of D:\run gives D:\run\csv\B2TxAttenProgression.csv.
        /// </summary>
        private string mCSVfilename2 = @"\csv\B2TxAttenProgression.csv";
        private string mCSVfilename3 = @"\csv\B2TxBandInfo.csv";
        //B2p2Tx Files CSV's
        private string mCSVfilename4 = @"\csv\B2p2TxDefaultCalArrays.csv";
        private string mCSVfilename5 = @"\csv\B2p2TxBandInfo.csv";
        //C2p0Tx Files CSV's
        private string mCSVfilename6 = @"\csv\C2p0TxDefaultCalArrays.csv";
        private string mCSVfilename7 = @"\csv\C2p0TxBandInfo.csv";
        //C2p5Tx Files CSV's
        private string mCSVfilename8 = @"\csv\C2p5TxDefaultCalArrays.csv";
        private string mCSVfilename9 = @"\csv\C2p5TxBandInfo.csv";
        
        //field names for the xml data points

        private List<string> mFields = new List<string>() { "Frequency (MHz)", "Natural Band", "SW Band", "ATT1 Default (AMP7 path)", "ATT2 Default (AMP7 Path)",
                                                                    "ATT5 Default (AMP7 path)", "ATT6 Default (AMP7 Path)","ATT1 Default (ATT3x Path)",
                                                                    "ATT2 Default (ATT3x Path)","ATT5 Default (ATT3x Path)","ATT6 Default (ATT3x Path)","IQ Target",
                                                                    "Temp Slope Coeff for HD AMP","Temp Slope Coeff for HD PAD","Temp Slope Coeff for FD",
                                                                    "Temp Slope Coeff for Modulator board AMP", "Temp Slope Coeff for Modulator board ATT"};

        /// <summary>
        /// Column names for the attenuation-progression file only; they are passed with
        /// mCSVfilename2 and mXMLfilename2 and nowhere else.
        /// </summary>
        private List<string> mFields2 = new List<string>() { "Att5 bypass path", "Att6 bypass path","Att5 atten path",
                                                                        "Att6 atten path", "Att3x atten path"};

        /// <summary>
        /// Column names shared by all four band-info files: B2, B2p2, C2p0 and C2p5.
        /// </summary>
        private List<string> mFields3 = new List<string>() { "HW Band","SW Band", "SW Band Start", "SW Band Stop" };
        
        #endregion

        #region Constructor
        /// <summary>
        /// Hands the container to the base class constructor; no fields are touched beyond their
        /// initialisers.
        /// </summary>
        public TxBuildXML(IContainer container) : base(container) { }
        /// <summary>
        /// All fields keep their declared initialisers, so a new instance converts the default nine
        /// file pairs.
        /// </summary>
        public TxBuildXML()
        {
                
        }
        #endregion

        #region Properties
        /// <summary>
        /// Replaces only the B2 default-calibration-array XML target; the other eight XML names
        /// cannot be changed from outside.
        /// </summary>
        [Category("User Defined"), Description("Perform full calibration"), Browsable(true)]
        public string XMLfilename
        {
            get { return mXMLfilename; }
            set { mXMLfilename = value; }
        }
        /// <summary>
        /// Replaces only the B2 default-calibration-array CSV source; it must keep the leading
        /// backslash because it is appended directly to the working directory.
        /// </summary>
        [Browsable(true), Description("Perform full calibration"),Category("User Defined")]
        public string CSVfilename
        {
            get { return mCSVfilename; }
            set { mCSVfilename = value; }
        }
        /// <summary>
        /// mFields is used for all four default-calibration-array conversions, so setting this
        /// changes the B2, B2p2, C2p0 and C2p5 outputs together.
        /// </summary>
        [Description("Perform full calibration"),Category("User Defined"), Browsable(true)]
        public List<string> Fields
        {
            get { return mFields; }
            set { mFields = value; }
        }
        #endregion
        #region Override Methods

        /// <summary>
        /// Defers entirely to the base assembly; this class adds nothing at this stage.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        /// <summary>
        /// Defers entirely to the base setup; the class needs no instrument or state preparation of
        /// its own.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
        }

        /// <summary>
        /// The class holds only file names and column lists, so there is nothing to release.
        /// </summary>
        protected override void UserCleanup()
        {
        }
        /// <summary>
        /// Runs nine conversions in a fixed order: B2 arrays, attenuation progression and band
        /// info, then arrays and band info for B2p2, C2p0 and C2p5. Each step builds both paths,
        /// converts using the matching column list, and immediately reads the XML back into a list
        /// of row dictionaries. No exception is caught here, so a failure in one step skips the
        /// later steps and passes up to UserRun.
        /// </summary>
        private void GenericCSVToXMLTest()
        {
            //B2Tx that need an XML for [ATT & TempSlope] [BAND INFO] 
            string csvFile = ConfigurationService.WorkingDirectory + mCSVfilename;
            string xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields);
            // The data is read back from the XML just written, not from the CSV, so the count
            // logged below reflects what was written to the XML.
            List<Dictionary<string, string>> b2DefaultCalArrays = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            // Only B2 has an attenuation-progression file, which is why mFields2 is used just this
            // once.
            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename2;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename2;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields2);
            List<Dictionary<string, string>> b2AttenProgression = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            // Band-info files use the four-column mFields3 list.
            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename3;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename3;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields3);
            List<Dictionary<string, string>> b2BandInfo = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            // The remaining bands repeat the same arrays-then-band-info pattern, without an
            // attenuation-progression file.
            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename4;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename4;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields);
            List<Dictionary<string, string>> b2p2DefaultCalArrays = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename5;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename5;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields3);
            List<Dictionary<string, string>> b2p2BandInfo = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename6;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename6;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields);
            List<Dictionary<string, string>> c2p0DefaultCalArrays = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename7;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename7;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields3);
            List<Dictionary<string, string>> c2p0BandInfo = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename8;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename8;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields);
            List<Dictionary<string, string>> c2p5DefaultCalArrays = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            csvFile = ConfigurationService.WorkingDirectory + mCSVfilename9;
            xmlFile = ConfigurationService.WorkingDirectory + mXMLfilename9;
            M9430xUtils.GenericCSVListToXML(csvFile, xmlFile, mFields3);
            List<Dictionary<string, string>> c2p5BandInfo = M9430xUtils.ReadGenericXMLDatapoints(xmlFile);

            // The nine lists are used only for this total; for example, nine files of 20 rows each
            // would log 180. The message is passed at VERBOSE verbosity.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.VERBOSE, "Number of Datapoints read: " + (b2AttenProgression.Count + b2DefaultCalArrays.Count + b2BandInfo.Count + b2p2DefaultCalArrays.Count + b2p2BandInfo.Count + c2p0DefaultCalArrays.Count + c2p0BandInfo.Count + c2p5DefaultCalArrays.Count + c2p5BandInfo.Count).ToString());
        }
        #endregion

        /// <summary>
        /// The vars argument is not used; all inputs come from the fields and the configured
        /// working directory.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] vars)
        {

            // Status reads Pass before any conversion starts, and the progress bar total is then
            // set to three steps.
            Status = TMFramework.ComponentModel.PrimaryOutcome.Pass;
            SetProgressBarTotalSteps(3);
            GenericCSVToXMLTest();

            // Reached only if every conversion and read-back returned without throwing, and the
            // result is then always Pass.
            Status = TMFramework.ComponentModel.PrimaryOutcome.Pass;
            return Status;
        }
    }
}
