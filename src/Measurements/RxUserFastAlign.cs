/*
 * Configures the receiver fast user alignment as a variant of RxFactoryAlign. After base assembly
 * it replaces the datapoint CSV column and XML file name. It leaves a single entry in each of the
 * cal file ID header, align tag and cal info row lists, and turns on useDeltaE. Setup, cleanup and
 * run pass straight to the base class.
 */
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [CalTestAlgorithm(202, "Receiver fast user alignment", OperationTypeEnum.ReadSyncCoupledOnline, OperationRecoverTypeEnum.RerunAlgorithm)]
    [DesignerCategory("Code")]
    class RxUserFastAlign : RxFactoryAlign
    {
        public RxUserFastAlign(IContainer container) : base(container)
        {
        }

        public RxUserFastAlign() { }


        #region User Setup/CleanUp/Run

        protected override void UserAssemble()
        {
            base.UserAssemble();

            DatapointsCSVColumn = "User Fast Alignment";

            // Each list is cleared first so it holds just this one entry, whatever
            // base.UserAssemble put there.
            CalFileIDsCSVColumnHeaders.Clear();
            CalFileIDsCSVColumnHeaders.Add("User Fast Alignment ID");

            DatapointXmlFileName = "B2RXUserFastAlignDatapoints";

            CalFileIDXmlAlignTag.Clear();
            CalFileIDXmlAlignTag.Add("UserFastAlign");
          
            CalInfoTableRow.Clear();
            CalInfoTableRow.Add(14);


            useDeltaE = true;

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
            return base.UserRun(vars);
        }

        #endregion


    }
}
