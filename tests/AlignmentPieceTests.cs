/*
 * Runs the two alignment operations on a Bench with a simulated M9430x and checks that both cal
 * files are stored when every piece passes, and that neither is stored when the first piece fails.
 */
using System.IO;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    /// <summary>
    /// RunMiscAlignements (40) and ExecuteReceiverAlignments (80): two alignment pieces, each stored.
    /// </summary>
    public class AlignmentPieceTests
    {
        [Theory]
        [InlineData(40, "7041", "7061")]
        [InlineData(80, "6082", "6101")]
        public void RunsAndStoresBothPieces(int operation, string firstCalFile, string secondCalFile)
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(operation));
                Assert.True(Stored(bench, firstCalFile));
                Assert.True(Stored(bench, secondCalFile));
            }
        }

        [Theory]
        [InlineData(40, "CModeVoltageCal", "7041", "7061")]
        [InlineData(80, "StepCal", "6082", "6101")]
        public void StopsAtAFailingPiece(int operation, string firstPiece, string firstCalFile, string secondCalFile)
        {
            using (Bench bench = new Bench())
            {
                // The simulator queues a -240 hardware error whenever this piece runs, and the run
                // is then expected to end Failed before either store.
                bench.Dut.FailingAlignmentPieces.Add(firstPiece);

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(operation));
                Assert.False(Stored(bench, firstCalFile));
                Assert.False(Stored(bench, secondCalFile));
            }
        }

        private static bool Stored(Bench bench, string calFile)
        {
            // The simulator's StoreCal writes each array as name.csv under the bench's dut folder,
            // so the file exists only after a store.
            return File.Exists(Path.Combine(bench.Directory, "dut", calFile + ".csv"));
        }
    }
}
