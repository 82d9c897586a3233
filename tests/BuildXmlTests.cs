/*
 * Runs the XML-building operations 0, 1 and 10 on a Bench and reads back what they wrote to the
 * bench's csv folder: datapoint counts, chosen cells, and the limits XML checked against its CSV
 * under both release elements. Two further tests build the RX align XML and then run operation
 * 203. One checks the loopback temperature-data CSV against the frequencies that source board
 * 137's revision selects. The other checks that an index file lacking the board's release ends the
 * run in Error and leaves the file closed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.CalTest.M9430xCalibration;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace M9430xCalibration.Tests
{
    public class BuildXmlTests
    {
        [Fact]
        public void RXBuildXMLWritesEveryFileAndBothReleasesOfTheLimits()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(0));

                // Each of the three datapoint files is read back into RXAlignDatapoint objects, so
                // a file that no longer parses as that type fails here as well as one with a wrong
                // count.
                Assert.Equal(16, M9430xUtils.ReadXmlList<RXAlignDatapoint>(bench.Csv("B2RXFactoryAlignDatapoints.xml")).Count);
                Assert.Equal(13, M9430xUtils.ReadXmlList<RXAlignDatapoint>(bench.Csv("B2RXUserFullAlignDatapoints.xml")).Count);
                Assert.Equal(9, M9430xUtils.ReadXmlList<RXAlignDatapoint>(bench.Csv("B2RXUserFastAlignDatapoints.xml")).Count);
                // These three files are only checked to exist; the file name is the assertion
                // message.
                foreach (string file in new[] { "B2RXAlignCalFileIDs", "B2RXAlignCalcs", "B2RXAlignFreqIndex" })
                    Assert.True(File.Exists(bench.Csv(file + ".xml")), file);
                Assert.Equal(2, M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2p2RxB40mIfSlopeCalDatapoints.xml")).Count);
                Assert.Equal(2, M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2p2RxB40mIfSlopeCalFreqIndex.xml")).Count);
                AssertLimitsAsInCsv(bench.Csv("B2RXAlignLimits.csv"), bench.Csv("B2RXAlignLimits.xml"));
            }
        }

        [Fact]
        public void RXCalBuildXMLWritesEveryFileAndBothReleasesOfTheLimits()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(1));

                Assert.Equal(2, M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2RXCalDatapoints.xml")).Count);
                // Only one cell is checked: the HD2 cal file ID of the first port-cal entry.
                Assert.Equal("6531", M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2RXPortCalCalFileIDs.xml"))[0]["HD2"]);
                Assert.Equal(2, M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2p2RxIfSlopeCalDatapoints.xml")).Count);
                Assert.Equal(2, M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2p2RxIfSlopeCalFreqIndex.xml")).Count);
                Assert.True(File.Exists(bench.Csv("B2RXCalFreqIndex.xml")));
                AssertLimitsAsInCsv(bench.Csv("B2RXCalLimits.csv"), bench.Csv("B2RXCalLimits.xml"));
            }
        }

        [Fact]
        public void TxBuildXMLConvertsTheNineFiles()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(10));

                // Every release prefix is expected to hold the same values, so one set of
                // assertions serves all four.
                foreach (string release in new[] { "B2", "B2p2", "C2p0", "C2p5" })
                {
                    List<Dictionary<string, string>> arrays = M9430xUtils.ReadGenericXMLDatapoints(bench.Csv(release + "TxDefaultCalArrays.xml"));
                    // Assert.Equal compares the sequences in order, so the rows must keep the
                    // 1000, 2400, 5800 order.
                    Assert.Equal(new[] { "1000", "2400", "5800" }, arrays.Select(point => point["Frequency (MHz)"]));
                    Assert.Equal("-12", arrays[2]["IQ Target"]);
                    Assert.Equal("3200", M9430xUtils.ReadGenericXMLDatapoints(bench.Csv(release + "TxBandInfo.xml"))[1]["SW Band Start"]);
                }
                // Index 2 is the third row of the attenuation progression.
                Assert.Equal("30", M9430xUtils.ReadGenericXMLDatapoints(bench.Csv("B2TxAttenProgression.xml"))[2]["Att3x atten path"]);
            }
        }

        [Theory]
        [InlineData(11, new[] { "800", "2000", "4000", "5900" })]
        [InlineData(2, new[] { "1000", "2400", "4500" })]
        public void RxTCDataGatheringAlignMeasuresEveryGainStateAtTheFrequenciesOfTheBoardRelease(int boardRevision, string[] frequencies)
        {
            using (Bench bench = new Bench())
            {
                // Operation 0 builds the XML that 203 reads. The revision is changed only after
                // it, so the build runs at the simulator's default revision.
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(0));
                bench.Dut.BoardRevisions[137] = boardRevision;
                // The internal analyzer then reads the source level plus the frequency in GHz, so
                // each frequency gives a distinct reading; at 2000 MHz it adds 2 dB.
                bench.InternalAnalyzer.Offset_dB = frequency => frequency / 1000;

                // The outcome is not asserted; only the CSV this run writes is checked.
                bench.Run(203);

                // Single fails unless exactly one matching file was written.
                string[] lines = File.ReadAllLines(Directory.GetFiles(bench.Directory, "RXLoopbackTCData_*.csv").Single());
                // Two leading columns, the second holding the frequency, then 38 measured columns.
                Assert.Equal(2 + 38, lines[0].Split(',').Length);
                Assert.Equal(frequencies, lines.Skip(1).Select(line => line.Split(',')[1]));
                // lines[2] is the second data row, so it pairs with frequencies[1]. For revision
                // 11 that is -5 + 2000/1000 = -3, giving "-3.0000"; for revision 2 it is -5 + 2.4,
                // giving "-2.6000".
                string expected = (-5 + double.Parse(frequencies[1]) / 1000).ToString("F4");
                Assert.All(lines[2].Split(',').Skip(2), value => Assert.Equal(expected, value));
            }
        }

        [Fact]
        public void RxTCDataGatheringAlignStopsAndClosesAnIndexFileWithoutItsBoardRelease()
        {
            using (Bench bench = new Bench())
            {
                // The root holds only the original-release element, so with revision 3 the run
                // finds no release element for the board.
                File.WriteAllText(bench.Csv("B2RXAlignFreqIndex.xml"), "<FreqIndexRoot><B2OrigRelease_FreqIndex /></FreqIndexRoot>");
                bench.Dut.BoardRevisions[137] = 3;

                Assert.Equal(PrimaryOutcome.Error, bench.Run(203));
                // Opening with FileShare.None throws if the module left the index file open.
                Bench.AssertClosed(bench.Csv("B2RXAlignFreqIndex.xml"));
            }
        }

        /// <summary>
        /// Each release element holds, for every gain state, the lists of the CSV row.
        /// </summary>
        private static void AssertLimitsAsInCsv(string csvFile, string xmlFile)
        {
            // The header row gives the column positions that the lookups below use by name.
            string[] columns = File.ReadAllLines(csvFile)[0].Split(',');
            XDocument limits = XDocument.Load(xmlFile);
            foreach (string[] row in File.ReadAllLines(csvFile).Skip(1).Select(line => line.Split(',')))
            {
                // The original release reads the unprefixed columns and the B2.2 release reads the
                // same columns prefixed "B2.2 ".
                foreach (var release in new[] { new { Tag = "B2OrigRelease_Limits", Prefix = "" }, new { Tag = "B2.2Release_Limits", Prefix = "B2.2 " } })
                {
                    // Single requires exactly one GainStateLimits element whose FEGainState equals
                    // the row's second cell.
                    XElement gainState = limits.Root.Element(release.Tag).Elements("GainStateLimits")
                        .Single(element => element.Element("FEGainState").Value == row[1]);
                    // Each CSV cell is a semicolon-separated list compared item by item, in order,
                    // with the child elements; "1000;2000" must give two Frequency elements,
                    // "1000" then "2000".
                    Assert.Equal(row[System.Array.IndexOf(columns, release.Prefix + "Frequency List")].Split(';'), gainState.Element("FreqList").Elements("Frequency").Select(e => e.Value));
                    Assert.Equal(row[System.Array.IndexOf(columns, release.Prefix + "Upper Limits")].Split(';'), gainState.Element("UpperLimitList").Elements("UpperLimit").Select(e => e.Value));
                    Assert.Equal(row[System.Array.IndexOf(columns, release.Prefix + "Lower Limits")].Split(';'), gainState.Element("LowerLimitList").Elements("LowerLimit").Select(e => e.Value));
                    Assert.Equal(row[System.Array.IndexOf(columns, release.Prefix + "Delta E")].Split(';'), gainState.Element("DeltaEList").Elements("DeltaE").Select(e => e.Value));
                }
            }
        }
    }
}
