/*
 * Tests for barcode scanning and the asset screens, run against assets stored straight into the
 * database. OpenRun stores two runs and opens the asset list of run 1001. Scan writes a barcode
 * picture, passes it to the camera, presses a scan button and returns the screen that follows.
 * Codes such as #AIS;1000;123;0 carry company code, asset and subnumber, and may add an equipment
 * number, separated by semicolons. The tests check how each scan changes the stored AssetDB rows.
 */
using System;
using System.Linq;
using talleto.Droid;
using talleto.Droid.Database;
using Xunit;
using ZXing;
using ZXing.Mobile;

namespace talleto.Tests
{
    /// <summary>Scanning and the asset screens: Assets, Details, Equipment, Search.</summary>
    public class ScanTests : AppTest
    {
        /// <summary>
        /// Same format as the XDATE the app stores for a counted asset.
        /// </summary>
        static string Today => DateTime.Now.ToString("dd.MM.yyyy");

        /// <summary>
        /// The company code is always 1000, so #AIS;1000;… codes match these rows.
        /// </summary>
        static void Asset(int id, string run, string asset, string sub, string descript, string type = "ASSET", string inv = "", string status = "N") =>
            Db.SaveItem(new AssetDB { ID = id, INVENTORY_ID = run, COMPANYCODE = "1000", ASSET = asset, SUBNUMBER = sub, DESCRIPT = descript, TYPE = type, INVENT_NO = inv, SCANNER_STATUS = status });

        /// <summary>
        /// Single fails the test when the ID is missing or stored twice.
        /// </summary>
        static AssetDB Stored(int id) => Db.GetItems<AssetDB>().Single(a => a.ID == id);

        /// <summary>Two runs as the server replacement hands them out; logs in and opens run 1001.</summary>
        string OpenRun()
        {
            // Run 1001 gets three assets plus two equipment records under asset 125. Run 1002 gets
            // two assets with inventory numbers, which the search finds across runs. Asset numbers
            // are stored padded to 12 digits and equipment numbers to 18, the form a scan of 123
            // or 4711 is expected to match.
            Db.SaveItem(new InventoryDB { invetoryID = 1001, inventoryName = "Verwaltung 2026" });
            Db.SaveItem(new InventoryDB { invetoryID = 1002, inventoryName = "Lager 2026" });
            Asset(1, "1001", "000000000123", "0000", "Bürostuhl", inv: "INV-0123");
            Asset(2, "1001", "000000000124", "0000", "Schreibtisch");
            Asset(3, "1001", "000000000125", "0000", "Laptop");
            Asset(4, "1001", "000000000125", "0000", "000000000000004711", "EQUIPMENT");
            Asset(5, "1001", "000000000125", "0000", "000000000000004712", "EQUIPMENT");
            Asset(6, "1002", "000000000200", "0000", "Gabelstapler", inv: "INV-0200");
            Asset(7, "1002", "000000000201", "0001", "Regal", inv: "INV-0201");
            Login();
            // Row 0 is run 1001.
            return Run("item lstView 0", "click btnAssetOverview");
        }

        /// <summary>
        /// The picture is handed to the camera before the click, so the scan reads it.
        /// </summary>
        string Scan(string code, string button = "btnScan", BarcodeFormat format = BarcodeFormat.QR_CODE) =>
            Run("camera " + Picture(code, format), "click " + button);

        [Fact]
        public void Login_ByScanningThePassword()
        {
            Device.Start();
            // On the login screen a scanned code is checked as the password.
            Assert.Contains("Toast: Kein gültiges Passwort.", Scan("falsch"));
            Assert.StartsWith("=== Inventuren", Scan("<password>"));
        }

        [Fact]
        public void BarcodeFormats_LimitWhatTheScannerReads()
        {
            OpenRun();
            // With only QR_CODE allowed, the CODE_128 picture is not read. The asset list with its
            // 5 rows stays on screen without a toast, unlike a code that is read but does not
            // match.
            Db.SetXvalueParameterDB("BARCODE_FORMAT", "QR_CODE");
            var screen = Scan("#AIS;1000;123;0", format: BarcodeFormat.CODE_128);
            Assert.StartsWith("=== Anlagen: 5. Inventur 1001 ===", screen);
            Assert.DoesNotContain("Toast", screen);

            // A comma list allows both formats. Back returns to the asset list before each further
            // scan.
            Db.SetXvalueParameterDB("BARCODE_FORMAT", "CODE_128,QR_CODE");
            Assert.StartsWith("=== Details", Scan("#AIS;1000;123;0", format: BarcodeFormat.CODE_128));
            Run("back");
            Assert.StartsWith("=== Details", Scan("#AIS;1000;124;0"));
            Run("back");
            Db.SetXvalueParameterDB("BARCODE_FORMAT", "ALL");
            // ALL reads any format, DATA_MATRIX included.
            Assert.StartsWith("=== Details", Scan("#AIS;1000;125;0", format: BarcodeFormat.DATA_MATRIX));
        }

        [Fact]
        public void ScannerOptions_FollowTheBarcodeFormatParameter()
        {
            Device.Start();
            // By default PossibleFormats stays empty, which the scanner reads as every format, and
            // TryHarder and AutoRotate are switched on.
            var options = Main.SetScannerOptions(new MobileBarcodeScanningOptions());
            Assert.Empty(options.PossibleFormats);
            Assert.True(options.TryHarder == true && options.AutoRotate == true);
            // Names split at commas or spaces are parsed, and an unknown name is dropped, leaving
            // two formats.
            Db.SetXvalueParameterDB("BARCODE_FORMAT", "CODE_128,QR_CODE UNBEKANNT");
            Assert.Equal(new[] { BarcodeFormat.CODE_128, BarcodeFormat.QR_CODE }, Main.SetScannerOptions(new MobileBarcodeScanningOptions()).PossibleFormats.ToArray());
        }

        [Fact]
        public void ScanOnAssets_ChecksTheCode_CountsCopiesOrCreatesTheAsset()
        {
            OpenRun();
            // A code that does not match the expected pattern gives a toast.
            Assert.Contains("Toast: Kein passender Barcode.", Scan("hallo"));
            // The asset field allows 12 digits, so 13 is rejected.
            Assert.Contains("Toast: Anlagennummer-Feld zu lang: 13", Scan("#AIS;1000;1234567890123;0"));

            // A scan of an asset in the open run opens its details and marks it S, with remark
            // INVENTUR and today's date.
            var screen = Scan("#AIS;1000;123;0");
            Assert.StartsWith("=== Details: Inventur 1001 ===", screen);
            Assert.Contains("txtDescript EditText \"Bürostuhl\"", screen);
            Assert.Equal(new[] { "S", "INVENTUR", Today }, new[] { Stored(1).SCANNER_STATUS, Stored(1).XNOTE, Stored(1).XDATE });

            Run("back");
            // Asset 201/1 is stored only in run 1002. The scan copies it into run 1001 under the
            // next negative ID -1 with status G, and the original keeps N.
            Assert.Contains("txtDescript EditText \"Regal\"", Scan("#AIS;1000;201;1"));
            var copy = Stored(-1);
            Assert.Equal(new[] { "1001", "G", "Regal" }, new[] { copy.INVENTORY_ID, copy.SCANNER_STATUS, copy.DESCRIPT });
            Assert.Equal("N", Stored(7).SCANNER_STATUS);

            Run("back");
            // The unknown asset 999 becomes a new ASSET row, -2, with status G.
            Scan("#AIS;1000;999;0");
            Run("back");
            // With an equipment number, row -3 is an EQUIPMENT row whose DESCRIPT holds the number
            // padded to 18 digits, like the seeded equipment.
            Scan("#AIS;1000;999;0;815");
            Assert.Equal(new[] { "ASSET", "G", "000000000999" }, new[] { Stored(-2).TYPE, Stored(-2).SCANNER_STATUS, Stored(-2).ASSET });
            Assert.Equal(new[] { "EQUIPMENT", "000000000000000815" }, new[] { Stored(-3).TYPE, Stored(-3).DESCRIPT });

            Run("back");
            // A second scan of 999 finds row -2 instead of creating another.
            Assert.Contains("txtAsset TextView \"000000000999\"", Scan("#AIS;1000;999;0"));
            // 5 seeded rows plus -1, -2 and -3 make 8.
            Assert.StartsWith("=== Anlagen: 8. Inventur 1001 ===", Run("back"));
        }

        [Fact]
        public void CheckScan_ReportsEachFieldTooLong_AndMissingSettings()
        {
            Device.Start();
            // An empty result means the code passed. Company code and subnumber allow 4 characters
            // and equipment 18, and each error names the length it found.
            Assert.Equal("", Main.CheckScan("#AIS;1000;123;0;4711"));
            Assert.Equal("Buchungskreis-Feld zu lang: 5", Main.CheckScan("#AIS;10000;123;0"));
            Assert.Equal("Anlagen-Unternummer-Feld zu lang: 5", Main.CheckScan("#AIS;1000;123;00000"));
            Assert.Equal("Equipment-Nummer-Feld zu lang: 19", Main.CheckScan("#AIS;1000;123;0;1234567890123456789"));
            Db.SetXvalueParameterDB("SPLIT_PARAMETER", "");
            Assert.Equal("Fehler bei der Bearbeitung den Barcode. Der Parameter SPLIT_PARAMETER wurde nicht eingegeben.", Main.CheckScan("#AIS;1000;123;0"));
            // SPLIT_PARAMETER is still empty here, yet the message names FIXED_SCAN_STRING_LENGTH,
            // so that parameter is checked first.
            Db.SetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH", "");
            Assert.Equal("Fehler bei der Bearbeitung den Barcode. Der Parameter FIXED_SCAN_STRING_LENGTH wurde nicht eingegeben.", Main.CheckScan("#AIS;1000;123;0"));
            Db.SetXvalueParameterDB("FIXED_SCAN_STRING_LENGTH", "true");
            // In fixed-length mode a negative offset ends in the general error prefix followed by
            // details.
            Db.SetXvalueParameterDB("ASSET_OFFSET", "-1");
            Assert.StartsWith("Fehler bei der Bearbeitung den Barcode: ", Main.CheckScan("#AIS;1000;123;0"));
        }

        [Fact]
        public void IsNumeric_AcceptsNumbersOnly()
        {
            // "1,5" is accepted as a number. An empty string, letters, null and non-numeric types
            // are not.
            Assert.True(Main.IsNumeric(5) && Main.IsNumeric("12") && Main.IsNumeric("1,5"));
            Assert.False(Main.IsNumeric(null) || Main.IsNumeric(DateTime.Now) || Main.IsNumeric("") || Main.IsNumeric("12a"));
        }

        [Fact]
        public void Count_NeedsAChosenAsset_ThenOpensItsDetails()
        {
            OpenRun();
            Assert.Contains("Toast: Bitte wählen Sie einen Datensatz aus.", Run("click btnCount"));
            // The asset list's control is listview, not the run list's lstView. Row 1 is
            // Schreibtisch.
            var screen = Run("item listview 1", "click btnCount");
            Assert.StartsWith("=== Details: Inventur 1001 ===", screen);
            Assert.Contains("txtDescript EditText \"Schreibtisch\"", screen);
        }

        [Fact]
        public void Details_SavesStatusRemarkAndPosition_NavigatesAndHidesPrint()
        {
            OpenRun();
            // With LOCATION on, saving also stores the device position set by the gps command.
            Db.SetXvalueParameterDB("LOCATION", "true");
            var screen = Run("item listview 0", "click btnCount");
            // The first asset has no previous one, so back is locked. The print button stays
            // hidden while SHOWPRINTBUTTON is off.
            Assert.Contains("btnBack Button \"<\" (gesperrt)", screen);
            Assert.Contains("btnPrint Button \"Drucken\" (verborgen)", screen);

            // Spinner position 2 is expected to give status E with remark ENTSORGT.
            Run("select spinner 2", "type txtCostcenter 4711", "type txtDescript Drehstuhl", "gps 48.1 11.5 520", "click btnSave");
            var saved = Stored(1);
            Assert.Equal(new[] { "E", "ENTSORGT", "4711", "Drehstuhl", Today }, new[] { saved.SCANNER_STATUS, saved.XNOTE, saved.COSTCENTER, saved.DESCRIPT, saved.XDATE });
            // The coordinates are stored as strings with a decimal comma.
            Assert.Equal(new[] { "48,1", "11,5", "520" }, new[] { saved.LATITUDE, saved.LONGITUDE, saved.ALTITUDE });

            // btnFort moves on to asset 2. Spinner position 6 shows an empty custom remark field.
            screen = Run("click btnFort", "select spinner 6");
            // The new line right after the empty value shows the field carries no locked or hidden
            // marker.
            Assert.Contains("txtCustomXNote EditText \"\"" + Environment.NewLine, screen);
            Run("type txtCustomXNote Bein wackelt", "click btnSave");
            Assert.Equal(new[] { "-", "Bein wackelt" }, new[] { Stored(2).SCANNER_STATUS, Stored(2).XNOTE });

            // Three more steps reach the fifth and last asset, which locks forward and unlocks
            // back.
            screen = Run("click btnFort", "click btnFort", "click btnFort");
            Assert.Contains("btnFort Button \">\" (gesperrt)", screen);
            Assert.DoesNotContain("btnBack Button \"<\" (gesperrt)", screen);

            // A scan from the details screen opens the scanned asset.
            Assert.Contains("txtDescript EditText \"Schreibtisch\"", Scan("#AIS;1000;124;0"));
            // On reopening, the saved custom remark shows its status label.
            Assert.Contains("txtSpecifics TextView \"EIGENE BEMERKUNG\"", Run("back", "item listview 1", "click btnCount"));
            // A status chosen but not saved stays behind: the next asset keeps its own status and remark.
            Run("select spinner 3", "click btnBack", "click btnSave", "click btnFort", "click btnSave");
            Assert.Equal(new[] { "E", "ENTSORGT", "-", "Bein wackelt" }, new[] { Stored(1).SCANNER_STATUS, Stored(1).XNOTE, Stored(2).SCANNER_STATUS, Stored(2).XNOTE });

            Db.SetXvalueParameterDB("SHOWPRINTBUTTON", "true");
            // With SHOWPRINTBUTTON on, the line ends right after the label, with no hidden marker.
            Assert.Contains("btnPrint Button \"Drucken\"" + Environment.NewLine, Run("back", "click btnCount"));
        }

        [Fact]
        public void Equipment_ListsTheAssetsRecords_AndOpensDetails()
        {
            OpenRun();
            Assert.Contains("Toast: Bitte wählen Sie einen Datensatz aus.", Run("click btnEquipment"));
            // Row 2 is asset 125. Rest counts its two equipment records not yet scanned.
            var screen = Run("item listview 2", "click btnEquipment");
            Assert.StartsWith("=== Equipment: 2 Rest. Inventur 1001 ===", screen);
            // Rows 1 and 2 hold the two equipment records in stored order.
            Assert.Contains("[2] 000000000000004712 | 000000000125 | 0000", screen);

            Assert.Contains("Toast: Bitte wählen Sie einen Datensatz aus.", Run("click ButtonEquipmentDetails"));
            // Details opened from the equipment list offer a button back to it.
            screen = Run("item ListViewEquipment 1", "click ButtonEquipmentDetails");
            Assert.Contains("btnCancel Button \"Equipment\"", screen);
            Assert.Contains("txtDescript EditText \"000000000000004711\"", screen);

            Run("back");
            // The equipment list's own scan button counts 4712 as S.
            screen = Scan("#AIS;1000;125;0;4712", "ButtonEquipmentScanner");
            Assert.Contains("btnCancel Button \"Equipment\"", screen);
            Assert.Equal("S", Stored(5).SCANNER_STATUS);
            // Back on the list, only 4711 remains.
            Assert.StartsWith("=== Equipment: 1 Rest. Inventur 1001 ===", Run("click btnCancel"));
        }

        [Fact]
        public void Search_FindsAssetsOfAllRuns_AndSwitchesTheRun()
        {
            OpenRun();
            // The search ignores case, matches INV-0200 and INV-0201 by inventory number, and
            // covers runs other than the open one.
            var screen = Run("click btnSearch", "type txtSearch inv-02", "key txtSearch enter");
            Assert.Contains("[0] Gabelstapler | 000000000200 | 0000 |  | ", screen);
            Assert.Contains("[1] Regal", screen);
            Assert.StartsWith("=== Anlagen: 5. Inventur 1001 ===", Run("back"));

            Run("click btnSearch", "type txtSearch REGAL", "key txtSearch enter");
            // Choosing a search result switches to that asset's run, 1002, with its two assets.
            Assert.StartsWith("=== Anlagen: 2. Inventur 1002 ===", Run("item ListViewSearch 0"));
            Assert.StartsWith("=== Details: Inventur 1002 ===", Run("item listview 1", "click btnCount"));
        }

        [Fact]
        public void FixedLengthCodes_AreCutByOffsetAndLength()
        {
            OpenRun();
            // In #AI;1000;000000000123;0000 the company code starts at index 4, the asset at 9 and
            // the subnumber at 22, each right after a semicolon. Equipment starts at 27, and
            // EQUIPMENT_LENGTH 0 reads none.
            foreach (var parameter in new[] { "FIXED_SCAN_STRING_LENGTH=true", "COMPANY_CODE_OFFSET=4", "ASSET_OFFSET=9", "SUBNUMBER_OFFSET=22", "EQUIPMENT_OFFSET=27", "EQUIPMENT_LENGTH=0" })
            {
                Db.SetXvalueParameterDB(parameter.Split('=')[0], parameter.Split('=')[1]);
            }
            // In fixed-length mode this short code still passes the check.
            Assert.Equal("", Main.CheckScan("#AI;1000"));
            Assert.Contains("txtDescript EditText \"Bürostuhl\"", Scan("#AI;1000;000000000123;0000"));
            Assert.Equal("S", Stored(1).SCANNER_STATUS);

            // Length 18 from index 27 reads the padded 4711 and counts equipment row 4.
            Db.SetXvalueParameterDB("EQUIPMENT_LENGTH", "18");
            Run("back");
            Scan("#AI;1000;000000000125;0000;000000000000004711");
            Assert.Equal("S", Stored(4).SCANNER_STATUS);
        }

        [Fact]
        public void InventoryList_CountsAssetsNotYetUploaded()
        {
            Db.SaveItem(new InventoryDB { invetoryID = 1001, inventoryName = "Verwaltung 2026" });
            // Run 1001 has one uploaded asset (U) and two others. The asset in 1002 has no stored
            // run, so only 1001 is listed.
            Asset(1, "1001", "1", "0", "a", status: "U");
            Asset(2, "1001", "2", "0", "b", status: "S");
            Asset(3, "1001", "3", "0", "c");
            Asset(4, "1002", "4", "0", "d");
            // Nein and 2 because two assets are not yet uploaded.
            Assert.Contains("[0] 1001 | Verwaltung 2026 | Nein | 2", Login());

            // Deleting every asset that is not U leaves none pending. Opening the options and
            // going back refreshes the list to Ja and 0.
            Db.DeleteItemsList(Db.GetItems<AssetDB>().Where(a => a.SCANNER_STATUS != "U"));
            Assert.Contains("[0] 1001 | Verwaltung 2026 | Ja | 0", Run("click btnOptions", "back"));
        }
    }
}
