/*
 * Runs receiver alignment 200 on the instrument: an RF response piece, three stores, a conversion
 * gain piece and one more store. The base class then reads the stored data back and checks it
 * against limits. Each instrument command is followed by an operation-complete wait and an error
 * query, and the first error ends the run as Fail.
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


    /// <summary>
    /// The base constructors read this attribute by reflection, so OperationNumber reports 204 for
    /// this module.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(204, "Cannon2Alignment200", OperationTypeEnum.Calibration, OperationRecoverTypeEnum.None)]
    public class RxAlignment200Cannon2 : RxAlignmentBaseCannon2
    {
        public RxAlignment200Cannon2(IContainer container)
            : base(container)
        {
        }

        public RxAlignment200Cannon2()
            : base()
        {
        }

        protected override void UserAssemble()
        {
            // Must be set before base.UserAssemble, which turns this value into the name
            // "Alignment200" and keeps only the file ID rows whose Meas column matches it; FileIDs
            // and FEGains are built from whatever the field holds at that moment.
            sCurrentAlignment = AlignmentItem.Alignment200;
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
            // Do Alignment & Store Data

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Do Alignment...");
            Dut.WriteDevice(":SERV:CAL:PIEC \"RfResponseFactoryRefrence\"");
            Dut.OperationComplete();
            // OperationComplete waits for the piece to finish so this error query reflects it; on
            // an error the method returns before any store command is sent.
            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                Status = PrimaryOutcome.Fail;
                return Status;
            }

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Store Data...");
            Dut.WriteDevice(":SERV:CAL:STORE 6121");
            Dut.OperationComplete();
            if (M9430xCalUtils.CheckInstErrors(Dut))
            {
                Status = PrimaryOutcome.Fail;
                return Status;
            }
            else
            {
                // The nested else branches send each store only when the previous one raised no
                // instrument error.
                Dut.WriteDevice(":SERV:CAL:STORE 6621");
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
                    else
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Do ConversionGain...");
                        Dut.WriteDevice(":SERV:CAL:PIEC \"ConversionGain\"");
                        Dut.OperationComplete();
                        if (M9430xCalUtils.CheckInstErrors(Dut))
                        {
                            Status = PrimaryOutcome.Fail;
                            return Status;
                        }

                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Normal, "Store Data...");
                        Dut.WriteDevice(":SERV:CAL:STORE 6791");
                        Dut.OperationComplete();
                        if (M9430xCalUtils.CheckInstErrors(Dut))
                        {
                            Status = PrimaryOutcome.Fail;
                            return Status;
                        }
                    }
                }
            }
          
            // Reached only if every command succeeded; base.UserRun resets Status to Pass and sets
            // Fail for any point outside its limits, and that Status is what this method returns.
            base.UserRun(null);
            return Status;
        }
    }
}
