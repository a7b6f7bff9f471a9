// Working replacement of the company server: a WCF service (BasicHttpBinding) that answers the
// app's SOAP calls from the data in data.xml, keeps changes in memory and prints each write.
// Start: TalletoServer [ADDRESS [DATAFILE]], by default http://127.0.0.1:6525/DataService.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace TalletoServer
{
    [DataContract]
    public class RunInfo
    {
        [DataMember] public int EntryCount { get; set; }
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class ScanResultsHashtable
    {
        [DataMember] public string Key { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [ServiceContract]
    public interface IDataService
    {
        [OperationContract] string GetXvalue(string scanner, string parameter);
        [OperationContract] string Information(string type, string scanner, string a, string b);
        [OperationContract] void RegisterScanner(string scanner);
        [OperationContract] RunInfo[] GetRunList(string scanner);
        [OperationContract] ScanResultsHashtable[][] GetRunEntryEquipment(int runId, int index);
        [OperationContract] string[] GetReadOnlyFields();
        [OperationContract] string[] GetDisplayedFields();
        [OperationContract] string SetRunEntry2(int id, string[] values);
        [OperationContract] string PrintbyAsset(string companyCode, string asset, string subnumber, string scanner);
    }

    /// <summary>
    /// data.xml: scanner elements (name, parameter elements, run elements with entry elements of
    /// value elements keyed as the app's asset fields), readonly and displayed field names.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DataService : IDataService
    {
        readonly XElement data;
        readonly TextWriter output;
        readonly HashSet<string> registered = new HashSet<string>();

        public DataService(XElement data, TextWriter output)
        {
            this.data = data;
            this.output = output;
        }

        XElement Scanner(string name) => data.Elements("scanner").FirstOrDefault(s => (string)s.Attribute("name") == name);

        static string Value(XElement entry, string key) =>
            (string)entry.Elements("value").FirstOrDefault(v => (string)v.Attribute("key") == key);

        public string GetXvalue(string scanner, string parameter) =>
            (string)Scanner(scanner)?.Elements("parameter").FirstOrDefault(p => (string)p.Attribute("name") == parameter);

        public string Information(string type, string scanner, string a, string b) =>
            type == "TIME" && (Scanner(scanner) != null || registered.Contains(scanner)) ? DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") : null;

        public void RegisterScanner(string scanner)
        {
            registered.Add(scanner);
            output.WriteLine("RegisterScanner: " + scanner);
        }

        public RunInfo[] GetRunList(string scanner) =>
            (Scanner(scanner)?.Elements("run") ?? Enumerable.Empty<XElement>())
                .Select(r => new RunInfo { Id = (string)r.Attribute("id"), Name = (string)r.Attribute("name"), EntryCount = r.Elements("entry").Count() })
                .ToArray();

        public ScanResultsHashtable[][] GetRunEntryEquipment(int runId, int index)
        {
            var entry = data.Descendants("run").FirstOrDefault(r => (int)r.Attribute("id") == runId)?.Elements("entry").ElementAtOrDefault(index);
            if (entry == null)
            {
                return new ScanResultsHashtable[0][];
            }
            return new[] { entry.Elements("value").Select(v => new ScanResultsHashtable { Key = (string)v.Attribute("key"), Value = v.Value }).ToArray() };
        }

        public string[] GetReadOnlyFields() => data.Elements("readonly").Select(f => f.Value).ToArray();

        public string[] GetDisplayedFields() => data.Elements("displayed").Select(f => f.Value).ToArray();

        /// <summary>
        /// Stores the entry with this ID in the run named by its INVENTORY_ID; a negative ID not yet
        /// in the run is added. "1" stored, "0" nothing changed, "-1" values unreadable or no such entry.
        /// </summary>
        public string SetRunEntry2(int id, string[] values)
        {
            var fields = new Dictionary<string, string>();
            try
            {
                foreach (var value in values ?? new string[0])
                {
                    var item = XElement.Parse(value);
                    var key = item.Elements().First(e => e.Name.LocalName == "Key").Value;
                    fields[key] = item.Elements().FirstOrDefault(e => e.Name.LocalName == "Value")?.Value ?? "";
                }
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException)
            {
                return "-1";
            }
            fields.TryGetValue("INVENTORY_ID", out var runId);
            var run = data.Descendants("run").FirstOrDefault(r => (string)r.Attribute("id") == runId);
            var entry = run?.Elements("entry").FirstOrDefault(e => Value(e, "ID") == id.ToString());
            if (entry == null && (run == null || id >= 0))
            {
                return "-1";
            }
            if (entry == null)
            {
                entry = new XElement("entry");
                run.Add(entry);
            }
            else if (fields.All(f => (Value(entry, f.Key) ?? "") == f.Value))
            {
                return "0";
            }
            foreach (var field in fields)
            {
                entry.Elements("value").Where(v => (string)v.Attribute("key") == field.Key).Remove();
                entry.Add(new XElement("value", new XAttribute("key", field.Key), field.Value));
            }
            output.WriteLine("SetRunEntry2: Lauf " + runId + ", Eintrag " + id + ": " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)));
            return "1";
        }

        public string PrintbyAsset(string companyCode, string asset, string subnumber, string scanner)
        {
            var entry = data.Descendants("entry").FirstOrDefault(e => Value(e, "COMPANYCODE") == companyCode && Value(e, "ASSET") == asset && Value(e, "SUBNUMBER") == subnumber);
            if (entry == null)
            {
                return "0";
            }
            output.WriteLine("PrintbyAsset: Etikett " + companyCode + " " + asset + " " + subnumber + " " + Value(entry, "DESCRIPT") + " für " + scanner);
            return "1";
        }
    }

    public static class Server
    {
        public static ServiceHost Start(string address, string dataFile, TextWriter output)
        {
            var host = new ServiceHost(new DataService(XDocument.Load(dataFile).Root, output), new Uri(address));
            host.AddServiceEndpoint(typeof(IDataService), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "http://127.0.0.1:6525/DataService";
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
            using (Start(address, dataFile, Console.Out))
            {
                Console.WriteLine("TALLETO-Server läuft unter " + address + " mit " + dataFile + " (Strg+C beendet).");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
