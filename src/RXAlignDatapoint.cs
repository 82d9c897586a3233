/*
 * Extends Datapoint with a front-end gain state, read from the "FE Gain State" CSV column and the
 * FeGainState XML element. Each override runs the base version first and then handles the extra
 * field, so in XML that field comes after LowerLimit.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.M9430xCalibration
{
    /// <summary>
    /// This Datapoint is similar to the base class, but includes the FE Gain state
    /// </summary>
    public class RXAlignDatapoint : Datapoint
    {
        private String mFeGainState;

        #region Constructors
        public RXAlignDatapoint()
        {
            FeGainState = null;
        }
        #endregion

        #region Accessors

        public String FeGainState
        {
            get
            {
                return mFeGainState;
            }
            set
            {
                mFeGainState = value;
            }
        }

        #endregion

        #region Functions

        #region Condition/Fields-String

        public override String ConditionString()
        {
            // For Measurement "Pout" and gain state "High" this gives "Pout;High", lined up with
            // FieldsString's "Measurement;FE Gain State"; a null gain state leaves "Pout;".
            return base.ConditionString() + ";" + FeGainState;
        }

        public override String FieldsString()
        {
            return base.FieldsString() + ";FE Gain State";
        }

        #endregion

        #region CSV/XML

        public override void ReadFromCSV(CSVDrivingData CsvFile, string key)
        {

            base.ReadFromCSV(CsvFile, key);

            string tempFeGainState;

            CsvFile.GetData(key, "FE Gain State", out tempFeGainState);

            this.FeGainState = tempFeGainState;
        }

        public override void ReadFromXML(XmlReader reader)
        {
            base.ReadFromXML(reader);

            // This read must follow the base read, because the element comes after LowerLimit.
            this.FeGainState = reader.ReadElementString("FeGainState");
        }

        public override void WriteToXML(XmlWriter writer)
        {
            base.WriteToXML(writer);

            writer.WriteElementString("FeGainState", this.FeGainState);
        }

        #endregion
        #endregion
	}
}
