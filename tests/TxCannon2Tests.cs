/*
 * Tests of Cannon 2 transmitter operations: loopback temperature compensation (90, 91), port
 * temperature compensation (92 to 95), port calibration (130 to 132) and amplifier port
 * calibration (133). Each test gives the internal analyzer, spectrum analyzer or power sensor an
 * offset function, and in some cases sets the unit's temperature readings. It then runs the
 * operation and checks the Tx path selected and the CSV file or cal array written.
 */
using System.IO;
using System.Linq;
using Agilent.Etms.MeasurementDrivers;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class TxCannon2Tests
    {
        [Theory]
        [InlineData(90, "LIMITING_AMP", "LOOPBACK2")]
        [InlineData(91, "LOOPBACK", "LOOPBACK1")]
        public void LoopbackTempCompReadsTheInternalAnalyzerAndTheSourceTemperatures(int operation, string path, string txPath)
        {
            using (Bench bench = new Bench())
            {
                // Only the internal analyzer's offset shows up in the results, so the spectrum
                // analyzer's 7 dB is ignored. At 1000 MHz the level is -10 + 1 = -9.0000, and at
                // 2400 MHz it is -10 + 2.4 = -7.6000.
                bench.InternalAnalyzer.Offset_dB = frequency => frequency / 1000;
                bench.SpectrumAnalyzer.Offset_dB = frequency => 7;
                bench.Dut.Temperatures["Source_SourceTemp"] = 31.5;
                bench.Dut.Temperatures["Source_TEMP_RFIO"] = 29.25;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(operation));

                Assert.Equal(txPath, bench.Dut.RfPathSettingTx);
                // Each row after the header holds the frequency, the level to four decimals, and
                // the two source temperatures to two decimals.
                Assert.Equal(new[] { "1000,-9.0000,31.50,29.25", "2400,-7.6000,31.50,29.25", "5800,-4.2000,31.50,29.25" },
                    File.ReadAllLines(Directory.GetFiles(bench.Directory, "TxTempComp_" + path + "_*.csv").Single()).Skip(1));
            }
        }

        [Theory]
        [InlineData(92, "FD2", "1")]
        [InlineData(93, "FD1", "2")]
        [InlineData(94, "HD2", "RFIO3")]
        [InlineData(95, "HD1", "RFIO4")]
        public void PortTempCompReadsTheSpectrumAnalyzer(int operation, string port, string txPath)
        {
            using (Bench bench = new Bench())
            {
                bench.InternalAnalyzer.Offset_dB = frequency => 7;
                // The ports read the spectrum analyzer: -10 - 1000/1000 = -11.0000 at 1000 MHz.
                // The internal analyzer's 7 dB does not appear.
                bench.SpectrumAnalyzer.Offset_dB = frequency => -frequency / 1000;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(operation));

                Assert.Equal(txPath, bench.Dut.RfPathSettingTx);
                Assert.Equal(new[] { "-11.0000", "-12.4000", "-15.8000" },
                    File.ReadAllLines(Directory.GetFiles(bench.Directory, "TxTempComp_" + port + "_*.csv").Single()).Skip(1).Select(line => line.Split(',')[1]));
            }
        }

        [Fact]
        public void TempCompFailsOnAnAbort()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(91, "AbortRequested=true"));
                // After an abort, the result file holds only its header line.
                Assert.Single(File.ReadAllLines(Directory.GetFiles(bench.Directory, "TxTempComp_LOOPBACK_*.csv").Single()));
            }
        }

        [Theory]
        [InlineData(130, "HD1", "RFOUT")]
        [InlineData(131, "HD2", "RFHD")]
        [InlineData(132, "FD1", "RFFD")]
        public void PortCalibrationStoresTheCorrectionOfEachFrequency(int operation, string port, string txPath)
        {
            using (Bench bench = new Bench())
            {
                // The corrections are -1 - f/2000: -1.5 at 1000 MHz, -2.2 at 2400 MHz and -3.9 at
                // 5800 MHz. They are stored on one comma-separated line.
                bench.PowerSensor.Offset_dB = frequency => -1 - frequency / 2000;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(operation));

                Assert.Equal(txPath, bench.Dut.RfPathSettingTx);
                Assert.Equal(new[] { "-1.5,-2.2,-3.9" }, File.ReadAllLines(Path.Combine(bench.Directory, "dut", "Source_" + port + "_PORT_CORRECTION.csv")));
            }
        }

        [Fact]
        public void PortCalibrationWritesNothingWhenAPointIsOutsideItsLimits()
        {
            using (Bench bench = new Bench())
            {
                // Only the 5800 MHz reading (-6) lies outside its limits, and that alone fails the
                // run.
                bench.PowerSensor.Offset_dB = frequency => frequency > 5000 ? -6 : -1;

                Assert.Equal(PrimaryOutcome.Failed, bench.Run(131));

                Assert.False(File.Exists(Path.Combine(bench.Directory, "dut", "Source_HD2_PORT_CORRECTION.csv")));
                // The unit's array keeps its single initial 0, so nothing was stored.
                Assert.Equal(new[] { 0.0 }, bench.Dut.GetCalArray("Source_HD2_PORT_CORRECTION"));
            }
        }

        [Fact]
        public void AmplifierPortCalibrationUsesChannelBOnIqBoardRevision21()
        {
            using (Bench bench = new Bench())
            {
                bench.PowerSensor.Offset_dB = frequency => 1;

                Assert.Equal(PrimaryOutcome.Passed, bench.Run(133));

                // The amplifier calibration must read the power sensor on channel B and store the
                // 1 dB reading for each of the three frequencies.
                Assert.Equal(PwrMtrChannel.B, bench.PowerSensor.Channel);
                Assert.Equal(new[] { 1.0, 1.0, 1.0 }, bench.Dut.GetCalArray("Source_HD1_AMP_PORT_CORRECTION"));
            }
        }
    }
}
