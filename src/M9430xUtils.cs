using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.SAFaultDetectives.TestLib;
using System.Collections;

namespace Agilent.CalTest.M9430xCalibration
{
    /// <summary>
    /// These helpers move test point data between CSV and XML. The generic routines keep every
    /// value as a string keyed by its column or field name.
    /// </summary>
    public static class M9430xUtils
    {

        /// <summary>
        /// For converting a CSV file into an XML file using a list of fields in the order that they will appear in the 
        /// CSV file.
        /// </summary>
        /// <param name="csvfilepath"></param>
        /// <param name="xmlfilepath"></param>
        /// <param name="fields"></param>
        public static void GenericCSVListToXML(string csvfilepath, string xmlfilepath, List<string> fields)
        {
            //Read CSV File into CSVDrivingData object for parsing
            CSVDrivingData CCalFile = new CSVDrivingData(csvfilepath);

            //Create XML object
            XmlWriterSettings InitialSettings = new XmlWriterSettings();
            InitialSettings.Indent = true;
            InitialSettings.ConformanceLevel = ConformanceLevel.Document;

            using FileStream XmlObject = File.Open(xmlfilepath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            XmlWriter WriteXml = XmlWriter.Create(XmlObject, InitialSettings);

            //Initialize list to pull data from CSV file
            ArrayList CCalList = CCalFile.GetKeyDataList();
            List<Dictionary<string, string>> dataList = new List<Dictionary<string, string>>();
            

            // Get the data from  the CSV file for each key.
            for (int i=0;i<CCalList.Count;i++)
            {
                Dictionary<string, string> tempPoint = new Dictionary<string, string>();

                string key = CCalList[i].ToString();
                string data;
                
                //Pull the particular data from each key, as determined by the fields argument
                for (int j=0;j<fields.Count;j++)
                {
                    // Field names come from the fields argument, not from the CSV heading row. A
                    // name that appears twice in fields makes Dictionary.Add throw.
                    CCalFile.GetData(key, fields[j], out data);
                    tempPoint.Add(fields[j], data);
                }
                dataList.Add(tempPoint);
            }

            //Write to XML
            WriteXml.WriteStartDocument();
            // The DatapointsRoot/Datapoint/FieldValuePair(Field, Value) layout is the one
            // ReadGenericXMLDatapoints parses.
            WriteXml.WriteStartElement("DatapointsRoot");

            foreach (Dictionary<string, string> datapoint in dataList)
            {
                WriteXml.WriteStartElement("Datapoint");

                foreach(KeyValuePair<string, string>fieldPair in datapoint)
                {
                    WriteXml.WriteStartElement("FieldValuePair");
                    WriteXml.WriteElementString("Field", fieldPair.Key);
                    WriteXml.WriteElementString("Value", fieldPair.Value);
                    WriteXml.WriteEndElement();
                }
                WriteXml.WriteEndElement();
            }
            WriteXml.WriteEndElement();
            WriteXml.WriteEndDocument();
            // The writer is never disposed, so it must be flushed before the stream is closed or
            // buffered output is lost.
            WriteXml.Flush();
            XmlObject.Close();
        }

        public static List<Dictionary<string, string>>ReadGenericCsvDatapoints(StreamReader DatapointFile)
        {
            List<Dictionary<string, string>> datapointList = new List<Dictionary<string, string>>();
            bool endOfFile = false;

            //Pull the titles from the first row of the CSV file
            string line = DatapointFile.ReadLine();
            // The first line supplies the dictionary keys, so the stream must hold at least this
            // heading line.
            string[] titles = line.Split(',');
            Dictionary<string, string> tempDictionary;

            string[] datapointFields;

            //Read in all the data, adding it to a list of Dictionaries.
            do
            {
                tempDictionary = new Dictionary<string, string>();
                if(DatapointFile.EndOfStream!=true)
                {
                    line = DatapointFile.ReadLine();
                    datapointFields = line.Split(',');
                    // Column 0 is never stored, so a value callers need, such as "Set
                    // Frequencies", cannot be in the first column. A row stops at its first empty
                    // field: "a,915," gives one entry, and any fields after a blank one are
                    // dropped. A row with more fields than headings throws.
                    for(int i=1;i<datapointFields.Length && datapointFields[i] != "";++i)
                        tempDictionary.Add(titles[i], datapointFields[i]);
                
                    // A row with no values still adds an empty dictionary.
                    datapointList.Add(tempDictionary);
                }
                else
                    endOfFile = true;

            }while(endOfFile!=true);

            return datapointList;
        }

        public static List<Dictionary<string, string>> ReadGenericXMLDatapoints(string xmlfilepath)
        {
            List<Dictionary<string, string>> datapointList = new List<Dictionary<string, string>>();
            bool success = true;

            using FileStream XmlObject = File.Open(xmlfilepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

            XmlReaderSettings settings = new XmlReaderSettings();

            // Without this, whitespace nodes from indented files would land in front of the
            // closing tags and break the EndElement checks below.
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(XmlObject, settings);

            // A freshly created reader sits before the first node, so this normally seeks.
            if (reader.LocalName != "DatapointsRoot")
                success = reader.ReadToFollowing("DatapointsRoot");
            if (success==true)
            {
                reader.ReadStartElement();

                // Every child of the root must be a Datapoint, and every child of a Datapoint must
                // be a FieldValuePair holding Field then Value. Anything else throws.
                while (reader.NodeType != XmlNodeType.EndElement) //reads until the end of the list
                {
                    Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
                    reader.ReadStartElement("Datapoint");

                    while(reader.NodeType != XmlNodeType.EndElement)
                    {
                        reader.ReadStartElement("FieldValuePair");

                        string fieldString=reader.ReadElementString("Field");
                        string valueString=reader.ReadElementString("Value");
                        reader.ReadEndElement();
                        
                        // A field repeated within one datapoint throws.
                        tempDictionary.Add(fieldString, valueString);
                    }
                    reader.ReadEndElement();
                    datapointList.Add(tempDictionary);
                }
            }
            else
            {
                throw new Exception("Unable to seek to first datapoint in XML file.");
            }
            reader.Close();
            XmlObject.Close();
            return datapointList;
        }



        /// <summary>
        /// Reads the items from the csv file and writes them as an XML list
        /// </summary>
        /// <param name="CsvFile"></param>
        /// <param name="XmlFile"></param>
        public static void CSVListToXML<T>(CSVDrivingData CsvFile, XmlWriter XmlFile)
            where T : ICSVDrivingDataReadable, IXmlSerializable, new()
        {
            // The writer must already be inside a document, because only the List element is
            // written here.
            List<T> csvItems = ReadCSVList<T>(CsvFile);

            //Call the function to serialize and write the list
            WriteXmlList(XmlFile, csvItems);
        }

        static public List<T> ReadCSVList<T>(CSVDrivingData CsvFile)
            where T : ICSVDrivingDataReadable, new()
        {
            //Declare result
            List<T> csvDatapointList = new List<T>();

            T itemToRead;

            //For each set of conditions in csv...
            ArrayList listKeys = CsvFile.GetKeyDataList();
            // One new T is created per key, in the order the CSV lists its keys.
            for (int keyIndex = 0; keyIndex < listKeys.Count; ++keyIndex)
            {
                string key = listKeys[keyIndex].ToString();
                
                    //instantiate new generic type that implements ICSVDrivingDataReadable
                    itemToRead = new T();
                                        
                    itemToRead.ReadFromCSV(CsvFile, key);                   

                    //add list to list of lists for return
                    csvDatapointList.Add(itemToRead);
                

            }
            return csvDatapointList;
        }

        /// <summary>
        /// Reads a list of items from the named CSV file
        /// </summary>
        /// <param name="CsvFileName"></param>
        /// <returns></returns>
        static public List<T> ReadCSVList<T>(string CsvFileName)
            where T : ICSVDrivingDataReadable, new()
        {
            CSVDrivingData CsvFile = new CSVDrivingData(CsvFileName);
            List<T> res = ReadCSVList<T>(CsvFile);
            return res;
        }

        /// <summary>
        /// Writes a list element named after the item type and serializes each item into it
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="items"></param>
        public static void WriteXmlList<T>(XmlWriter writer, List<T> items)
            where T : IXmlSerializable
        {
            XmlSerializer xsItem = new XmlSerializer(typeof(T));

            // The element name is, for example, List.Datapoint. ReadXmlList seeks the same name,
            // so renaming the type makes existing files unreadable.
            string tag = typeof(T).Name;

            writer.WriteStartElement("List." + tag);
            foreach (T item in items)
            {
                // Each item becomes an element named after the type, and the item's WriteXml fills
                // it.
                xsItem.Serialize(writer, item);
            }
            writer.WriteEndElement(); //Datapoint group tag
        }


        /// <summary>
        /// Writes XML header and root, then the list of items; same as other write but takes file path instead of XmlWriter
        /// </summary>
        /// <param name="XmlFilePath"></param>
        /// <param name="items"></param>
        public static void WriteXmlList<T>(string XmlFilePath, List<T> items)
            where T : IXmlSerializable
        {

            using FileStream XmlObject = File.Open(XmlFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);

            //Write the resulting XML file
            XmlWriterSettings InitialSettings = new XmlWriterSettings();
            InitialSettings.Indent = true;
            InitialSettings.ConformanceLevel = ConformanceLevel.Document;

            XmlWriter writer = XmlWriter.Create(XmlObject, InitialSettings);

            writer.WriteStartDocument();
            // ListRoot wraps the list so the file has a single document element.
            writer.WriteStartElement("ListRoot");

            WriteXmlList<T>(writer, items);

            writer.WriteEndElement(); //Datapoint root tag
            writer.WriteEndDocument();

            // As in GenericCSVListToXML, the flush must come before the stream is closed.
            writer.Flush();
            XmlObject.Close();
        }

        /// <summary>
        /// cal file needs header "List." + item type name
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<T> ReadXmlList<T>(XmlReader reader)
            where T : IXmlSerializable
        {
            List<T> itemList = new List<T>();

            T itemBuf;

            bool success = true;
            XmlSerializer xsItems = new XmlSerializer(typeof(T));

            string tag = typeof(T).Name;

            // ReadToFollowing only moves forward, so the reader must be at or before the list
            // element.
            if (reader.LocalName != "List." + tag)
            {
                success = reader.ReadToFollowing("List." + tag);
            }
            if (success == false)
            {
                throw new Exception("Unable to find XML tag for list of " + tag + "s: List." + tag);
            }
            reader.ReadStartElement();

            while (reader.NodeType != XmlNodeType.EndElement) //reads until the end of the list
            {
                // Deserialize consumes one whole item; any other node is stepped over one read at
                // a time.
                if (reader.LocalName == tag)
                {
                    itemBuf = (T)xsItems.Deserialize(reader);
                    itemList.Add(itemBuf);
                }
                else
                {
                    reader.Read();
                }
            }

            reader.ReadEndElement();

            return itemList;
        }

        public static List<T> ReadXmlList<T>(string XmlFilePath)
            where T : IXmlSerializable
        {
            using FileStream XmlObject = File.Open(XmlFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreWhitespace = true;
            readerSettings.ConformanceLevel = ConformanceLevel.Document;

            XmlReader reader = XmlReader.Create(XmlObject, readerSettings);


            List<T> itemList = ReadXmlList<T>(reader);

            reader.Close();
            XmlObject.Close();
            return itemList;


        }
    }
}
