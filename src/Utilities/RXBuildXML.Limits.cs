/*
 * Reads the Rx align limits CSV into per-gain-state limit lists for two releases, and writes the
 * same lists to an XML file. The instance WriteLimitsXML picks the files in the working
 * directory's csv folder and passes its eight dictionaries, grouped by release, to the static
 * overload, which RXCalBuildXML also uses. The LimitLists table ties each CSV column to its XML
 * list and item elements and, by row position, to the dictionary that receives it.
 */
namespace Agilent.CalTest.M9430xCalibration.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using System.Xml;

    using Agilent.SAFaultDetectives.TestLib;

    using Agilent.Apa.MfgTools.MfgUtils;

    public partial class RXBuildXML
    {
        /// <summary>
        /// Limit list columns of a limits CSV, with the list and item elements of the limits XML.
        /// The B2.2 release columns carry the prefix "B2.2 ".
        /// </summary>
        private static readonly string[,] LimitLists =
        {
            { "Frequency List", "FreqList", "Frequency" },
            { "Upper Limits", "UpperLimitList", "UpperLimit" },
            { "Lower Limits", "LowerLimitList", "LowerLimit" },
            { "Delta E", "DeltaEList", "DeltaE" },
        };

        private void WriteLimitsXML()
        {
            string WorkingDirectory = ConfigurationService.WorkingDirectory + "\\csv\\";

            LimitsCSV = new CSVDrivingData(WorkingDirectory + "B2RXAlignLimits.csv");
            // These dictionaries must already exist. The writer replaces the entry for each gain
            // state but never creates or clears a dictionary, so gain states missing from this CSV
            // keep their earlier lists.
            WriteLimitsXML(LimitsCSV, WorkingDirectory + "B2RXAlignLimits.xml",
                new[] { Limit_FreqLists, Limit_UpperLimits, Limit_LowerLimits, Limit_DeltaEs },
                new[] { B2_2_Limit_FreqLists, B2_2_Limit_UpperLimits, B2_2_Limit_LowerLimits, B2_2_Limit_DeltaEs });
            // Counts distinct gain states of the original release, so two CSV rows with the same
            // gain state count once.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH, "Number of gain state limits read: " + Limit_FreqLists.Count.ToString());
        }

        /// <summary>
        /// Fills the limit lists of both releases (frequencies, upper limits, lower limits, delta E;
        /// each a dictionary by FE gain state) from a limits CSV, whose lists are separated by ';',
        /// and writes them to the limits XML file.
        /// </summary>
        internal static void WriteLimitsXML(CSVDrivingData limitsCSV, string xmlFile,
            Dictionary<string, List<double>>[] origReleaseLimits, Dictionary<string, List<double>>[] b2_2ReleaseLimits)
        {
            string[] releaseTags = { "B2OrigRelease_Limits", "B2.2Release_Limits" };
            string[] columnPrefixes = { "", "B2.2 " };
            // Index i of these three arrays belongs to one release. For release 1 and the Upper
            // Limits row, the column read is "B2.2 Upper Limits" and its list goes into
            // b2_2ReleaseLimits[1].
            Dictionary<string, List<double>>[][] releaseLimits = { origReleaseLimits, b2_2ReleaseLimits };

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.ConformanceLevel = ConformanceLevel.Document;
            // FileMode.Create overwrites an existing XML file.
            FileStream limits_FileStream = File.Open(xmlFile, FileMode.Create, FileAccess.Write);
            XmlWriter limits_Writer = XmlWriter.Create(limits_FileStream, settings);

            limits_Writer.WriteStartDocument();
            limits_Writer.WriteStartElement("LimitsRoot");
            for (int release = 0; release < releaseTags.Length; release++)
            {
                limits_Writer.WriteStartElement(releaseTags[release]);
                // Every CSV row is read once per release. A row that repeats a gain state writes a
                // second GainStateLimits element but replaces the earlier list in the dictionary.
                foreach (object key in limitsCSV.GetKeyDataList())
                {
                    string gainState;
                    limitsCSV.GetData(key.ToString(), "FE Gain State", out gainState);
                    limits_Writer.WriteStartElement("GainStateLimits");
                    limits_Writer.WriteElementString("FEGainState", gainState);
                    for (int list = 0; list < LimitLists.GetLength(0); list++)
                    {
                        string values;
                        limitsCSV.GetData(key.ToString(), columnPrefixes[release] + LimitLists[list, 0], out values);
                        releaseLimits[release][list][gainState] = new List<double>();
                        limits_Writer.WriteStartElement(LimitLists[list, 1]);
                        foreach (string value in values.Split(';'))
                        {
                            releaseLimits[release][list][gainState].Add(Convert.ToDouble(value));
                            limits_Writer.WriteElementString(LimitLists[list, 2], value);
                        }
                        limits_Writer.WriteEndElement();
                    }
                    limits_Writer.WriteEndElement();
                }
                limits_Writer.WriteEndElement();
            }
            limits_Writer.WriteEndElement();
            limits_Writer.WriteEndDocument();
            // Pushes the writer's buffered text into the stream before the stream is closed.
            limits_Writer.Flush();
            limits_FileStream.Close();
        }
    }
}
