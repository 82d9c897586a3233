using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
     /// <summary>
     /// Each class in this file differs only in the path string it hands to TxTempCompBase and in
     /// its algorithm number and display name.
     /// </summary>
     [DesignerCategory("Code")]
     [CalTestAlgorithm(93, "Tx RFIO2 Temp Comp Test", OperationTypeEnum.Adjust)]
     public class TxFd1TempComp : TxTempCompBase
     {

          public TxFd1TempComp(IContainer container) : base(container) { }

          public TxFd1TempComp()
          {
               //
               // Required for Windows.Forms Class Composition Designer support
               //
          }

          /// <summary>
          /// UserAssemble, UserSetup and UserCleanup only forward to the base, so all setup and
          /// cleanup comes from TxTempCompBase.
          /// </summary>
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

          /// <summary>
          /// Whatever the caller passes in vars is replaced, so this test always runs on the "FD1"
          /// path.
          /// </summary>
          public override PrimaryOutcome UserRun(object[] vars)
          {
               // Perform the requested Temp Comp test on the RF path specified in the argument.
               vars = new object[] { "FD1" };
               base.UserRun(vars);

               // The value returned by the base call is discarded; the outcome reported is
               // whatever the base left in Status.
               return base.Status;
          }
     }

     [DesignerCategory("Code")]
     [CalTestAlgorithm(92, "Tx RFIO1 Temp Comp Test", OperationTypeEnum.Adjust)]
     public class TxFd2TempComp : TxTempCompBase
     {

          public TxFd2TempComp(IContainer container) : base(container) { }

          public TxFd2TempComp()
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

          /// <summary>
          /// Incoming vars are replaced with "FD2", so this class always runs on that path.
          /// </summary>
          public override PrimaryOutcome UserRun(object[] vars)
          {
               // Perform the requested Temp Comp test on the RF path specified in the argument.
               vars = new object[] { "FD2" };
               base.UserRun(vars);

               return base.Status;
          }
     }

     [DesignerCategory("Code")]
     [CalTestAlgorithm(95, "Tx RFI/O4 Temp Comp Test", OperationTypeEnum.Adjust)]
     public class TxHd1TempComp : TxTempCompBase
     {

          public TxHd1TempComp(IContainer container) : base(container) { }

          public TxHd1TempComp()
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

          /// <summary>
          /// Incoming vars are replaced with "HD1", so the path never depends on the caller.
          /// </summary>
          public override PrimaryOutcome UserRun(object[] vars)
          {
               // Perform the requested Temp Comp test on the RF path specified in the argument.
               vars = new object[] { "HD1" };
               base.UserRun(vars);

               return base.Status;
          }
     }

     [DesignerCategory("Code")]
     [CalTestAlgorithm(94, "Tx RFI/O3 Temp Comp Test", OperationTypeEnum.Adjust)]
     public class TxHd2TempComp : TxTempCompBase
    {

        public TxHd2TempComp(IContainer container) : base(container) { }

        public TxHd2TempComp()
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

        /// <summary>
        /// Incoming vars are replaced with "HD2", so the path never depends on the caller.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Perform the requested Temp Comp test on the Tx path specified in the argument.
            vars = new object[] { "HD2" };
            base.UserRun(vars);

            return base.Status;
        }
    }
}
