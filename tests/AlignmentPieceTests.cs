using System.IO;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class AlignmentPieceTests
    {
        [Fact]
        public void RunMiscAlignementsRunsAndStoresBothPieces()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(40));
                Assert.True(Stored(bench, "7041"));
                Assert.True(Stored(bench, "7061"));
            }
        }

        [Fact]
        public void RunMiscAlignementsStopsAtAFailingPiece()
        {
            using (Bench bench = new Bench())
            {
                bench.Dut.FailingAlignmentPieces.Add("CModeVoltageCal");

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(40));
                Assert.False(Stored(bench, "7041"));
                Assert.False(Stored(bench, "7061"));
            }
        }

        [Fact]
        public void ExecuteReceiverAlignmentsRunsAndStoresBothPieces()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(80));
                Assert.True(Stored(bench, "6082"));
                Assert.True(Stored(bench, "6101"));
            }
        }

        [Fact]
        public void ExecuteReceiverAlignmentsStopsAtAFailingPiece()
        {
            using (Bench bench = new Bench())
            {
                bench.Dut.FailingAlignmentPieces.Add("StepCal");

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(80));
                Assert.False(Stored(bench, "6082"));
                Assert.False(Stored(bench, "6101"));
            }
        }

        private static bool Stored(Bench bench, string calFile)
        {
            return File.Exists(Path.Combine(bench.Directory, "dut", calFile + ".csv"));
        }
    }
}
