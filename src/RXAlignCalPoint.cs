/*
 * Holds one calibration point, made of a hardware band, a frequency in MHz and a value, and moves
 * it between CSV rows and XML. ReadFromCSV fills it from one keyed CSV row, and WriteXml and
 * ReadXml write and read its three child elements. Through these, M9430xUtils can turn a CSV list
 * into an XML list and back using XmlSerializer, which wraps each point in an element named after
 * the type.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.M9430xCalibration
{
    /// <summary>
    /// Reads and Writes Cal Points, which are composed of Cal Values and their associated frequencies.
    /// In this instance, a cal value can be either an RX frequency amplitude error or an RX KCAL in dBm
    /// </summary>
    public class RXAlignCalPoint: IXmlSerializable, ICSVDrivingDataReadable
    {
        private int mHWBand;
        private double mFreq_MHz;
        private double mCalValue;

        #region Constructors
        public RXAlignCalPoint()
        {
            HWBand = 0;
            Freq_MHz = 0;
            CalValue = 0;
        }

        public RXAlignCalPoint(int band, double freq, double value)
        {
            HWBand = band;
            Freq_MHz = freq;
            CalValue = value;
        }
        #endregion

        #region Accessors
        public int HWBand
        {
            get { return mHWBand; }
            set { mHWBand = value; }
        }

        public double Freq_MHz
        {
            get { return mFreq_MHz; }
            set { mFreq_MHz = value; }
        }

        public double CalValue
        {
            get { return mCalValue; }
            set { mCalValue = value; }
        }
        #endregion

        #region Functions

        #region XML datapoint element
        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("HWBand", HWBand.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Freq", Freq_MHz.ToString(CultureInfo.InvariantCulture));
            // Numbers are written with the invariant culture so that ReadXml parses them the same
            // way on any machine. CalValue is rounded to four decimals, so 1.23456 is stored as
            // 1.2346.
            writer.WriteElementString("CalValue", CalValue.ToString("F4", CultureInfo.InvariantCulture));
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            // The children must appear in the order WriteXml gives them, HWBand, Freq and then
            // CalValue. An empty element throws after its start tag has already been consumed.
            if (isEmptyElement)
            {
                throw new Exception("XML datapoint read failed.  Element is empty.");
            }

            HWBand = Int32.Parse(reader.ReadElementString("HWBand"));
            Freq_MHz = Double.Parse(reader.ReadElementString("Freq"), CultureInfo.InvariantCulture);
            CalValue = Double.Parse(reader.ReadElementString("CalValue"), CultureInfo.InvariantCulture);

            reader.ReadEndElement();
        }
        #endregion

        #region CSV datapoint element
        
        public void ReadFromCSV(CSVDrivingData CsvFile, string key)
        {
            int tempBand;

            // The CSV columns have different names from the XML elements: "HW Band", "Frequency
            // (MHz)" and "Value".
            CsvFile.GetData(key, "HW Band", out tempBand);

            double tempFreq;

            CsvFile.GetData(key, "Frequency (MHz)", out tempFreq);

            double tempVal;

            CsvFile.GetData(key, "Value", out tempVal);

            this.HWBand = tempBand;
            this.Freq_MHz = tempFreq;
            this.CalValue  = tempVal;
        }


        #endregion
        #endregion
    }
}
