namespace Agilent.CalTest.M9430xCalibration
{
    /// <summary>
    /// This enum class contains the Adjustments and Verifications that are available in the M9430
    /// </summary>
    public abstract class M9430xCalibrationEnums
    {
        /// <summary>
        /// This enum class contains the Groups of Measurements
        /// </summary>
        public enum AdjustmentGroupsEnum
        {
            /// <summary>
            /// Group values are multiples of 100. Each alignment enum keeps its members inside its
            /// group's hundred (source 1xx, analyzer 2xx, RFIO 3xx, misc 4xx), so a member's group
            /// can be read from its value.
            /// </summary>
            SourceAlignments = 100,
            AnalyzerAlignments = 200,
            RfioAlignments = 300,
            MiscAlignments = 400,            
            Utilities = 800,
            DiagRoutines = 900
        }

        /// <summary>
        /// This enum class contains the different Analyzer Alignments which are available
        /// </summary>
        public enum AnalyzerAlignmentsEnum
        {
            /// <summary>
            /// These values are also used as CalTestAlgorithm ids on the measurement classes. A
            /// value changed here must also be changed on the matching attribute.
            /// </summary>
            FactoryFrontEndAlign = 200,
            FullUserFrontEndAlign = 201,
            FastUserFrontEndAlign = 202,
            TempCompDataAlign = 203,
            Alignment200Cannon2 = 204,
            Alignment201Cannon2 = 205,
            Alignment202Cannon2 = 206,

            RxFd1PortCalPNA = 210,
            RxFd2PortCalPNA = 211,
            RxHd1PortCalPNA = 212,
            RxHd2PortCalPNA = 213,
            RxFd3PortCalPNA = 214,
            RxFd4PortCalPNA = 215,
           
            RxIfB40mCalPNA = 230,
            RxIfB80mCalPNA = 231,
            RxIfB160mCalPNA = 232,

            RxBurstCalPNA = 240,          

        }


        /// <summary>
        /// This enum class contains the different RFIO Alignments which are available
        /// </summary>
        public enum RfioAlignmentsEnum
        {
            CalAbus = 300,
            CalHD1Port = 301,
            CalHD2Port = 302,
            CalFD1Port = 303,
            CalFD2Port = 304
        }

        /// <summary>
        /// This enum class contains the different Source Alignments which are available
        /// </summary>
        public enum SourceAlignmentsEnum
        {
            AttenAlign = 100,
            TempOffsetAlign = 103,

            Fd1PortCal = 104,
            Fd2PortCal = 105,
            Hd1PortCal = 106,
            Hd2PortCal = 107,
            Fd3PortCal = 108,
            Fd4PortCal = 109,

            AttenAlignPxaIqDrive = 111,

            AttenAlignNA = 115,

            Fd1PortCalPNA = 120,
            Fd2PortCalPNA = 121,
            Hd1PortCalPNA = 122,
            Hd2PortCalPNA = 123,
            Fd3PortCalPNA = 124,
            Fd4PortCalPNA = 125,

            //Cannon2.0 Alignment
            RFOutPortCal = 130,
            /// <summary>
            /// RFOutPortCal, RFIOHdPortCal, RFIOFdPortCal and RFOutPortCal_AMP (130 to 133) equal
            /// the CalTestAlgorithm ids of the Tx RF OUT, RFIO HD, RFIO FD and RF OUT AMP port
            /// calibration classes.
            /// </summary>
            RFIOHdPortCal = 131,
            RFIOFdPortCal = 132,
            RFOutPortCal_AMP = 133,
        }

        /// <summary>
        /// This enum class contains the different Misc Alignments which are available
        /// </summary>
        public enum MiscAlignmentsEnum
        {
            ExampleCal = 400,
            DummyCal = 401,
        }

        /// <summary>
        /// This enum class contains the different Utilities which are available
        /// </summary>
        public enum UtilitiesEnum
        {
            /// <summary>
            /// Utility values start at 0 and stay below 100, so they do not collide with any
            /// alignment value.
            /// </summary>
            RXBuildXML = 0,
            RXCalBuildXML = 1,           
            GenericBuildXML = 10,         
            GenerateB2FrequencyCsv = 15,
            TxCalPointVerify = 20,
            TxPnaPowerVerifyByPoint = 21,
            MeasureRfResponse = 25,
            LevelAccuracy = 26,
            TxAttenAlignArrayPostProcess = 30,          
            /// <summary>
            /// Equals the CalTestAlgorithm id (40) of RunMiscAlignements.
            /// </summary>
            RunMiscAlignments = 40,
            GosCalDownload = 50,
            GosCalStore = 60,
            TxPowerVsTime = 70,
            /// <summary>
            /// Equals the CalTestAlgorithm id (80) of ExecuteReceiverAlignments.
            /// </summary>
            ExecuteRxAlignments = 80,


            //Cannon2.0 Alignment Utilities
            TxHD1TempCompTest		= 95,
            /// <summary>
            /// The temperature comp tests are numbered downward from 95, so declaration order is
            /// not value order. All of 90 to 95 are taken.
            /// </summary>
            TxHD2TempCompTest		= 94,
            TxFD1TempCompTest		= 93,
            TxFD2TempCompTest		= 92,

            TxLimitingAmpResponse   = 90,
            TxLoopbackPathResponse  = 91,
        }
    }
}
