/*
 * Each test drives the app through Login, StartServer and Run from AppTest, then checks three
 * things: the returned screen text, the tables read through Db, and the request log in
 * ServerOutput. The tests cover fetching runs, refreshing parameters, purging old data, uploading
 * counted assets and printing labels. Calling StopServer or turning the network off partway
 * through switches a test to the failure path. Small helpers set asset states straight in the
 * database to stand in for counting on the scanner before an upload.
 */
using System;
using System.IO;
using System.Linq;
using talleto.Droid;
using talleto.Droid.Database;
using talleto.Droid.WebReference;
using Xunit;

namespace talleto.Tests
{
    /// <summary>Download, parameters, upload and printing against the server replacement.</summary>
    public class ServerTests : AppTest
    {
        /// <summary>
        /// Uses the same dd.MM.yyyy text format as the XDATE column, so the date comparisons
        /// against stored assets match exactly.
        /// </summary>
        static string Today => DateTime.Now.ToString("dd.MM.yyyy");

        /// <summary>
        /// Returns the text of data.xml from the test output directory with every occurrence of the
        /// first argument replaced by the second; File.ReadAllText throws if the file is absent.
        /// </summary>
        static string Data(string from, string to) =>
            File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml")).Replace(from, to);

        /// <summary>
        /// Leaves the app on the asset overview of the first fetched run, 1001 with assets 1 to 5,
        /// which later tests count, upload and print against.
        /// </summary>
        string OpenFirstRun()
        {
            Login();
            StartServer();
            return Run("click btnFromServer", "item lstView 0", "click btnAssetOverview");
        }

        /// <summary>
        /// Stands in for scanning an asset. Single throws unless exactly one asset has the id, and
        /// a null date becomes Today.
        /// </summary>
        static void SetStatus(int id, string status, string date = null)
        {
            // Read once into a local so that loading and saving go through the same object.
            var db = Db;
            var asset = db.GetItems<AssetDB>().Single(a => a.ID == id);
            asset.SCANNER_STATUS = status;
            asset.XDATE = date ?? Today;
            db.SaveItem(asset);
        }

        /// <summary>
        /// Reads the status fresh each time, so Select over a list of ids shows the state after the
        /// latest upload.
        /// </summary>
        static string Status(int id) => Db.GetItems<AssetDB>().Single(a => a.ID == id).SCANNER_STATUS;

        [Fact]
        public void FromServer_RefreshesParameters_FetchesOneNewRunPerClick()
        {
            Login();
            StartServer();
            var screen = Run("click btnFromServer");
            // The list row shows index, run id, name, a flag and the asset count; the 5 matches
            // the AssetDB count asserted next.
            Assert.Contains("[0] 1001 | Verwaltung 2026 | Nein | 5", screen);
            Assert.Equal(5, Db.GetItems<AssetDB>().Count(a => a.INVENTORY_ID == "1001"));
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring == "Geladen: Der Inventurlauf mit Nummer: 1001 und Namen: Verwaltung 2026. 5 Anlagen.");
            Assert.Contains("RegisterScanner: testscanner", ServerOutput.ToString());

            var db = Db;
            Assert.Equal("talleto", db.GetXvalueParameterDB("PASSWORD"));
            Assert.Equal("20", db.GetXvalueParameterDB("DELETEDAYS"));
            Assert.Equal("true", db.GetXvalueParameterDB("SHOWPRINTBUTTON"));
            Assert.Equal("false", db.GetXvalueParameterDB("TIMESYNCH"));
            Assert.True(db.GetItems<AssetConfigDB>().Single(c => c.field == "INVENT_NO").readonlyField);
            Assert.True(db.GetItems<AssetConfigDB>().Single(c => c.field == "INVENT_NO").displayonscanner);
            Assert.False(db.GetItems<AssetConfigDB>().Single(c => c.field == "SERIAL_NO").readonlyField);

            // Each click fetches just one new run: the second click adds 1002 at index 1, and the
            // third finds nothing left for this scanner.
            Assert.Contains("[1] 1002 | Lager 2026 | Nein | 2", Run("click btnFromServer"));
            Assert.Contains("Toast: Keine neue Inventuren für den Scanner \"testscanner\" vorhanden.", Run("click btnFromServer"));
        }

        [Fact]
        public void FromServer_WithoutNetworkOrServer_ToastsAndLeavesRuns()
        {
            Login();
            StartServer();
            // The network is switched off while the server is still up, so the two toasts tell a
            // missing network apart from a silent server.
            Assert.Contains("Toast: Keine Netzwerkverbindung vorhanden.", Run("network off", "click btnFromServer"));
            StopServer();
            Assert.Contains("Toast: TALLETO-Server antwortet nicht.", Run("network on", "click btnFromServer"));
            Assert.Empty(Db.GetItems<InventoryDB>());
        }

        [Fact]
        public void FromServer_BrokenEntry_RemovesTheRunAgainAndLogs()
        {
            Login();
            // The second entry has the non-numeric ID x. The valid first entry must be rolled back
            // with it, which is why both tables are asserted empty below.
            StartServer("<talleto><scanner name='testscanner'><run id='2001' name='Kaputt'>"
                + "<entry><value key='ID'>1</value><value key='INVENTORY_ID'>2001</value></entry>"
                + "<entry><value key='ID'>x</value><value key='INVENTORY_ID'>2001</value></entry></run></scanner></talleto>");
            var screen = Run("click btnFromServer");
            Assert.Contains("Toast: Keine Verbindung zum TALLETO-Server oder ein Netzwerkfehler.", screen);
            Assert.Contains("Toast: Fehler bei Übertragung. Inventurlauf mit Nummer: 2001 und Namen: Kaputt.", screen);
            Assert.Empty(Db.GetItems<InventoryDB>());
            Assert.Empty(Db.GetItems<AssetDB>());
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring == "Fehler beim Laden. Der Inventurlauf mit Nummer: 2001 und Namen: Kaputt.");
        }

        [Fact]
        public void FromServer_PurgesOldUploadedAssetsAndOldLogs()
        {
            Login();
            StartServer();
            var db = Db;
            // With the server default DELETEDAYS of 20, the uploaded asset 21 days old is purged
            // and the one 19 days old stays. Asset 92 has status S and stays despite being 100
            // days old.
            db.SaveItem(new AssetDB { ID = 90, SCANNER_STATUS = "U", XDATE = DateTime.Now.AddDays(-21).ToString("dd.MM.yyyy") });
            db.SaveItem(new AssetDB { ID = 91, SCANNER_STATUS = "U", XDATE = DateTime.Now.AddDays(-19).ToString("dd.MM.yyyy") });
            db.SaveItem(new AssetDB { ID = 92, SCANNER_STATUS = "S", XDATE = DateTime.Now.AddDays(-100).ToString("dd.MM.yyyy") });
            // Clears earlier logs so that only the two seeded entries test the age boundary: 201
            // days is removed and 199 days is kept.
            db.DeleteItems<LogDB>();
            db.SaveItem(new LogDB { logstring = "alt", dateTimeEvent = DateTime.UtcNow.AddDays(-201) });
            db.SaveItem(new LogDB { logstring = "jung", dateTimeEvent = DateTime.UtcNow.AddDays(-199) });

            Run("click btnFromServer");
            Assert.Equal(new[] { 91, 92 }, Db.GetItems<AssetDB>().Where(a => a.ID >= 90).Select(a => a.ID));
            Assert.DoesNotContain(Db.GetItems<LogDB>(), l => l.logstring == "alt");
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring == "jung");
        }

        [Fact]
        public void RefreshParameters_FallsBackToDefaults_KeepsChecks()
        {
            Login();
            // $$TALLETO holds values for all scanners and the testscanner section overrides them.
            // Invalid scanner values fall back to fixed defaults rather than the shared ones:
            // DELETEDAYS abc gives 30, not 99, and ASSET_LENGTH x gives 12, not 10.
            StartServer("<talleto><scanner name='$$TALLETO'><parameter name='REGEX'>^#.*</parameter><parameter name='DOLOG'>NO</parameter>"
                + "<parameter name='ASSET_LENGTH'>10</parameter><parameter name='DELETEDAYS'>99</parameter></scanner>"
                + "<scanner name='testscanner'><parameter name='DELETEDAYS'>abc</parameter><parameter name='ASSET_LENGTH'>x</parameter>"
                + "<parameter name='MIN_ASSET_LENGTH'>0</parameter><parameter name='TIMESYNCH'>YES</parameter></scanner></talleto>");
            // Preset so the assertion below shows that a parameter missing from the server data is
            // reset to its default.
            Db.SetXvalueParameterDB("BARCODE_FORMAT", "QR_CODE");

            Assert.True(Main.RefreshParameterOK());
            var db = Db;
            Assert.Equal("^#.*", db.GetXvalueParameterDB("REGEX"));
            Assert.Equal("false", db.GetXvalueParameterDB("DOLOG"));
            Assert.Equal("30", db.GetXvalueParameterDB("DELETEDAYS"));
            Assert.Equal("12", db.GetXvalueParameterDB("ASSET_LENGTH"));
            Assert.Equal("1", db.GetXvalueParameterDB("MIN_ASSET_LENGTH"));
            Assert.Equal("true", db.GetXvalueParameterDB("TIMESYNCH"));
            Assert.Equal("ALL", db.GetXvalueParameterDB("BARCODE_FORMAT"));

            StopServer();
            // Once the server is gone the refresh reports false.
            Assert.False(Main.RefreshParameterOK());
        }

        [Fact]
        public void Upload_SendsCountedEntries_MarksThemUploaded()
        {
            OpenFirstRun();
            SetStatus(1, "S");
            SetStatus(2, "D");
            SetStatus(4, "S");
            SetStatus(5, "B");
            // A negative ID with status G stands for an asset created on the scanner. It is sent
            // through SetRunEntry2, which raises the server's entry count for run 1001 from 5 to
            // 6.
            Db.SaveItem(new AssetDB { ID = -1, INVENTORY_ID = "1001", ASSET = "000000000999", SUBNUMBER = "0000", COMPANYCODE = "1000", TYPE = "ASSET", SCANNER_STATUS = "G", XDATE = Today });

            Assert.Contains("Toast: Abgleich erfolgreich. Log geschrieben.", Run("click btnUpload"));
            // Statuses S, B and G end as U, while asset 2, set to D, ends as N. Asset 3 becomes U
            // because its equipment 4 and 5 were both uploaded.
            Assert.Equal(new[] { "U", "N", "U", "U", "U", "U" }, new[] { 1, 2, 3, 4, 5, -1 }.Select(Status));
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring == "Abgleich erfolgreich. Der Inventurlauf mit Nummer: 1001 und Namen: Verwaltung 2026. 5 Anlagen.");
            Assert.Contains("SetRunEntry2: Lauf 1001, Eintrag -1:", ServerOutput.ToString());
            var service = new DataService { Url = ServiceUrl };
            Assert.Equal(6, service.GetRunList("testscanner").Single(r => r.Id == "1001").EntryCount);

            // A second upload right after finds no counted assets left to send.
            Assert.Contains("Toast: Keine neue Daten zum Abgleich.", Run("click btnUpload"));
        }

        [Fact]
        public void Upload_AssetStaysOpenUntilAllItsEquipmentIsUploaded()
        {
            OpenFirstRun();
            SetStatus(4, "S");
            Run("click btnUpload");
            // Asset 3 stays N while its equipment item 5 is still not uploaded.
            Assert.Equal("N", Status(3));
            SetStatus(5, "S");
            Run("click btnUpload");
            Assert.Equal("U", Status(3));
            // Finishing the last equipment marks the parent uploaded and stamps it with today's
            // date.
            Assert.Equal(Today, Db.GetItems<AssetDB>().Single(a => a.ID == 3).XDATE);
        }

        [Fact]
        public void Upload_ErrorAndNoUpdateAnswers_AreLoggedAndToasted()
        {
            OpenFirstRun();
            // The server does not know this asset, so it answers with an error and the status
            // stays S for a later retry.
            Db.SaveItem(new AssetDB { ID = 99, INVENTORY_ID = "1001", DESCRIPT = "Fremd", ASSET = "000000000777", SUBNUMBER = "0000", TYPE = "ASSET", SCANNER_STATUS = "S" });
            Assert.Contains("Toast: Abgleich mit Fehler. Log geschrieben.", Run("click btnUpload"));
            Assert.Equal("S", Status(99));
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring == "Fehler beim Abgleich. Der Inventurlauf mit Nummer: 1001 und Namen: Verwaltung 2026. Anlage: Fremd 000000000777 0000.");

            Db.DeleteItem(Db.GetItems<AssetDB>().Single(a => a.ID == 99));
            SetStatus(1, "S");
            // The first upload of asset 1 succeeds. Marking it counted again and resending makes
            // the server answer with no update.
            Run("click btnUpload");
            SetStatus(1, "S");
            Assert.Contains("Toast: Abgleich ohne Update. Log geschrieben.", Run("click btnUpload"));
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring == "Kein Update beim Abgleich. Der Inventurlauf mit Nummer: 1001 und Namen: Verwaltung 2026. Anlage: Bürostuhl 000000000123 0000.");
        }

        [Fact]
        public void Print_ClearsTheNote_OrMarksTheAssetWhenTheServerIsAway()
        {
            OpenFirstRun();
            // The print button appears after counting because the server set SHOWPRINTBUTTON to
            // true.
            var screen = Run("item listview 0", "click btnCount");
            Assert.Contains("btnPrint Button \"Drucken\"" + Environment.NewLine, screen);
            Run("click btnPrint");
            var asset = Db.GetItems<AssetDB>().Single(a => a.ID == 1);
            // A successful print leaves the asset at N with an empty note.
            Assert.Equal(new[] { "N", "" }, new[] { asset.SCANNER_STATUS, asset.XNOTE });
            Assert.Contains("PrintbyAsset: Etikett 1000 000000000123 0000 Bürostuhl", ServerOutput.ToString());

            StopServer();
            Assert.Contains("Toast: TALLETO-Server antwortet nicht.", Run("click btnPrint"));
            asset = Db.GetItems<AssetDB>().Single(a => a.ID == 1);
            // When the server does not answer, the asset is marked D and given a note, which keeps
            // the print request on record.
            Assert.Equal(new[] { "D", "ZUM DRUCKEN VERMERKT" }, new[] { asset.SCANNER_STATUS, asset.XNOTE });
        }
    }
}
