using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.M9430xCalibration
{
    /// <summary>
    /// Datapoint type for reading from and writing to CSV and XML test limits files uesd by most HW test procedures.
    /// Members are listed explicitly rather than accessed by field name to allow interchange
    /// with other file formats easily.  Consistent with .NET naming conventions.
    /// Each subclass adds fields to the file and writing functions.
    /// </summary>
    public class Datapoint: IXmlSerializable, ICSVDrivingDataReadable
    {
        private String mMeasurementField;
        private String mResultUnitsField;
        private Double mUpperLimitField;
        private Double mLowerLimitField;

        #region Constructors
        /// <summary>
        /// A default datapoint has no measurement name or units, and both limits are zero.
        /// </summary>
        public Datapoint()
        {
            Measurement = null;
            UpperLimit = 0;
            LowerLimit = 0;
            ResultUnits = null;
        }
        #endregion
        #region Accessors

        public String Measurement
        {
            get
            {
                return mMeasurementField;
            }
            set
            {
                mMeasurementField = value;
            }
        }

        public String ResultUnits
        {
            get
            {
                return mResultUnitsField;
            }
            set
            {
                mResultUnitsField = value;
            }
        }

        /// <summary>
        /// upper limit for test result
        /// </summary>
        public Double UpperLimit
        {
            get
            {
                return mUpperLimitField;
            }
            set
            {
                mUpperLimitField = value;
            }
        }

        /// <summary>
        /// lower limit for test result
        /// </summary>
        public Double LowerLimit
        {
            get
            {
                return mLowerLimitField;
            }
            set
            {
                mLowerLimitField = value;
            }
        }
        #endregion


        #region Functions
        
        #region CSV

        /// <summary>
        /// For extracting the values from a CSV file and assigning them to a datapoint type
        /// </summary>
        /// <param name="CsvFile"></param>
        /// <param name="key"></param>
        public virtual void ReadFromCSV(CSVDrivingData CsvFile, string key)
        {
            string tempMeasurement;

            // These column headings must match the CSV exactly. The units column is "Units" here,
            // but the XML element is "ResultUnits".
            CsvFile.GetData(key,"Measurement", out tempMeasurement);

            string tempUnit;

            CsvFile.GetData(key, "Units", out tempUnit);

            double tempUpperLimit;

            CsvFile.GetData(key, "Upper Limit", out tempUpperLimit);

            double tempLowerLimit;
            
            CsvFile.GetData(key, "Lower Limit", out tempLowerLimit);

            this.Measurement = tempMeasurement;
            this.ResultUnits = tempUnit;
            this.UpperLimit = tempUpperLimit;
            this.LowerLimit = tempLowerLimit;
        }
        #endregion
        #region XML Read/Write

        /// <summary>
        /// For extracting the comparison data from a datapoint type for example when 
        /// sorting the set of datapoints no the conditions associated with the datapoint
        /// return type is string so it can be concatenated with other data
        /// </summary>
        /// <returns></returns>
        public virtual String ConditionString()
        {
            // The base type compares by measurement name only. A subclass that adds condition
            // fields should override this and FieldsString together, so the labels line up with
            // the values.
            return Measurement;
        }

        /// <summary>
        /// returns string that is formatted for displaying the comparasing fields of a datapoint
        /// </summary>
        /// <returns></returns>
        public virtual String FieldsString()
        {
            return "Measurement";
        }

        
        /// <summary>
        /// For reading the done after the opening TagData element so reader has a certain pointer in it
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadFromXML(XmlReader reader)
        {
            // Elements must come in exactly the order WriteToXML writes them, because
            // ReadElementString throws if the next element has another name. Overrides of the two
            // methods must be kept in step.
            Measurement=reader.ReadElementString("Measurement");
            ResultUnits = reader.ReadElementString("ResultUnits");
            // Double.Parse here and the F4 format in WriteToXML both use the current culture, so a
            // file must be read under the same culture it was written in.
            UpperLimit = Double.Parse(reader.ReadElementString("UpperLimit"));
            LowerLimit = Double.Parse(reader.ReadElementString("LowerLimit"));
        }
        /// <summary>
        /// for writing datapoint data to an XML file
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteToXML(XmlWriter writer)
        {
            writer.WriteElementString("Measurement", Measurement);
            writer.WriteElementString("ResultUnits", ResultUnits);
            // F4 keeps four decimals, so 1.23456 is stored as 1.2346 and does not read back
            // exactly.
            writer.WriteElementString("UpperLimit", UpperLimit.ToString("F4"));
            writer.WriteElementString("LowerLimit", LowerLimit.ToString("F4"));
        }

        
        /// <summary>
        /// IXmlSerializable Interface overidde
        /// Sole reason this interface is implemented so other IXmlSerializable's can 
        /// serialize this type
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {

            reader.MoveToContent();
            // This is captured before ReadStartElement moves past the start tag. An empty element
            // has no end tag, so ReadEndElement must be skipped for it.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                ReadFromXML(reader);
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// IXmlSerialiable Interface overide
        /// Sole reason this interface is implemented so other IXmlSerializable's can 
        /// serialize this type
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            // The enclosing start and end tags come from the serializer, so only the child
            // elements are written here.
            WriteToXML(writer);
        }

        
        /// <summary>
        /// Memebers of this interface are not used in this solution
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // XmlSerializer needs no schema for this type, so null is returned.
            return null;
        }
        #endregion
        #endregion
	}


}
