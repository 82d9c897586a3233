/*
 * Tests of Cannon 2 receiver alignment operations 204, 205 and 206, which judge the gains stored
 * in files 6121, 6621 and 6771 against limits. StoreAlignment first writes a set of values that
 * passes. Each test then changes one stored gain, fails an alignment piece, or requests an abort,
 * and checks the outcome and the STATUS lines in the output.
 */
using System.Text.RegularExpressions;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class RxAlignmentCannon2Tests
    {
        [Fact]
        public void Alignment200PassesWithEveryStoredGainInsideItsLimit()
        {
            using (Bench bench = new Bench())
            {
                StoreAlignment(bench);

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(204));
                // A STATUS line carries the gain state, band, frequency in MHz, file and datum,
                // here -10, 1, 4500.0, 6771 and -2.
                Assert.Matches(@"STATUS -10;1;4500\.0;6771; Datum=-2;.* HighPass", bench.Output);
            }
        }

        [Fact]
        public void Alignment200FailsWhenOneStoredGainIsOutsideItsLimit()
        {
            using (Bench bench = new Bench())
            {
                StoreAlignment(bench);
                // Index 5 is 3*1+2, the gain of the second point (band 0, 2400 MHz) in file 6621.
                // A value of 0.2 breaks a limit that 0.05 met.
                bench.Dut.WriteCal(6621, 5, 0.2);

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(204));
                Assert.Matches(@"STATUS 0;0;2400\.0;6621; Datum=0\.2;.* HighFail", bench.Output);
            }
        }

        [Fact]
        public void Alignment200FailsBeforeAnyReadWhenThePieceFails()
        {
            using (Bench bench = new Bench())
            {
                StoreAlignment(bench);
                // A failed piece fails the run before any stored gain is read, so no STATUS line
                // appears.
                bench.Dut.FailingAlignmentPieces.Add("RfResponseFactoryRefrence");

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(204));
                Assert.DoesNotContain("STATUS", bench.Output);
            }
        }

        [Fact]
        public void Alignment200JudgesNoMoreGainsAfterAnAbort()
        {
            using (Bench bench = new Bench())
            {
                StoreAlignment(bench);

                // With an abort requested, exactly one STATUS line appears, so judging stops after
                // the first gain.
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(204, "AbortRequested=true"));
                Assert.Single(Regex.Matches(bench.Output, "STATUS"));
            }
        }

        [Theory]
        [InlineData(205, "RfResponseFull")]
        [InlineData(206, "RfResponseFast")]
        public void UserAlignmentsRunTheirPieceAndCheckTheirFiles(int operation, string piece)
        {
            using (Bench bench = new Bench())
            {
                StoreAlignment(bench);
                // Index 8 is 3*2+2, the gain of the 4500 MHz point in file 6771. The value 5
                // replaces -2 and fails.
                bench.Dut.WriteCal(6771, 8, 5);

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(operation));
                Assert.Matches(@"STATUS -10;1;4500\.0;6771; Datum=5;.* HighFail", bench.Output);

                bench.Dut.FailingAlignmentPieces.Add(piece);
                // The outcome is not checked here. The run only must judge no gain once the piece
                // fails.
                bench.Run(operation);
                Assert.DoesNotContain("STATUS", bench.Output);
            }
        }

        /// <summary>
        /// Stored alignment data of a good unit: band, frequency (Hz) and gain of three points,
        /// for 32* (file 6121), 0 (6621) and -10 (6771).
        /// </summary>
        private static void StoreAlignment(Bench bench)
        {
            double[] bands = { 0, 0, 1 };
            double[] frequencies = { 1000e6, 2400e6, 4500e6 };
            foreach (var file in new[] { new { Id = 6121, Gain = 8.0 }, new { Id = 6621, Gain = 0.05 }, new { Id = 6771, Gain = -2.0 } })
            {
                for (int point = 0; point < 3; point++)
                {
                    // Each point takes three consecutive values: band at 3*point, frequency at
                    // 3*point+1 and gain at 3*point+2. For example, point 2 of file 6771 writes 1,
                    // 4500e6 and -2 at indices 6, 7 and 8.
                    bench.Dut.WriteCal(file.Id, 3 * point, bands[point]);
                    bench.Dut.WriteCal(file.Id, 3 * point + 1, frequencies[point]);
                    bench.Dut.WriteCal(file.Id, 3 * point + 2, file.Gain);
                }
            }
        }
    }
}
