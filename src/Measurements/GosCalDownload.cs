/*
 * Downloads calibration arrays from CSV files to the DUT. UserRun reads C:\CalArrays.csv through
 * GetCalInfo, where each line names one array. For each name it hands C:\<name>.csv to
 * DownloadCsvArrayToDut, which reads one number per line and writes the numbers to the DUT in file
 * order. Any exception during the downloads is logged and makes the outcome Failed, while assembly
 * and setup only call the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.CalTestCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common;
using System.IO;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [CalTestAlgorithm(50, "Gos Cal Download", OperationTypeEnum.Verification, OperationRecoverTypeEnum.UserConfirm)]
    [DesignerCategory("Code")]
    public class GosCalDownload : M9430xCalibrationBase
    {
        /// <summary>
        /// The list file and each array file are looked up in this folder, so the folder path must
        /// end in a separator.
        /// </summary>
        private string mGosCalDir = "C:\\";
        private string mGosCalInfoFile       = "CalArrays.csv";
        public GosCalDownload(IContainer container)
            : base(container)
        {

        }
        public GosCalDownload()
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
        public override PrimaryOutcome UserRun(object[] vars)
        {
            this.Status = PrimaryOutcome.NoResult;

            bool success = true;

            // This call sits outside the try, so a missing list file throws out of UserRun instead
            // of giving Failed.
            List<string> calInfo = GetCalInfo(mGosCalDir + mGosCalInfoFile);
            try
            {
                // Arrays are written in list order, and an exception stops the loop, so arrays
                // written before it stay on the DUT.
                foreach (string calArrayName in calInfo)
                {
                    string fileLocation = mGosCalDir + calArrayName + ".csv";
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Downloading Cal File " + calArrayName + " to DUT.");
                    DownloadCsvArrayToDut(fileLocation, calArrayName);
                }
            }
            catch
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Exception was thrown during Cal Array Download.  Operation will fail.");
                success = false;
            }


            if (success)
            {
                this.Status = PrimaryOutcome.Passed;
            }
            else
                this.Status = PrimaryOutcome.Failed;


            return this.Status;

        }

        private List<string> GetCalInfo(string fileLocation)
        {
            using FileStream fileStream = new System.IO.FileStream(fileLocation, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            StreamReader readCsvArray = new System.IO.StreamReader(fileStream);
            string csvLine;
            List<string> arrayList = new List<string>();

            // The do-while reads a line before it tests EndOfStream, so each line, blank lines
            // included, becomes one array name.
            do
            {
                csvLine = readCsvArray.ReadLine();
                arrayList.Add(Convert.ToString(csvLine));

            } while (readCsvArray.EndOfStream == false);

            return arrayList;
        }
        /// <summary>
        /// Reads one value per line from a CSV file and writes the values to the named or indexed cal array of the DUT.
        /// </summary>
        /// <param name="readFileLocation">Path of the CSV file to read</param>
        /// <param name="calArrayName">Cal Array Name, or its index when numeric</param>
        private void DownloadCsvArrayToDut(string readFileLocation, string calArrayName)
        {
            using FileStream fileStream = new System.IO.FileStream(readFileLocation, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            StreamReader readCsvArray = new System.IO.StreamReader(fileStream);
            string csvLine;
            List<double> arrayList = new List<double>();
            int calArrayIndex;
            bool useIndex;

            // A name that parses as an integer, such as "12", is written by index, and any other
            // text is passed through as the array name.
            if (int.TryParse(calArrayName, out calArrayIndex))
                useIndex = true;
            else useIndex = false;


            do
            {
                csvLine = readCsvArray.ReadLine();
                // Every line must parse as a double, and a blank or non-numeric line throws before
                // any value from this file reaches the DUT; UserRun turns that exception into
                // Failed.
                arrayList.Add(Convert.ToDouble(csvLine));

            } while (readCsvArray.EndOfStream == false);

            // Element i of the array gets the value on line i + 1 of the file, starting at index
            // 0.
            for (int i = 0; i < arrayList.Count; ++i)
            {
                if (useIndex)
                    this.Dut.WriteCal(calArrayIndex, i, arrayList[i]);
                else
                    this.Dut.WriteCal(calArrayName, i, arrayList[i]);
            }

            readCsvArray.Close();
        }       
    }
    
}
