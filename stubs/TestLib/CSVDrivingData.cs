// Small working replacement for CSVDrivingData of the Agilent.SAFaultDetectives.TestLib library
// (outside code that cannot be had here). It reads a CSV file whose first row names the columns
// and whose first column keys the rows.
namespace Agilent.SAFaultDetectives.TestLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// A type that fills itself from one keyed row of a CSV driving-data file.
    /// </summary>
    public interface ICSVDrivingDataReadable
    {
        void ReadFromCSV(CSVDrivingData CsvFile, string key);
    }

    public class CSVDrivingData
    {
        private readonly List<string> mColumns = new List<string>();
        private readonly Dictionary<string, string[]> mRows = new Dictionary<string, string[]>();
        private readonly ArrayList mKeys = new ArrayList();

        public CSVDrivingData(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName))
            {
                mColumns.AddRange(reader.ReadLine().Split(','));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;
                    string[] cells = line.Split(',');
                    mRows[cells[0]] = cells;
                    mKeys.Add(cells[0]);
                }
            }
        }

        /// <summary>
        /// The row keys, in file order.
        /// </summary>
        public ArrayList GetKeyDataList()
        {
            return new ArrayList(mKeys);
        }

        /// <summary>
        /// The cell of the keyed row in the named column; false when either is missing.
        /// </summary>
        public bool GetData(string key, string column, out string value)
        {
            string[] cells;
            int index = mColumns.IndexOf(column);
            value = null;
            if (index < 0 || !mRows.TryGetValue(key, out cells) || index >= cells.Length)
                return false;
            value = cells[index];
            return true;
        }

        public bool GetData(string key, string column, out int value)
        {
            string text;
            value = 0;
            return GetData(key, column, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool GetData(string key, string column, out double value)
        {
            string text;
            value = 0;
            return GetData(key, column, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public void Clear()
        {
            mColumns.Clear();
            mRows.Clear();
            mKeys.Clear();
        }
    }
}
