/*
 * Runs two alignment pieces on the DUT in order, the CM voltage cal and then the IQ map cal, as
 * algorithm 40, matching UtilitiesEnum.RunMiscAlignments. Each piece is started by writing its
 * SCPI command string directly. The code then waits for operation complete and reads the error
 * number, and a zero stores the result under that piece's code. A local flag, not Status, tracks
 * success and decides the returned outcome. A failure or an exception in either piece therefore
 * yields Failed.
 */
using System;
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
    [CalTestAlgorithm(40, "Run CM, IQ Map Alignments")]
    [DesignerCategory("Code")]
    public class RunMiscAlignements : M9430xCalibrationBase
    {
        public RunMiscAlignements(IContainer container)
            : base(container)
        {
        }

        public RunMiscAlignements()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();

            // Turns on analyzer auto ranging after the base setup, so this setting overrides
            // whatever the base setup left.
            Dut.Analyzer.AutoRange = true;

        }

        protected override void UserCleanup()
        {
            Dut.UnlockLatch("ALL");

        }

        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(params object[] vars)
        {
            // Status starts from its default value and becomes Passed only after the IQ map store.
            // The method's return value comes from CalContinue instead.
            this.Status = default(TMFramework.ComponentModel.PrimaryOutcome);
            bool CalContinue = true;

            try
            {
                //Clear the error queue at the beginning of this test
                Dut.ClearErrorQueue();


                //IQ CModeVoltageCal
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Starting IQ CM Cal");

                //Increase SCPI Time Out:
                Dut.TimeOut_ms = 500000;

                //Run Cal:
                Dut.WriteDevice(String.Format(":SERV:CAL:PIEC \"CModeVoltageCal\""));

                //Wait for Operation Completion:
                Dut.OperationComplete();

                //Check instrument status and store results if no errors.
                int Errorcode = Dut.GetErrorNumber();

                // On an error number of zero, the CM result is stored with code 7041. Otherwise
                // CalContinue becomes false, which skips the IQ map piece and forces a Failed
                // return.
                if (Errorcode == 0)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Cal Complete.  Storing result");
                    Dut.WriteDevice(":SERV:CAL:STORE 7041");
                }
                else
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "IQ CM Mode Cal caused error number " + Errorcode.ToString() + ".  Cal will Fail");
                    CalContinue = false;
                }

                //IQ Map Cal

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Starting IQ Map Cal");

                // The IQ map piece runs only if the CM piece succeeded. The "Starting IQ Map Cal"
                // line above is logged either way.
                if (CalContinue)
                {
                    //Run Cal:
                    Dut.WriteDevice(String.Format(":SERV:CAL:PIEC \"IQMap\""));

                    //Wait for Operation Completion:
                    Dut.OperationComplete();

                    //Check instrument status and store results if no errors.
                    Errorcode = Dut.GetErrorNumber();

                    // After storing with code 7061, the code waits for operation complete again
                    // before it marks Status as Passed.
                    if (Errorcode == 0)
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "Cal Complete.  Storing result");
                        Dut.WriteDevice(":SERV:CAL:STORE 7061");
                        Dut.OperationComplete();
                        this.Status = TMFramework.ComponentModel.PrimaryOutcome.Passed;
                    }
                    else
                    {
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Detailed, "IQ Map Cal caused error " + Errorcode.ToString() + ".  Cal will Fail");
                        CalContinue = false;
                    }
                }


            }
            catch
            {
                // An exception at any step clears the flag, so the method returns Failed.
                CalContinue = false;
            }

            // For example, CM error 0 followed by IQ map error 0 leaves CalContinue true and
            // returns Passed. A nonzero CM error returns Failed without running the IQ map piece.
            if (CalContinue)
            {
                return TMFramework.ComponentModel.PrimaryOutcome.Passed;

            }
            else
            {

                return TMFramework.ComponentModel.PrimaryOutcome.Failed;
            }


        }

    }
}
