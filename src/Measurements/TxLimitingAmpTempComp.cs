/*
 * Runs the temperature compensation test on the limiting amplifier path by handing the shared temp
 * comp base a fixed path argument; assembly, setup and cleanup only defer to the base.
 */
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
     [DesignerCategory("Code")]
     [CalTestAlgorithm(90, "Tx Limiting Amp Temp Comp Test", OperationTypeEnum.Adjust)]
     public class TxLimitingAmpTempComp : TxTempCompBase
     {

          public TxLimitingAmpTempComp(IContainer container) : base(container) { }

          public TxLimitingAmpTempComp()
          {
               //
               // Required for Windows.Forms Class Composition Designer support
               //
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

          public override PrimaryOutcome UserRun(object[] vars)
          {
               // Perform the requested Temp Comp test on the RF path specified in the argument.
               vars = new object[] { "LIMITING_AMP" };
               // Any arguments passed in are replaced by the fixed LIMITING_AMP path before the
               // base run, so callers cannot select another path.
               base.UserRun(vars);

               // The outcome is whatever Status the base run left.
               return base.Status;
          }
     }
}
