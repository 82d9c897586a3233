namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    using System.ComponentModel;
    using Agilent.CalTest.Common.CommonTypes;
    using Agilent.CalTest.M9430xCalibration.Utilities;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.CalTest.ModuleCommon.Exceptions;
    using Agilent.Apa.MfgTools.MfgUtils;


    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(205, "Cannon2Alignment201", OperationTypeEnum.Calibration, OperationRecoverTypeEnum.None)]
    public class RxAlignment201Cannon2 : RxAlignmentBaseCannon2
    {
        public RxAlignment201Cannon2(IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Constructor that does NOT take a an IContainer as a parameter
        /// </summary>
        public RxAlignment201Cannon2() : base()
        {
        }

        /// <summary>
        /// Called by the framework to request the module configure itself and build its submodule objects
        /// </summary>
        protected override void UserAssemble()
        {
            // Set before base.UserAssemble so the base assembles with this alignment already
            // selected.
            sCurrentAlignment = AlignmentItem.Alignment201;
            base.UserAssemble();
        }

        /// <summary>
        /// Called by the framework to request the module to perform final preparation for being run in a sequence
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
        }

        /// <summary>
        /// Called by the framework to request the module clean up anything it did in UserSetup() and return to its pre-setup state
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
        }


        /// <summary>
        /// Called by the framework to request the execution of the main runtime of a module's algorithm.
        /// </summary>
        /// <param name="vars">A parameter array (can be null) that receives URL-like parameters and dependant module/variable values</param>
        /// <returns>The result of the module</returns>
        public override PrimaryOutcome UserRun(params object[] vars)
        {
            // Do Alignment & Store Data
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Do Alignment...");
            // Each step writes one command, calls OperationComplete, then checks instrument
            // errors. The first error sets Fail and returns without running later steps or
            // base.UserRun. vars is not read.
            Dut.WriteDevice(":SERV:CAL:PIEC \"RfResponseFull\"");
            Dut.OperationComplete();
            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                Status = PrimaryOutcome.Fail;
                return Status;
            }

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Store Data...");
            // Stores follow the alignment in this order. 6771 is written only if 6121 stored
            // without error, and a failure at 6771 leaves 6121 already stored.
            Dut.WriteDevice(":SERV:CAL:STORE 6121");
            Dut.OperationComplete();
            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                Status = PrimaryOutcome.Fail;
                return Status;
            }
            else
            {
                Dut.WriteDevice(":SERV:CAL:STORE 6771");
                Dut.OperationComplete();
                if (M9430xCalUtils.CheckInstErrors(Dut))
                {
                    Status = PrimaryOutcome.Fail;
                    return Status;
                }
            }
          
            // Reached only when every step passed. The base return value is ignored, and Status is
            // returned as the base leaves it.
            base.UserRun(null);
            return Status;
        }
    }
}
