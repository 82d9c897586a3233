/*
 * Runs receiver alignment 202: the fast RF response piece and a single store, each followed by an
 * operation-complete wait and an error check. The base class then reads the stored points back and
 * checks them against limits.
 */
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
    [CalTestAlgorithmAttribute(206, "Cannon2Alignment202", OperationTypeEnum.Calibration, OperationRecoverTypeEnum.None)]
    public class RxAlignment202Cannon2 : RxAlignmentBaseCannon2
    {
        public RxAlignment202Cannon2(IContainer container)
            : base(container)
        {
        }

        public RxAlignment202Cannon2() : base()
        {
        }

        protected override void UserAssemble()
        {
            // Set before base.UserAssemble so the file ID rows it loads are the ones whose Meas
            // column is "Alignment202".
            sCurrentAlignment = AlignmentItem.Alignment202;
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(params object[] vars)
        {
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Do Alignment...");
            Dut.WriteDevice(":SERV:CAL:PIEC \"RfResponseFast\"");
            Dut.OperationComplete();
            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                Status = PrimaryOutcome.Fail;
                return Status;
            }

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Store Data...");
            Dut.WriteDevice(":SERV:CAL:STORE 6771");
            Dut.OperationComplete();
            // An error here returns Fail without calling base.UserRun, so no readback or limit
            // status is reported.
            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                Status = PrimaryOutcome.Fail;
                return Status;
            }

            // base.UserRun resets Status to Pass before checking each point, so the returned
            // Status comes only from those limit checks.
            base.UserRun(null);
            return Status;
        }
    }
}
