/*
 * Runs two receiver alignment pieces on the DUT in order, step cal and then IF attenuator cal, as
 * algorithm 80, the same value as UtilitiesEnum.ExecuteRxAlignments. Each piece follows the same
 * pattern. It runs the piece, waits for operation complete and reads the error number. It stores
 * the result under that piece's own code only when the number is zero. The IF attenuator piece
 * runs only if the step cal left Status other than Failed. Any exception marks the run as failed.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.TMFramework.Measurements;
using Agilent.TMFramework.Measurements.Configurations;
using Agilent.Apa.Framework.IOLibrary;
using Agilent.TMFramework.InstrumentIOInterfaces;
using static Agilent.Apa.MfgTools.MfgUtils.LoggingUtils;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.MfgTools.MfgUtils.Limits;
using Agilent.Apa.Modular;
using Agilent.CalTest.ModuleCommon;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [CalTestAlgorithm(80, "Execute step cal and IF atten cal")]
    [DesignerCategory("Code")]
    class ExecuteReceiverAlignments : M9430xCalibrationBase
    {
        public ExecuteReceiverAlignments()
        {
        }

        public ExecuteReceiverAlignments(IContainer container)
            : base(container)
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
            // Releases latches on the DUT with the "ALL" argument; this override does not call the
            // base cleanup.
            Dut.UnlockLatch("ALL");
        }

        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(params object[] passParameters)
        {
            // The error queue is cleared first so that errors left over from earlier commands are
            // not read as failures of these pieces. The 500000 ms timeout (500 s) covers the long
            // alignment commands.
            try
            {
                //Clear the error queue at the beginning of this test
                Dut.ClearErrorQueue();

                //Step Cal
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Starting Step Cal");

                //Increase SCPI Time Out:
                Dut.TimeOut_ms = 500000;

                //Run Cal:
                Dut.RunAlignmentPiece("StepCal");

                //Wait for Operation Completion:
                Dut.OperationComplete();

                //Check instrument status and store results if no errors.
                int Errorcode = Dut.GetErrorNumber();

                // An error number of zero stores the step cal under code 6082 and records a pass.
                // Any other value records a failure, and nothing is stored.
                if (Errorcode == 0)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Cal Complete.  Storing result");
                    Dut.StoreCal(6082);
                    this.UpdateStatus(true);
                }
                else
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Step Cal caused error number " + Errorcode.ToString() + ".  Cal will Fail");
                    this.UpdateStatus(false);
                }

                //IF Attenuator Calibration:
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Starting IF Atten Cal");
                // The IF attenuator cal runs only if Status is not Failed at this point, so a
                // failed step cal skips it. The "Starting IF Atten Cal" line above is logged
                // either way.
                if (this.Status != PrimaryOutcome.Failed)
                {
                    //Run Cal:
                    Dut.RunAlignmentPiece("IfAttenuator");

                    //Wait for Operation Completion:
                    Dut.OperationComplete();

                    //Check instrument status and store results if no errors.
                    Errorcode = Dut.GetErrorNumber();

                    // Uses the same zero check as the step cal, but stores under code 6101.
                    if (Errorcode == 0)
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Cal Complete.  Storing result");
                        Dut.StoreCal(6101);
                        this.UpdateStatus(true);
                    }
                    else
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "IF Attenuator Cal caused error " + Errorcode.ToString() + ".  Cal will Fail");
                        this.UpdateStatus(false);
                    }
                }
            }
            catch
            {
                // An exception from any DUT call records a failure, and the Status below is
                // returned as the outcome.
                this.UpdateStatus(false);
            }           

            return this.Status;
        }
    }
}
