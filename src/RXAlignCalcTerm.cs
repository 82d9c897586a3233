using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.M9430xCalibration
{
    /// <summary>
    /// Type for storing calc term needed to calculate total RX KCal value.  
    /// The Sign is either 'positive' or 'negative', and describes how to use this 
    /// Calc Term in the final calcualtion.  State contains the RX KCAL King Index
    /// that describes which KCal arrays to use for
    /// Calculation.  A calc term is essentially a vector of KCal searched arrays.
    /// </summary>
    public class RXAlignCalcTerm: IXmlSerializable, ICSVDrivingDataReadable
    {
        private String mSign;
        private String mState;

        #region Constructors
        public RXAlignCalcTerm()
        {
            Sign = null;
            State = null;
        }
        #endregion

        #region Accessors

        public String Sign
        {
            get { return mSign; }
            set { mSign = value;}
        }

        public String State
        {
            get { return mState; }
            set { mState = value; }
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
            writer.WriteElementString("Sign", Sign);
            // The State property is stored under the element name GainState, but it is read from
            // the CSV column "State".
            writer.WriteElementString("GainState", State);
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            // Captured before ReadStartElement, which moves the reader past the start tag. An
            // empty element has no children or end tag to read, so it is rejected here.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                throw new Exception("XML datapoint read failed.  Element is empty.");
            }

            // Children are read in the order WriteXml writes them, Sign then GainState.
            // ReadElementString throws if the next element has another name.
            Sign = reader.ReadElementString("Sign");
            State = reader.ReadElementString("GainState");

            reader.ReadEndElement();
        }
        #endregion

        #region CSV datapoint element
        public void ReadFromCSV(CSVDrivingData CsvFile, string key)
        {
            //Declare and instantiate input & result buffers
            string tempSign;
            string tempState;

            //Parse fields from CSV file
            CsvFile.GetData(key, "Sign", out tempSign);
            CsvFile.GetData(key, "State", out tempState);

            Sign = tempSign;
            State = tempState;
        }


        #endregion
        #endregion
    }
}
