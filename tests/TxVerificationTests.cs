/*
 * Tests of transmitter verification operations 15 (true frequency file), 20 (Tx power accuracy),
 * 26 (Tx level accuracy from a stored RF response) and 50 (calibration array download). The
 * helpers write the input CSV files and unit arrays. The tests then check the result file contents
 * and STATUS lines, the outcome on failed writes, empty ranges and exceptions, and that every file
 * touched is released afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.CalTest.M9430xCalibration.Measurements;
using Agilent.CalTest.M9430xCalibration.Utilities;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class TxVerificationTests
    {
        [Fact]
        public void CreateB2FrequencyCsvMovesEachSetFrequencyByTheLatchedError()
        {
            using (Bench bench = new Bench())
            {
                // ((200 * 1e7 + 5e8) / 1000 - 2e6) / 1e6 = 0.5 MHz
                bench.Dut.WriteLatch("Source FrequencyErrorHigh", 200);
                bench.Dut.WriteLatch("Source FrequencyErrorLow", 5e8);

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(15));

                // The set frequencies 1000, 2400 and 5800 MHz each move by +0.5 MHz, and every
                // line ends with a comma.
                Assert.Equal(new[] { "Freq(MHz),", "1000.5,", "2400.5,", "5800.5," }, File.ReadAllLines(bench.Csv("B2TrueFrequency.csv")));
                // The input file of set frequencies must be released after the run.
                Bench.AssertClosed(bench.Csv("B2SetFrequency.csv"));
            }
        }

        [Fact]
        public void TxAccuracyWritesARowPerMeasuredFrequency()
        {
            using (Bench bench = new Bench())
            {
                // With 184 threshold columns, both measured columns, 178 (1000 MHz) and 179 (2000
                // MHz), have a bypass threshold.
                WriteTxAccuracyArrays(bench, 184);
                bench.SpectrumAnalyzer.Offset_dB = frequency => -frequency / 1000;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(20));

                string[] lines = File.ReadAllLines(bench.Csv("B2TxPowerAcc.csv"));
                Assert.Equal(3, lines.Length);
                // The header splits into 18 fields, and in the 2000 MHz row all 16 fields after
                // the frequency are 0.
                Assert.Equal(18, lines[0].Split(',').Length);
                Assert.Equal(new[] { "1000", "2000" }, lines.Skip(1).Select(line => line.Split(',')[0]));
                Assert.All(lines[2].Split(',').Skip(1).Take(16), error => Assert.Equal("0", error));
            }
        }

        [Fact]
        public void TxAccuracyFailsAPointOutsideItsLimitsAndMeasuresOnlyTheChosenRange()
        {
            using (Bench bench = new Bench())
            {
                WriteTxAccuracyArrays(bench, 184);
                // the unit's level is 1 dB high below -60 dBm
                bench.SpectrumAnalyzer.Offset_dB = frequency => bench.Dut.Source.Amplitude_dBm < -60 ? 1 : 0;

                // The range 1500 to 2500 MHz leaves only 2000 MHz. A 1 dB error at -61 dBm breaks
                // the ±0.3 limits, while -60 dBm passes.
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(20, "FullCalibration=false", "StartFreq_MHz=1500", "StopFreq_MHz=2500"));

                Assert.Equal(new[] { "Freq(MHz)", "2000" }, File.ReadAllLines(bench.Csv("B2TxPowerAcc.csv")).Select(line => line.Split(',')[0]));
                Assert.Contains("STATUS TxAlignAcc;2000MHz;-60dBm; Datum=0; UL=0.3; LL=-0.3; Passed", bench.Output);
                Assert.Contains("STATUS TxAlignAcc;2000MHz;-61dBm; Datum=1; UL=0.3; LL=-0.3; Failed", bench.Output);
            }
        }

        [Fact]
        public void TxAccuracyEndsInErrorAndLogsTheCauseWhenTheMeasurementThrows()
        {
            using (Bench bench = new Bench())
            {
                // no bypass threshold for the second frequency
                WriteTxAccuracyArrays(bench, 179);

                // The exception from the missing column is turned into an Error outcome, with its
                // message logged.
                Assert.Equal(PrimaryOutcome.Error, bench.Run(20));
                Assert.Contains("ERROR in TxAccuracy: Index was out of range", bench.Output);
            }
        }

        [Theory]
        [InlineData(15, "B2TrueFrequency.csv")]
        [InlineData(20, "B2TxPowerAcc.csv")]
        [InlineData(26, "C2p0TxLevelAcc.csv")]
        public void AVerificationFailsWhenItCannotWriteItsResultFile(int operation, string resultFile)
        {
            using (Bench bench = new Bench())
            {
                WriteTxAccuracyArrays(bench, 184);
                WriteRfResponse(bench, 0.1, 0.1, 0.1);
                // A directory at the result path makes opening that file for writing fail.
                Directory.CreateDirectory(bench.Csv(resultFile));

                Assert.Equal(PrimaryOutcome.Failed, operation == 26 ? RunLevelAccuracy(bench) : bench.Run(operation));
                Assert.Contains("Problem when writing to CSV file.", bench.Output);
            }
        }

        [Theory]
        [InlineData(15, "B2TrueFrequency.csv")]
        [InlineData(20, "B2TxPowerAcc.csv")]
        [InlineData(26, "C2p0TxLevelAcc.csv")]
        public void AVerificationWithNoRowToWriteFailsAndClosesItsResultFile(int operation, string resultFile)
        {
            using (Bench bench = new Bench())
            {
                // The set-frequency file has a header and no rows. Neither range selects a
                // frequency: 3000 to 3500 MHz matches nothing, and for operation 26 the start
                // (1200) lies above the stop (1100).
                File.WriteAllLines(bench.Csv("B2SetFrequency.csv"), new[] { "Key,Set Frequencies" });
                WriteTxAccuracyArrays(bench, 184);
                WriteRfResponse(bench);

                Assert.Equal(PrimaryOutcome.Failed, operation == 26 ? bench.Run(26, "StartFreq_MHz=1200", "StopFreq_MHz=1100")
                    : bench.Run(operation, "FullCalibration=false", "StartFreq_MHz=3000", "StopFreq_MHz=3500"));
                // Even with no row written, the result file must be released.
                Bench.AssertClosed(bench.Csv(resultFile));
            }
        }

        [Fact]
        public void TxLevelAccuracyPassesWhenEveryErrorIsInsideItsLimits()
        {
            using (Bench bench = new Bench())
            {
                // These are the errors of the 1100, 1130 and 1160 MHz steps.
                WriteRfResponse(bench, 0.1, 0.1, 0.1);

                Assert.Equal(PrimaryOutcome.Passed, RunLevelAccuracy(bench));

                string[] lines = File.ReadAllLines(bench.Csv("C2p0TxLevelAcc.csv"));
                Assert.Equal("Freq(MHz),LL,UL,-20 dBm,-30 dBm,-40 dBm,-50 dBm,-60 dBm,", lines[0]);
                // The 1130 MHz row holds the limits ±0.5 and repeats its -20 dBm error, 0.1, at
                // each level from -20 to -60 dBm in 10 dB steps.
                Assert.Equal("1130,-0.5,0.5,0.1,0.1,0.1,0.1,0.1,", lines[2]);
                Bench.AssertClosed(bench.Csv("C2p0TxRfResponse.csv"));
            }
        }

        [Fact]
        public void TxLevelAccuracyFailsWhenOnePointOfTheResponseIsOut()
        {
            using (Bench bench = new Bench())
            {
                // The 0.7 error at 1130 MHz breaks the 0.5 upper limit.
                WriteRfResponse(bench, 0.1, 0.7, 0.1);

                Assert.Equal(PrimaryOutcome.Failed, RunLevelAccuracy(bench));
                Assert.Contains("STATUS TxLevelAccuracy;1130MHz;-20dBm; Datum=0.7; UL=0.5; LL=-0.5; Failed", bench.Output);
            }
        }

        [Theory]
        [InlineData("1.5")]
        [InlineData("-1.5")]
        public void TxLevelAccuracyStepsDownByTheSizeOfAFractionalOrNegativePowerStep(string step)
        {
            using (Bench bench = new Bench())
            {
                WriteRfResponse(bench, 0.1);

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(26, "StartFreq_MHz=1100", "StopFreq_MHz=1100", "LowestPowerLevel_dBm=-23", "PowerStep_dB=" + step));
                // Both steps give the levels -20, -21.5 and -23 dBm, so only the step's size
                // counts, not its sign.
                Assert.Equal("Freq(MHz),LL,UL,-20 dBm,-21.5 dBm,-23 dBm,", File.ReadAllLines(bench.Csv("C2p0TxLevelAcc.csv"))[0]);
            }
        }

        [Fact]
        public void TxBuildXMLAndTxLevelAccuracyRunAgainOnTheSameInstance()
        {
            using (Bench bench = new Bench())
            {
                WriteRfResponse(bench, 0.1);

                // One instance of each operation must pass on a second run as well as the first.
                Assert.Equal(PrimaryOutcome.Passed, bench.RunTwice(new TxBuildXML()));
                Assert.Equal(PrimaryOutcome.Passed, bench.RunTwice(new TxLevelAccuracy { StartFreq_MHz = 1100, StopFreq_MHz = 1100, LowestPowerLevel_dBm = -30 }));
            }
        }

        [Fact]
        public void TxLevelAccuracyStopsInAssembleOnAnUnknownBoardRevision()
        {
            using (Bench bench = new Bench())
            {
                // Revision 7 at index 137 is not a known source revision, so the run ends in
                // Error.
                bench.Dut.BoardRevisions[137] = 7;

                Assert.Equal(PrimaryOutcome.Error, RunLevelAccuracy(bench));
                Assert.Contains("Incorrect source h/w rev 7. Verify will fail.", bench.Output);
            }
        }

        [Fact]
        public void GosCalDownloadWritesArraysByNameAndByNumber()
        {
            using (Bench bench = new Bench())
            {
                Directory.CreateDirectory("C:");
                // CalArrays.csv lists the arrays to download. Each array is read from a file of
                // that name with one value per line, and a name can be a word or a number.
                File.WriteAllLines("C:/CalArrays.csv", new[] { "Source_HD1_PORT_CORRECTION", "6500" });
                File.WriteAllLines("C:/Source_HD1_PORT_CORRECTION.csv", new[] { "0.5", "-0.25", "1.5" });
                File.WriteAllLines("C:/6500.csv", new[] { "7", "8" });

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(50));

                Assert.Equal(new List<double> { 0.5, -0.25, 1.5 }, bench.Dut.GetCalArray("Source_HD1_PORT_CORRECTION"));
                Assert.Equal(new List<double> { 7, 8 }, bench.Dut.GetCalArray("6500"));

                Bench.AssertClosed("C:/CalArrays.csv");

                // A non-numeric value fails the run, and its file must still be released.
                File.WriteAllLines("C:/6500.csv", new[] { "7", "x" });
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(50));
                Bench.AssertClosed("C:/6500.csv");

                File.Delete("C:/6500.csv");
                // A listed array whose file is missing also fails the run.
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(50));
            }
        }

        private static PrimaryOutcome RunLevelAccuracy(Bench bench)
        {
            // The range 1100 to 1160 MHz in 30 MHz steps gives 1100, 1130 and 1160 MHz, each
            // measured from -20 down to -60 dBm.
            return bench.Run(26, "StartFreq_MHz=1100", "StopFreq_MHz=1160", "FreqStep_MHz=30", "LowestPowerLevel_dBm=-60");
        }

        /// <summary>
        /// A unit's measured response: the error at -20 dBm of each frequency step.
        /// </summary>
        private static void WriteRfResponse(Bench bench, params double[] errors)
        {
            // Step i becomes the row at 1100 + 30*i MHz, so errors (0.1, 0.7, 0.1) fall at 1100,
            // 1130 and 1160 MHz.
            File.WriteAllLines(bench.Csv("C2p0TxRfResponse.csv"),
                new[] { "Freq(MHz),-20 dBm" }.Concat(errors.Select((error, step) => (1100 + 30 * step) + "," + error)));
        }

        /// <summary>
        /// The DUT arrays that TxAccuracy reads: 1000 and 2000 MHz from column 178, a bypass threshold of
        /// -60 dBm in each of the given columns.
        /// </summary>
        private static void WriteTxAccuracyArrays(Bench bench, int thresholdColumns)
        {
            const int columns = 184;
            // Only row 2 carries frequencies: 1000 in column 178 and 2000 in column 179. All other
            // cells are 0.
            WriteArray(bench, "Source_SRC_FREQUENCY_INDEX", 3, columns, (row, column) => row == 2 && column == 178 ? 1000 : row == 2 && column == 179 ? 2000 : 0);
            WriteArray(bench, "Source_BYPASS_PATH_THRESHOLD", 1, thresholdColumns, (row, column) => -60);
            foreach (string array in new[] { "BYPASS_PATH_CORRECTION", "ATTEN_PATH_CORRECTION", "ATT1_BYPASS_PATH", "ATT2_BYPASS_PATH", "ATT1_ATTEN_PATH", "ATT2_ATTEN_PATH" })
                WriteArray(bench, "Source_" + array, 86, columns, (row, column) => 3);
            bench.Dut.RefreshCals();
        }

        private static void WriteArray(Bench bench, string name, int rows, int columns, System.Func<int, int, double> value)
        {
            Directory.CreateDirectory(Path.Combine(bench.Directory, "dut"));
            // Each row is written as one line of comma-joined values, in a file named after the
            // array.
            File.WriteAllLines(Path.Combine(bench.Directory, "dut", name + ".csv"),
                Enumerable.Range(0, rows).Select(row => string.Join(",", Enumerable.Range(0, columns).Select(column => value(row, column)))));
        }
    }
}
