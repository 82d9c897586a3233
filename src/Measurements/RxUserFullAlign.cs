/*
 * Configures the receiver full user alignment as a variant of RxFactoryAlign. After base assembly
 * it sets its own datapoint CSV column and XML file name and turns on useDeltaE. It leaves two
 * entries in each of the cal file ID header, align tag and cal info row lists. Setup, cleanup and
 * run pass straight to the base class.
 */
using System.ComponentModel;
using Agilent.TMFramework.ComponentModel;
using Agilent.CalTest.ModuleCommon;

namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    [CalTestAlgorithm(201, "Receiver full user alignment", OperationTypeEnum.ReadSyncCoupledOnline, OperationRecoverTypeEnum.RerunAlgorithm)]
    [DesignerCategory("Code")]
    class RxUserFullAlign : RxFactoryAlign
    {
        public RxUserFullAlign(IContainer container) : base(container)
        {
        }

        public RxUserFullAlign() { }


        #region User Setup/CleanUp/Run

        protected override void UserAssemble()
        {
            base.UserAssemble();

            DatapointsCSVColumn = "User Full Alignment";

            // Each list is cleared before adding, so it holds only these two entries, in the same
            // full-then-fast order across all three lists.
            CalFileIDsCSVColumnHeaders.Clear();
            CalFileIDsCSVColumnHeaders.Add("User Full Alignment ID");
            CalFileIDsCSVColumnHeaders.Add("User Fast Alignment ID");

            DatapointXmlFileName = "B2RXUserFullAlignDatapoints";

            CalFileIDXmlAlignTag.Clear();
            CalFileIDXmlAlignTag.Add("UserFullAlign");
            CalFileIDXmlAlignTag.Add("UserFastAlign");

            CalInfoTableRow.Clear();
            CalInfoTableRow.Add(13);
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
