/*
 * Tests of receiver alignment operations 200 (factory align, or verify when Verify=true), 201
 * (user full align) and 202 (user fast align), run on a Bench with simulated instruments. Tests
 * shape the internal analyzer's offset per frequency and then read back the cal arrays stored in
 * the simulated unit and the CSV files written under the bench's "dut" directory. An array size of
 * 1 marks an array that was not written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class RxAlignmentTests
    {
        [Fact]
        public void FactoryAlignWritesMeasuredAndCalculatedCalFilesAndStoresThem()
        {
            using (Bench bench = new Bench())
            {
                // The offset takes the frequency in MHz. For example, at 800 MHz the reading is -5
                // + 800/8000 = -4.9, and at 5900 MHz it is -5 + 0.7375 = -4.2625.
                bench.InternalAnalyzer.Offset_dB = frequency => frequency / 8000;
                bench.Dut.Temperatures["Receiver_DC_A_TEMP"] = 30;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(200));

                // band, frequency (Hz) and value of each B2.2 frequency: measured at -5 dBm
                Assert.Equal(new List<double> { 0, 800e6, -4.9, 0, 2000e6, -4.75, 1, 4000e6, -4.5, 1, 5900e6, -4.2625 }, bench.Dut.GetCalArray("6202"));
                // File 6302 must hold exactly the values of 6202.
                Assert.Equal(bench.Dut.GetCalArray("6202"), bench.Dut.GetCalArray("6302"));
                // -20 = (-10) + (0) + (32*) - (32*)
                Assert.Equal(new List<double> { 0, 800e6, -9.8, 0, 2000e6, -9.5, 1, 4000e6, -9, 1, 5900e6, -8.525 }, bench.Dut.GetCalArray("6204"));
                Assert.Equal(new List<double> { 0, 800e6, 0, 0, 2000e6, 0, 1, 4000e6, 0, 1, 5900e6, 0 }, bench.Dut.GetCalArray("6205"));
                List<double> calInfo = bench.Dut.GetCalArray("6000");
                double date = Convert.ToDouble(DateTime.Now.ToString("yyyyMMdd"));
                // Entries 12 and 13 of file 6000 hold the receiver temperature (30) and the date
                // as a yyyyMMdd number. Entries 26 to 29 repeat that pair twice.
                Assert.Equal(new[] { 30, date }, new[] { calInfo[12], calInfo[13] });
                Assert.Equal(new[] { 30, date, 30, date }, new[] { calInfo[26], calInfo[27], calInfo[28], calInfo[29] });
                foreach (string calFile in new[] { "6201", "6301", "6401" })
                    Assert.True(File.Exists(Path.Combine(bench.Directory, "dut", calFile + ".csv")), calFile);
            }
        }

        [Fact]
        public void FactoryVerifySkipsExternalLoStatesAndWritesNothing()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(200, "Verify=true"));

                Assert.Contains("Skipping verify on state: 32*", bench.Output);
                // No datum line is printed for the 32* state.
                Assert.DoesNotContain("FE Gain State=32*; HWBand", bench.Output);
                Assert.Contains("Measurement=CALIBRATE; FE Gain State=0; HWBand=0; Frequency(MHz)=800; Datum=-5 dBm", bench.Output);
                // In verify mode, neither the data file 6202 nor the info file 6000 is written.
                Assert.Equal(1, bench.Dut.GetCalArraySize("6202"));
                Assert.Equal(1, bench.Dut.GetCalArraySize("6000"));
                Assert.False(Directory.Exists(Path.Combine(bench.Directory, "dut")));
            }
        }

        [Fact]
        public void UserFullAlignWritesItsOwnFilesWithinLimitsWidenedByDeltaE()
        {
            using (Bench bench = new Bench())
            {
                // -7 dBm: below the B2.2 lower limits, inside them less delta E
                bench.InternalAnalyzer.Offset_dB = frequency => -2;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(201));

                // The user run writes 12 values, four frequencies of band, frequency and value, to
                // its own files 6304 and 6403, and leaves the factory file 6202 unwritten.
                Assert.Equal(12, bench.Dut.GetCalArraySize("6304"));
                Assert.Equal(12, bench.Dut.GetCalArraySize("6403"));
                Assert.Equal(1, bench.Dut.GetCalArraySize("6202"));
                // The same -7 dBm readings fail the factory operation, whose limits are not
                // widened.
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(200));
            }
        }

        [Fact]
        public void UserFastAlignRunsItsOwnDatapoints()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(202));

                // The fast run measures no datapoint in gain state 0.
                Assert.DoesNotContain("FE Gain State=0;", bench.Output);
                // With no analyzer offset, each stored value is the measured -5 dBm.
                Assert.Equal(new List<double> { 0, 800e6, -5, 0, 2000e6, -5, 1, 4000e6, -5, 1, 5900e6, -5 }, bench.Dut.GetCalArray("6403"));
                Assert.Equal(1, bench.Dut.GetCalArraySize("6303"));
                Assert.True(File.Exists(Path.Combine(bench.Directory, "dut", "6401.csv")));
            }
        }
    }
}
