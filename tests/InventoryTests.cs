/*
 * Drives the app's login, run list, options and log screens through text commands and checks both
 * the printed screens and the database rows afterwards. Most tests begin with Login, which leaves
 * the run list on screen. A few call TALLETODatabase directly to test seeding, saving and ID
 * counting without the screens.
 */
using System;
using System.Linq;
using talleto.Droid.Database;
using Xunit;

namespace talleto.Tests
{
    /// <summary>Login, first start, runs, options, log and the way to the assets.</summary>
    public class InventoryTests : AppTest
    {
        [Fact]
        public void Login_ShowsScannerAndVersion_RejectsWrongPassword_OpensInventory()
        {
            // The first start shows the scanner name held in the seeded parameters.
            var screen = Device.Start();
            Assert.Contains("txtScanner TextView \"testscanner\"", screen);
            Assert.Contains("\"AIS.O Version: 32\"", screen);

            // A wrong password keeps the login screen, shows a toast and clears the field.
            screen = Run("type txtPassword falsch", "click btnLogin");
            Assert.Contains("Toast: Kein gültiges Passwort.", screen);
            Assert.Contains("txtPassword EditText \"\"", screen);

            // Enter on the password field logs in like the login button, and the fresh database
            // holds no runs.
            screen = Run("type txtPassword <password>", "key txtPassword enter");
            Assert.StartsWith("=== Inventuren: 0. ===", screen);
        }

        [Fact]
        public void Login_Cancel_EndsTheApp()
        {
            Device.Start();
            Run("click btnCancel");
            // Cancel on the login screen ends the app, which the device reports through Ended.
            Assert.True(Device.Ended);
        }

        [Fact]
        public void FirstStart_SeedsTables_SecondStartKeepsChanges()
        {
            // The first start seeds 32 parameters and 31 asset field settings. DELETEDAYS is then
            // changed so the restart below can show it is kept.
            Device.Start();
            Assert.Equal(32, Db.GetItems<ParameterDB>().Count());
            Assert.Equal(31, Db.GetItems<AssetConfigDB>().Count());
            Assert.True(Db.GetItems<AssetConfigDB>().Single(c => c.field == "DESCRIPT").displayonscanner);
            Db.SetXvalueParameterDB("DELETEDAYS", "7");

            // A second device on the same database file acts as a restart. The count staying at 32
            // shows that seeding adds no duplicates.
            new AndroidStub.Device(typeof(talleto.Droid.MainActivity).Assembly).Start();
            Assert.Equal(32, Db.GetItems<ParameterDB>().Count());
            Assert.Equal("7", Db.GetXvalueParameterDB("DELETEDAYS"));
        }

        [Fact]
        public void FirstStart_TopsUpAnOlderParameterTable()
        {
            // The table already has a PASSWORD row. Seeding is expected to keep it, append only
            // SHOWPRINTBUTTON and BARCODE_FORMAT, and create no asset configuration rows.
            var db = Db;
            db.SaveItem(new ParameterDB("testscanner", "PASSWORD", "alt"));
            db.AtFirstStartCreateTables(32);
            Assert.Equal(new[] { "PASSWORD", "SHOWPRINTBUTTON", "BARCODE_FORMAT" }, db.GetItems<ParameterDB>().Select(p => p.xparameter));
            Assert.Empty(db.GetItems<AssetConfigDB>());
        }

        [Fact]
        public void NewRun_AddsNegativeIdsWithTodaysName_AndLogs()
        {
            Login();
            // Creating a run asks first. Only Ja creates one.
            var screen = Run("click btnNewInventory");
            Assert.Contains("Dialog: AIS.O Anfrage: Wollen Sie einen neuen Inventurlauf erstellen?", screen);
            screen = Run("dialog Ja", "click btnNewInventory", "dialog Ja");
            var today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.StartsWith("=== Inventuren: 2. ===", screen);
            // Each new run takes the next negative ID, so the runs get -1 and then -2, and the
            // newest is listed first. Both are named with today's date, read Ja, and count 0
            // assets not yet uploaded.
            Assert.Contains("[0] -2 | " + today + " | Ja | 0", screen);
            Assert.Contains("[1] -1 | " + today + " | Ja | 0", screen);
            // Each created run writes one log line.
            Assert.Equal(2, Db.GetItems<LogDB>().Count(l => l.logstring.StartsWith("Erstellt: Der Inventurlauf mit Nummer: -")));

            // Nein leaves the two runs as they were.
            Run("click btnNewInventory", "dialog Nein");
            Assert.Equal(2, Db.GetItems<InventoryDB>().Count());
        }

        [Fact]
        public void DeleteRun_NeedsAChosenRow_ThenDeletesRunAndAssets()
        {
            Login();
            Run("click btnNewInventory", "dialog Ja", "click btnNewInventory", "dialog Ja");
            // Each run gets an asset, to show that deleting run -1 removes only that run's asset.
            Db.SaveItem(new AssetDB { ID = 5, INVENTORY_ID = "-1", SCANNER_STATUS = "N" });
            Db.SaveItem(new AssetDB { ID = 6, INVENTORY_ID = "-2", SCANNER_STATUS = "N" });

            Assert.Contains("Toast: Bitte wählen Sie zuerst einen Inventurlauf aus.", Run("click btnDelInventory"));

            // Row 1 is run -1, because -2 is listed first.
            var screen = Run("item lstView 1", "click btnDelInventory");
            Assert.Contains("Wollen Sie den Inventurlauf: " + DateTime.Now.ToString("yyyy-MM-dd") + " mit ID-Nummer: -1 löschen?", screen);
            screen = Run("dialog Ja");
            Assert.StartsWith("=== Inventuren: 1. ===", screen);
            // Only run -2's asset remains, and the removal is logged.
            Assert.Equal("-2", Db.GetItems<AssetDB>().Single().INVENTORY_ID);
            Assert.Contains(Db.GetItems<LogDB>(), l => l.logstring.StartsWith("Entfernt: Der Inventurlauf mit Nummer: -1"));
        }

        [Fact]
        public void Exit_AsksAndEndsTheAppOnJa()
        {
            Login();
            // Nein keeps the app running. Only Ja ends it.
            Run("click btnExitMain", "dialog Nein");
            Assert.False(Device.Ended);
            Run("click btnExitMain", "dialog Ja");
            Assert.True(Device.Ended);
        }

        [Fact]
        public void Options_SaveScannerNameAndUrl_ShownAfterRestart()
        {
            Login();
            // The scanner name and service URL are typed on the options screen and saved with
            // btnOptionsSave.
            Run("click btnOptions", "type txtOptionsScannerName halle2", "type txtOptionsServiceUrl http://127.0.0.1:6525/DataService?wsdl");
            Assert.Contains("Toast: Einstellungen gespeichert.", Run("click btnOptionsSave"));
            Assert.StartsWith("=== Inventuren", Run("back"));
            Assert.Equal("http://127.0.0.1:6525/DataService?wsdl", Db.GetXvalueParameterDB("SERVICE_URL"));

            // A new device on the same database shows the saved scanner name at login.
            var screen = new AndroidStub.Device(typeof(talleto.Droid.MainActivity).Assembly).Start();
            Assert.Contains("txtScanner TextView \"halle2\"", screen);
        }

        [Fact]
        public void Log_ListsNewestFirst_DeleteAllAsksAndEmpties()
        {
            Login();
            // Two created runs give two log entries. The list puts the table's last row first,
            // with its time converted to local time.
            Run("click btnNewInventory", "dialog Ja", "click btnNewInventory", "dialog Ja");
            var screen = Run("click btnOptions", "click btnOptionsLog");
            Assert.StartsWith("=== Log: 2 Einträge. ===", screen);
            var newest = Db.GetItems<LogDB>().Last();
            Assert.Contains("[0] " + newest.dateTimeEvent.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + " | Erstellt: Der Inventurlauf mit Nummer: -2", screen);
            Assert.Contains("[1] ", screen);

            // On the log screen the delete button asks to remove every log entry.
            Assert.Contains("Wollen Sie alle Log-Einträge löschen?", Run("click btnDelInventory"));
            Assert.StartsWith("=== Log: 0 Einträge. ===", Run("dialog Ja"));
            Assert.Empty(Db.GetItems<LogDB>());
        }

        [Fact]
        public void AssetOverview_NeedsAChosenRun_ThenOpensItsAssets()
        {
            Login();
            Run("click btnNewInventory", "dialog Ja");
            // run -1 is the only run. The button does nothing until a row is chosen, and the
            // chosen run's asset list starts empty.
            Assert.Contains("Toast: Bitte wählen Sie zuerst einen Inventurlauf aus.", Run("click btnAssetOverview"));
            Assert.StartsWith("=== Anlagen: 0. Inventur -1 ===", Run("item lstView 0", "click btnAssetOverview"));
        }

        [Fact]
        public void Database_SaveItemInsertsNewAndUpdatesStored()
        {
            var db = Db;
            var run = new InventoryDB { invetoryID = 7, inventoryName = "a" };
            // SaveItem returns 1 both for the insert and for a later update. The insert fills
            // A_ID, so the second save updates the same row.
            Assert.Equal(1, db.SaveItem(run));
            Assert.NotEqual(0, run.A_ID);
            run.inventoryName = "b";
            Assert.Equal(1, db.SaveItem(run));
            Assert.Equal("b", db.GetItems<InventoryDB>().Single().inventoryName);
            // A_ID 99 matches no stored row, so the save changes nothing and returns 0 rather than
            // inserting.
            Assert.Equal(0, db.SaveItem(new InventoryDB { A_ID = 99 }));
            db.SaveItem(new Settings("s", "p", "v"));
            Assert.Equal("v", db.GetItems<Settings>().Single().xvalue);
        }

        [Fact]
        public void Database_NegativeIdsCountDownFromTheLowest()
        {
            // With no rows, both counters start at -1.
            var db = Db;
            Assert.Equal(-1, db.GetNextNegativeInventoryId());
            Assert.Equal(-1, db.GetNextNegativeAssetId());
            db.SaveItem(new InventoryDB { invetoryID = -2 });
            db.SaveItem(new InventoryDB { invetoryID = 5 });
            db.SaveItem(new AssetDB { ID = -1 });
            db.SaveItem(new AssetDB { ID = -3 });
            // Positive IDs are ignored. The lowest run ID -2 gives -3, and the lowest asset ID -3
            // gives -4.
            Assert.Equal(-3, db.GetNextNegativeInventoryId());
            Assert.Equal(-4, db.GetNextNegativeAssetId());
        }

        [Fact]
        public void Database_UnknownParameterNames_ReadNullAndAreNotCreated()
        {
            var db = Db;
            db.CreateTableParameter();
            Assert.Null(db.GetXvalueParameterDB("GIBTESNICHT"));
            // Writing a name that is not a parameter neither creates a row nor makes the name
            // readable. The table keeps its 32 seeded rows.
            db.SetXvalueParameterDB("GIBTESNICHT", "x");
            Assert.Null(db.GetXvalueParameterDB("GIBTESNICHT"));
            Assert.Equal(32, db.GetItems<ParameterDB>().Count());
        }
    }
}
