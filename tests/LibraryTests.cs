/*
 * Tests of the shared helpers: the generic CSV and XML readers, the XML list writer, and the
 * instrument error-queue check. Each test builds its input in memory or in a Bench temporary
 * directory, calls one helper and checks the returned values, the console log, or that the file
 * was released. Two tests change process-wide state, the console writer and the current culture,
 * and put it back in a finally block so that a failed assertion cannot leak that state into other
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.CalTest.M9430xCalibration;
using Agilent.CalTest.M9430xCalibration.Utilities;
using Agilent.Etms.MeasurementDrivers;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ReadGenericCsvDatapointsSkipsTheKeyAndStopsAtTheFirstEmptyCell()
        {
            // The first column is the key and is skipped. Row "1" has an empty B cell, so its
            // dictionary stops after A and never reaches C. Row "2" has no empty cell, so it keeps
            // all three values.
            StreamReader csv = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("Key,A,B,C\n1,a,,c\n2,x,y,z\n")));

            List<Dictionary<string, string>> rows = M9430xUtils.ReadGenericCsvDatapoints(csv);

            Assert.Equal(new[] { "A" }, rows[0].Keys);
            Assert.Equal(new[] { "x", "y", "z" }, rows[1].Values);
        }

        [Fact]
        public void CheckInstErrorsReportsAndEmptiesTheErrorQueue()
        {
            SimulatedM9430x dut = new SimulatedM9430x("dut");
            // A freshly created simulated unit has an empty error queue, so the check returns
            // false.
            Assert.False(M9430xCalUtils.CheckInstErrors(dut));

            // Two unknown commands queue two errors, and the log must number the second one "Error
            // 2" with code -113.
            dut.WriteDevice(":SERV:CAL:UNKNOWN");
            dut.WriteDevice(":SERV:CAL:UNKNOWN");
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // The check writes its report to the console, so the output is captured in a
            // StringWriter and the original writer is restored even if the assertion throws.
            Console.SetOut(log);
            try
            {
                Assert.True(M9430xCalUtils.CheckInstErrors(dut));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Error  2: -113,\"Undefined header\"", log.ToString());
            // A second call returns false, which shows that the first call drained the queue.
            Assert.False(M9430xCalUtils.CheckInstErrors(dut));
        }

        [Fact]
        public void XmlReadersCloseAFileThatHoldsNoList()
        {
            using (Bench bench = new Bench())
            {
                string file = Path.Combine(bench.Directory, "other.xml");
                // A root element other than the expected list makes both readers throw.
                File.WriteAllText(file, "<OtherRoot />");

                Assert.ThrowsAny<Exception>(() => M9430xUtils.ReadGenericXMLDatapoints(file));
                // This is checked after the throw, so the reader must release the file on the
                // failing path as well.
                Bench.AssertClosed(file);
                Assert.ThrowsAny<Exception>(() => M9430xUtils.ReadXmlList<RXAlignCalcTerm>(file));
                Bench.AssertClosed(file);
            }
        }

        [Fact]
        public void DatapointTypesRoundTripThroughXmlLists()
        {
            using (Bench bench = new Bench())
            {
                string file = Path.Combine(bench.Directory, "list.xml");

                M9430xUtils.WriteXmlList(file, new List<RXAlignDatapoint> { new RXAlignDatapoint { Measurement = "CALIBRATE", ResultUnits = "dBm", UpperLimit = -3, LowerLimit = -7.25, FeGainState = "32*" } });
                RXAlignDatapoint datapoint = M9430xUtils.ReadXmlList<RXAlignDatapoint>(file).Single();
                // ConditionString joins the measurement and the gain state, giving
                // "CALIBRATE;32*". The limits must come back unchanged.
                Assert.Equal("CALIBRATE;32*;dBm;-3;-7.25", string.Join(";", datapoint.ConditionString(), datapoint.ResultUnits, datapoint.UpperLimit, datapoint.LowerLimit));
                // An empty element is inserted before the written one. The read then returns two
                // items with the written item at index 1, so an empty element does not end the
                // list.
                File.WriteAllText(file, File.ReadAllText(file).Replace("<RXAlignDatapoint>", "<RXAlignDatapoint /><RXAlignDatapoint>"));
                Assert.Equal("CALIBRATE", M9430xUtils.ReadXmlList<RXAlignDatapoint>(file)[1].Measurement);

                CultureInfo culture = CultureInfo.CurrentCulture;
                RXAlignCalPoint point;
                try
                {
                    // Under de-DE, 4500.5 would print as "4500,5". Reading under the invariant
                    // culture requires the file text not to depend on the writer's culture.
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma
                    M9430xUtils.WriteXmlList(file, new List<RXAlignCalPoint> { new RXAlignCalPoint(1, 4500.5, -4.123456) });
                    CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; // read where it was not written
                    point = M9430xUtils.ReadXmlList<RXAlignCalPoint>(file).Single();
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                // CalValue -4.123456 comes back as -4.1235, rounded to four decimals, while the
                // frequency 4500.5 is kept in full.
                Assert.Equal("1;4500.5;-4.1235", string.Join(";", point.HWBand, point.Freq_MHz, point.CalValue));

                M9430xUtils.WriteXmlList(file, new List<RXAlignCalcTerm> { new RXAlignCalcTerm { Sign = "-", State = "32*" } });
                RXAlignCalcTerm term = M9430xUtils.ReadXmlList<RXAlignCalcTerm>(file).Single();
                Assert.Equal("-;32*", term.Sign + ";" + term.State);
            }
        }
    }
}
