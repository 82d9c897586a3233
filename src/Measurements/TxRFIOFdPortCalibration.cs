/*
 * Registers the transmit RFIO FD port calibration as algorithm 132, matching
 * SourceAlignmentsEnum.RFIOFdPortCal, on top of the shared Cannon 2.0 port calibration base.
 * Assemble, setup and cleanup add nothing to the base. The run passes the fixed port name "FD1" to
 * the base run.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.TMFramework.Measurements;
using Agilent.TMFramework.Measurements.Configurations;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Drivers.Sipm.InstrumentIOInterfaces;
using Agilent.Apa.OpenAutomation.Modular.Agilent_E9402.Switches;
using Agilent.TMFramework.DsdBuilderFramework;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers;
using static Agilent.Apa.MfgTools.MfgUtils.LoggingUtils;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Apa.MfgTools.MfgUtils.Limits;
using Agilent.Apa.Modular;
using static Agilent.Apa.OpenAutomation.Modular.Agilent_E9402.Switches.M9046;
using Agilent.CalTest.ModuleCommon;
using E9393BaseDriver = Agilent.Drivers.Sipm.InstrumentIOInterfaces.Agilent_E9393.Agilent_E9393SignalGenerator;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [CalTestAlgorithm(132, "Tx RFIO FD Port Calibration")]
    [DesignerCategory("Code")]
    public class TxRFIOFdPortCalibration : TxPortCalibrationBaseCannon2p0
    {
        public TxRFIOFdPortCalibration(IContainer container) : base(container)
        {
        }

        public TxRFIOFdPortCalibration() : base()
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
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(params object[] vars)
        {
            // Any arguments from the caller are replaced by the single port name "FD1", so the
            // base run always receives that name. The base run's return value is discarded, and
            // Status is returned instead.
            vars = new object[] { "FD1" };
            base.UserRun(vars);
            return this.Status;
        }
    }
}
