// Stand-in for the M9430x transceiver (a device that cannot be had here): a plain simulation that
// lets the modules run. Cal arrays and cal files, by name or by number, are kept in memory and
// loaded from and stored to a folder, one CSV file per array, one row per line. Latches read back
// what was written. SCPI commands go through WriteDevice/ReadDevice with an error queue. The
// source and the internal analyzer (loopback) are in SimulatedSource and SimulatedAnalyzer.
namespace Agilent.Etms.MeasurementDrivers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Agilent.Etms.MeasurementDrivers.Interfaces;

    public class SimulatedSource : IObtSource
    {
        public double Frequency_MHz { get; set; }

        public double Amplitude_dBm { get; set; }

        public bool RFState { get; set; }
    }

    public class SimulatedM9430x : IM9430xDutDriver
    {
        private const string UndefinedHeader = "-113,\"Undefined header\"";

        /// <summary>
        /// Size that an array never written or sized reads with (all zeros).
        /// </summary>
        private const int DefaultCalArraySize = 1;

        /// <summary>
        /// Commands the modules send that the simulation accepts and that change nothing in it.
        /// </summary>
        private static readonly string[] AcceptedCommands =
        {
            "CAL:DATA:DEF", "SERV:RF:PATH:LOOP OFF", "SENS:FEED:RF:PORT:OUTP RFOUT"
        };

        private readonly string mFolder;
        private readonly Dictionary<string, List<List<double>>> mCalArrays = new Dictionary<string, List<List<double>>>();
        private readonly Dictionary<string, double> mLatches = new Dictionary<string, double>();
        private readonly Queue<string> mErrors = new Queue<string>();
        private string mResponse = "";

        /// <param name="folder">Where the stored cal arrays are loaded from and stored to.</param>
        public SimulatedM9430x(string folder)
        {
            mFolder = folder;
            Source = new SimulatedSource();
            Analyzer = new SimulatedAnalyzer(Source);
            RefreshCals();
        }

        public IObtSource Source { get; }

        /// <summary>
        /// The internal analyzer: it reads the source's level in loopback.
        /// </summary>
        public IIqWaveformAnalyzer Analyzer { get; }

        /// <summary>
        /// Board hardware revisions by board number: 137 is the source board (11: Cannon 2.0),
        /// 9093 the IQ board.
        /// </summary>
        public Dictionary<int, int> BoardRevisions { get; } = new Dictionary<int, int> { { 137, 11 }, { (int)IQBoardType.IqBoard_9093, 21 } };

        /// <summary>
        /// Temperatures by ABUS node; a node not set reads 25 C.
        /// </summary>
        public Dictionary<string, double> Temperatures { get; } = new Dictionary<string, double>();

        /// <summary>
        /// Alignment pieces that fail when they run, as on a faulty instrument.
        /// </summary>
        public List<string> FailingAlignmentPieces { get; } = new List<string>();

        public int RfioHwRev { get; set; } = 1;

        public int TimeOut_ms { get; set; }

        public string RfPathSettingTx { get; set; }

        public string RfPathSettingRx { get; set; }

        public string FEGainState { get; set; }

        public bool FEGainStateAutoMode { get; set; }

        public bool RxFlatnessComp { get; set; }

        public bool RxTempComp { get; set; }

        public bool UseTxTemperatureCorrection { get; set; }

        public bool UseTxIfCompCorrection { get; set; }

        public void Reset()
        {
        }

        public int BoardHwRev(int board)
        {
            return BoardRevisions[board];
        }

        public int BoardHwRev(IQBoardType board)
        {
            return BoardHwRev((int)board);
        }

        #region SCPI

        public void WriteDevice(string command)
        {
            Match query = Regex.Match(command, @"^:?SERV:CAL\? *(\w+), *(\d+)$");
            Match piece = Regex.Match(command, "^:?SERV:CAL:PIEC \"(.*)\"$");
            Match store = Regex.Match(command, @"^:?SERV:CAL:STORE (\w+)$");
            if (command == "SYST:ERR?")
                mResponse = mErrors.Count > 0 ? mErrors.Dequeue() : "+0,No error";
            else if (query.Success)
                mResponse = ValueAt(query.Groups[1].Value, int.Parse(query.Groups[2].Value)).ToString("R", CultureInfo.InvariantCulture);
            else if (piece.Success)
                RunAlignmentPiece(piece.Groups[1].Value);
            else if (store.Success)
                StoreCal(store.Groups[1].Value);
            else if (command == "*CLS")
                ClearErrorQueue();
            else if (!AcceptedCommands.Contains(command))
                mErrors.Enqueue(UndefinedHeader);
        }

        public string ReadDevice()
        {
            return mResponse;
        }

        public void OperationComplete(int timeOut_ms = 0)
        {
        }

        public void ClearErrorQueue()
        {
            mErrors.Clear();
        }

        /// <summary>
        /// Takes the oldest error off the queue and gives its number; 0 when there is none.
        /// </summary>
        public int GetErrorNumber()
        {
            return mErrors.Count > 0 ? int.Parse(mErrors.Dequeue().Split(',')[0], CultureInfo.InvariantCulture) : 0;
        }

        public void RunAlignmentPiece(string piece)
        {
            if (FailingAlignmentPieces.Contains(piece))
                mErrors.Enqueue("-240,\"Hardware error; alignment " + piece + " failed\"");
        }

        #endregion

        #region Latches, attenuators and ABUS

        public double ReadLatch(string latch)
        {
            double value;
            return mLatches.TryGetValue(latch, out value) ? value : 0;
        }

        public void WriteLatch(string latch, double value)
        {
            mLatches[latch] = value;
        }

        public void UnlockLatch(string latch)
        {
            if (latch == "ALL")
                mLatches.Clear();
            else
                mLatches.Remove(latch);
        }

        /// <summary>
        /// Every attenuator steps 1 dB per latch count.
        /// </summary>
        public double AttenValue_dB(int latchValue, M9430xAttenuator attenuator)
        {
            return latchValue;
        }

        public void LockRxFrequencyBand(int band)
        {
        }

        public void UnlockRxFrequencyBand()
        {
        }

        public void UnlockTxFrequencyBand()
        {
        }

        public void InitializeAbus()
        {
        }

        public double ReadAbus(string node, int averages, double gain = 1.0, double offset = 0.0)
        {
            double temperature;
            if (!Temperatures.TryGetValue(node, out temperature))
                temperature = 25;
            return temperature * gain + offset;
        }

        public string GenerateDateOfCalString()
        {
            return DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Cal arrays

        public List<double> GetCalArray(string calArray)
        {
            List<List<double>> rows;
            if (!mCalArrays.TryGetValue(calArray, out rows))
                return new List<double>(new double[DefaultCalArraySize]);
            return rows.SelectMany(row => row).ToList();
        }

        public List<List<double>> GetTwoDimCalArray(string calArray)
        {
            List<List<double>> rows;
            if (!mCalArrays.TryGetValue(calArray, out rows))
                return new List<List<double>>();
            return rows.Select(row => new List<double>(row)).ToList();
        }

        public void WriteCalArray(string calArray, List<double> values)
        {
            mCalArrays[calArray] = new List<List<double>> { new List<double>(values) };
        }

        /// <summary>
        /// Writes one value of a one-row array, by name or by cal file number.
        /// </summary>
        public void WriteCal<T>(T calArray, int index, double value)
        {
            List<double> values = GetCalArray(calArray.ToString());
            while (values.Count <= index)
                values.Add(0);
            values[index] = value;
            WriteCalArray(calArray.ToString(), values);
        }

        public void SetCalArraySize(string calArray, int size)
        {
            List<double> values = GetCalArray(calArray);
            values.AddRange(new double[Math.Max(0, size - values.Count)]);
            WriteCalArray(calArray, values.GetRange(0, size));
        }

        public int GetCalArraySize<T>(T calArray)
        {
            return GetCalArray(calArray.ToString()).Count;
        }

        public void InitCalArray(int calFile)
        {
            mCalArrays.Remove(calFile.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores an array, by name or by number, to its file; "ALL" stores every array.
        /// </summary>
        public void StoreCal<T>(T calArray)
        {
            string name = calArray.ToString();
            Directory.CreateDirectory(mFolder);
            foreach (string array in name == "ALL" ? mCalArrays.Keys.ToList() : new List<string> { name })
            {
                IEnumerable<List<double>> rows = mCalArrays.ContainsKey(array) ? mCalArrays[array] : new List<List<double>> { GetCalArray(array) };
                File.WriteAllLines(Path.Combine(mFolder, array + ".csv"),
                    rows.Select(row => string.Join(",", row.Select(value => value.ToString("R", CultureInfo.InvariantCulture)))));
            }
        }

        /// <summary>
        /// Reloads every stored array from the folder.
        /// </summary>
        public void RefreshCals()
        {
            if (!Directory.Exists(mFolder))
                return;
            foreach (string file in Directory.GetFiles(mFolder, "*.csv"))
            {
                mCalArrays[Path.GetFileNameWithoutExtension(file)] = File.ReadAllLines(file)
                    .Where(line => line.Length > 0)
                    .Select(line => line.Split(',').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToList())
                    .ToList();
            }
        }

        private double ValueAt(string calArray, int index)
        {
            List<double> values = GetCalArray(calArray);
            return index < values.Count ? values[index] : 0;
        }

        #endregion
    }
}
