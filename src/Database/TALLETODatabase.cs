/*
 * Wraps one SQLite-net connection to a database file in the personal folder and offers generic
 * read, save and delete helpers for IBusinessEntity types, plus lookups on the parameter,
 * inventory and asset tables. Reads go through GetItems, which returns a whole table as an
 * enumerable, so the Where and OrderBy filters that callers add run in memory. SaveItem chooses
 * insert or update from A_ID, and the seeding methods rely on it to insert fresh rows. The
 * constructor opens the connection and creates the tables, and AtFirstStartCreateTables then fills
 * an empty parameter table with defaults and the asset column configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using SQLite;
using System.Linq.Expressions;
using talleto;

namespace talleto.Droid.Database
{
    /**
     * TALLETO access to a sqlite database
     * 
     **/
    public class TALLETODatabase
    {
        /// <summary>
        /// Holds only a file name at first; the constructor joins it with Root, so after
        /// construction it holds the full path.
        /// </summary>
        private string location = "talleto.db3";
        string Root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>
        /// Set only in the constructor; every method below shares this single connection.
        /// </summary>
        private SQLiteConnection Connection
        {
            get;
        }
        /*
         * constructor of an TALLETO Database instance
         * esteblish a connection and create the table, if there not exist
         * */
        public TALLETODatabase()
        {
            location = Path.Combine(Root, location);
            // The second argument tells SQLite-net to store DateTime values as ticks, which
            // affects how LogDB.dateTimeEvent is written and read.
            this.Connection = new SQLiteConnection(this.location, true);

            try
            {
                // CreateTable creates each table only if it is missing, so constructing this class
                // again keeps existing rows; the ParameterDB and AssetConfigDB tables start empty
                // until AtFirstStartCreateTables seeds them.
                Connection.CreateTable<ParameterDB>();
                Connection.CreateTable<Settings>();
                Connection.CreateTable<InventoryDB>();
                Connection.CreateTable<AssetDB>();
                Connection.CreateTable<AssetConfigDB>();
                Connection.CreateTable<LogDB>();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gets an item by id
        /// </summary>
        /// <param name="id">The id of the object</param>
        /// <returns><see cref="IBusinessEntity"/></returns>
        public T GetItem<T>(int id) where T : IBusinessEntity, new()
        {
            // Reads every row of T and filters in memory on the local key A_ID; returns default,
            // which is null for these entity classes, when no row matches.
            return this.GetItems<T>().Where(i => i.A_ID == id).FirstOrDefault();
        }

        /// checks whether an object with specified id exists
        /// <param name="id">The id of the object.</param>
        /// <returns><c>true</c> if an object exist, otherwise <c>false</c>.</returns>
        public bool IsItemExist<T>(int id) where T : IBusinessEntity, new()
        {
            // Uses the same full read as GetItem and tests only A_ID, not entity-specific numbers
            // such as invetoryID or AssetDB.ID.
            return this.GetItems<T>().Where(i => i.A_ID == id).Any();
        }

        /// <summary>
        /// Gets all items
        /// </summary>
        /// <returns>All items of type <see cref="IBusinessEntity"/>.</returns>
        public IEnumerable<T> GetItems<T>() where T : IBusinessEntity, new()
        {
            // Builds the identity projection i => i, so the Select below passes whole rows through
            // unchanged.
            ParameterExpression parameterExpression = Expression.Parameter(typeof(T), "i");
            var lambda = Expression.Lambda<Func<T, T>>(parameterExpression, new ParameterExpression[] { parameterExpression});
            // The static return type is IEnumerable<T>, so any LINQ a caller chains on afterwards
            // uses Enumerable methods on the rows read, not SQL.
            return this.Connection.Table<T>().Select<T>(lambda);
        }

        /// <summary>
        /// Saves one item. If its id exists the existing item will be updated, else a new item will be inserted.
        /// </summary>
        /// <param name="item">The item to be saved</param>
        /// <returns>The count of the inserted or updated items of 0.</returns>
        public int SaveItem<T>(T item) where T : IBusinessEntity
        {
            // A_ID 0 is the unsaved default, so the row is inserted and SQLite-net writes the new
            // autoincrement key back into item. Example: a fresh ParameterDB goes in with A_ID 0
            // and comes back with, say, 5; saving it again then takes the update branch for row 5.
            if (item.A_ID == 0)
            {
                return Connection.Insert(item);
            }
            else
            {
                // Updates the row whose primary key equals A_ID and returns 0 when no such row
                // exists.
                return Connection.Update(item);
            }
        }

        /// <summary>
        /// Saves a list of items in a transaction
        /// </summary>
        /// <param name="items"></param>
        public void SaveItems<T>(IEnumerable<T> items) where T : IBusinessEntity
        {
            // Inserts and updates share one transaction, so the batch is much faster. If a save
            // throws, the transaction is rolled back and the exception passes on.
            Connection.BeginTransaction();
            try
            {
                foreach (T item in items)
                {
                    // Each item still gets SaveItem's choice between insert and update, so new and
                    // existing items can be mixed in one batch.
                    this.SaveItem(item);
                }
                Connection.Commit();
            }
            catch
            {
                Connection.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Deletes one item
        /// </summary>
        /// <param name="item">The item to be deleted</param>
        /// <returns>Count of deleted objects or 0.</returns>
        public int DeleteItem<T>(T item) where T : IBusinessEntity, new()
        {
            // Deletes by primary key, so the item must carry the A_ID it received on insert;
            // otherwise no row matches and 0 is returned.
            return this.Connection.Delete(item);
        }
        /// <summary>
        /// Deletes all entries
        /// </summary>
        /// <returns></returns>
        public int DeleteItems<T>() where T : IBusinessEntity, new()
        {
            // Removes every row but keeps the table itself, and returns the number of rows
            // removed.
            return Connection.DeleteAll<T>();
        }
        /// <summary>
        /// delete all entries of a list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        public void DeleteItemsList<T>(IEnumerable<T> items) where T : IBusinessEntity, new()
        {
            foreach (T item in items)
            {
                // Each delete runs on its own; unlike SaveItems, no transaction wraps the loop.
                this.DeleteItem(item);
            }
        }

        /// <summary>
        /// Delete the Table
        /// </summary>
        public void DropTable<T>() where T : IBusinessEntity, new()
        {
            // Removes the table together with its rows; CreateTable must run before T is read or
            // saved again.
            Connection.DropTable<T>();
        }
        /// <summary>
        /// (Re)creates the Database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <see cref="IBusinessEntity"/>.
        public void CreateTable<T>() where T : IBusinessEntity, new()
        {
            // Creates the table for T only if it does not already exist.
            Connection.CreateTable<T>();
        }
        /// <summary>
        /// Get the value of a parameter in parmaeterDB 
        /// </summary>
        /// <param name="pXParameterName"></param>
        public string GetXvalueParameterDB(string pXParameterName)
        {
            // Returns the xvalue of the first row with this name, or null when no such row exists;
            // a row stored with an empty value returns "" instead.
            return this.GetItems<ParameterDB>().Where(i => i.xparameter == pXParameterName).FirstOrDefault()?.xvalue;
        }
        /// <summary>
        /// Set the value of a parameter in parmaeterDB 
        /// </summary>
        /// <param name="pXParameter"></param>
        /// <param name="pXvalue"></param>
        public void SetXvalueParameterDB(string pXParameter, string pXvalue)
        {
            // Only an existing row is changed; an unknown name writes nothing and creates no row.
            var parameter = this.GetItems<ParameterDB>()
                .Where(i => i.xparameter == pXParameter).FirstOrDefault();
            if (parameter != null)
            {
                parameter.xvalue = pXvalue;
                // The fetched row already has a nonzero A_ID, so SaveItem updates it instead of
                // inserting a second copy.
                this.SaveItem(parameter);
            }
        }
        /// <summary>
        /// Create all Database tables if not existed at first start
        /// </summary>
        /// <see cref="ParameterDB"/>.
        public void AtFirstStartCreateTables(int pParameterNumber)
        {
            var listOfParameter = this.GetItems<ParameterDB>();
            // An empty parameter table marks the first start, so both the parameter defaults and
            // the asset column configuration are seeded.
            if (!listOfParameter.Any()) // no parameterDB exist
            {
                CreateTableParameter();
                CreateTableAssetConfig();
            }
            else if (this.GetItems<ParameterDB>().Count() < pParameterNumber)
            {
                // This branch runs when the table has rows but fewer than pParameterNumber. It
                // appends the two parameters at the end of CreateTableParameter, for example
                // taking a table of 30 rows to 32 when pParameterNumber is 32.
                ParameterDB newPdb = new ParameterDB("testscanner", "SHOWPRINTBUTTON", "false");
                this.SaveItem(newPdb);

                newPdb = new ParameterDB("testscanner", "BARCODE_FORMAT", "ALL");
                this.SaveItem(newPdb);
            }
        }


        /// <summary>
        /// Check if an inventory with the id exists
        /// </summary>
        /// <param name="pInventoryID"></param>
        public bool IsInventoryExist(int pInventoryID)
        {
            // Matches on the inventory number invetoryID, not on the local key A_ID that
            // IsItemExist checks.
            return this.GetItems<InventoryDB>().Where(i => i.invetoryID == pInventoryID).Any();
        }
        /// <summary>
        /// Gets all inventory Assets with given InventoryID
        /// </summary>
        /// <param name="pInventoryID"></param>
        /// <returns>IEnumerable of AssertDBItems(inventory)</returns>
        public List<AssetDB> GetInventoryAssetsDB(string pInventoryID)
        {
            // Compares INVENTORY_ID as a string and sorts by the local key A_ID; the result is an
            // empty list, not null, when nothing matches.
            return this.GetItems<AssetDB>().OrderBy(i => i.A_ID)
                .Where(i => i.INVENTORY_ID == pInventoryID).ToList();
        }
        /// <summary>
        /// Gets next negativ asset id
        /// </summary>
        public int GetNextNegativeAssetId()
        {
            // Sorting the negative IDs ascending puts the most negative one first. Example: with
            // IDs -1, -3 and 5 it picks -3 and returns -4, so a new offline asset never reuses a
            // negative ID already stored.
            var newAsset = this.GetItems<AssetDB>().Where(i => i.ID  < 0)
                .OrderBy(i => i.ID).FirstOrDefault();
            if (newAsset != null)
            {
                return newAsset.ID  - 1;
            }
            else
            {
                // With no negative ID stored, numbering starts at -1.
                return -1;
            }
        }
        /// <summary>
        /// Gets next negativ inventory id
        /// </summary>
        public int GetNextNegativeInventoryId()
        {
            // Same scheme as GetNextNegativeAssetId: with invetoryID values -2 and 7 it returns
            // -3, and -1 when none is negative.
            var newInventory = this.GetItems<InventoryDB>().Where(i => i.invetoryID < 0)
                .OrderBy(i => i.invetoryID).FirstOrDefault();
            if (newInventory != null)
            {
                return newInventory.invetoryID - 1;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Finds the first inventory by its invetoryID, not by A_ID, and returns null when none
        /// matches.
        /// </summary>
        public InventoryDB GetInventoryDB(int pInventoryID)
        {
            return this.GetItems<InventoryDB>()
                .Where(i => i.invetoryID == pInventoryID).FirstOrDefault();
        }

        /// <summary>
        /// Create ParameterDB table
        /// </summary>
        public void CreateTableParameter()
        {
            // Every object built here has A_ID 0, so each SaveItem inserts a new row in its own
            // statement. AtFirstStartCreateTables calls this only on an empty table, and a second
            // call would add another full set of rows.
            ParameterDB cPDB = new ParameterDB("testscanner", "SCANNERNAME", "testscanner");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "PASSWORD", "<password>");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "DELETEDAYS", "30");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "REGEX", "^[#]{1}[A-Z]+[;]+[a-zA-Z0-9]*[;]+[0-9]*[;]+[0-9]*[;]?[\\w]*[;]?[\\w]*");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "SERVICE_URL", "http://192.168.8.53:6525/DataService?wsdl");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "ASSET_LENGTH", "12");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "SUBNUMBER_LENGTH", "4");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "EQUIPMENT_LENGTH", "18");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "DOLOG", "true");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "MIN_ASSET_LENGTH", "1");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "MIN_SUBNUMBER_LENGTH", "1");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "MIN_EQUIPMENT_LENGTH", "1");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "FIXED_SCAN_STRING_LENGTH", "false");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "WELCOME", "Beispiel TEST Umgebung");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "TIMESYNCH", "false");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "DATEFORMAT", "dd.MM.yyyy");
            this.SaveItem(cPDB);
            
            cPDB = new ParameterDB("testscanner", "SPLIT_PARAMETER", ";");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "ASSET_OFFSET", "7");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "SUBNUMBER_OFFSET", "11");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "EQUIPMENT_OFFSET", "12");
            this.SaveItem(cPDB);

            cPDB = new ParameterDB("testscanner", "COMPANY_CODE_LENGTH", "4");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "COMPANY_CODE_OFFSET", "3");
            this.SaveItem(cPDB);
            // Stores an empty string as the value, so GetXvalueParameterDB returns "" here and not
            // the null it gives for a missing name.
            cPDB = new ParameterDB("testscanner", "COMPANY_CODE_FIX_VALUE", "");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "COMPANY_CODE_LOCATION", "1");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "ASSET_LOCATION", "2");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "SUBNUMBER_LOCATION", "3");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "EQUIPMENT_LOCATION", "4");
            this.SaveItem(cPDB);

            cPDB = new ParameterDB("testscanner", "SUBNUMBER_FIX_VALUE", "");
            this.SaveItem(cPDB);
            cPDB = new ParameterDB("testscanner", "EQUIPMENT_FIX_VALUE", "");
            this.SaveItem(cPDB);

            cPDB = new ParameterDB("testscanner", "LOCATION", "false");
            this.SaveItem(cPDB);

            // These last two must match the pair added in AtFirstStartCreateTables for tables
            // seeded before they existed.
            cPDB = new ParameterDB("testscanner", "SHOWPRINTBUTTON", "false");
            this.SaveItem(cPDB);
            
            cPDB = new ParameterDB("testscanner", "BARCODE_FORMAT", "ALL");
            this.SaveItem(cPDB);
        }

        /// <summary>
        /// Create AssetConfig table
        /// </summary>
        public void CreateTableAssetConfig()
        {
            // Inserts 31 rows in all. The first argument counts up from 0 to 30, and the second
            // names an AssetDB property, apart from CHECKBOX.
            AssetConfigDB cPDB = new AssetConfigDB(0, "CHECKBOX", true, "I", 30, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(1, "ASSET", true, "Anlage #", 100, true, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(2, "SUBNUMBER", true, "Sub #", 60, true, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(3, "ASSETCLASS", true, "Klasse", 20, true, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(4, "DESCRIPT", true, "Name", 400, false, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(5, "DESCRIPT2", true, "Name2", 50, false, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(6, "SERIAL_NO", false, "S/N", 200, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(7, "INVENT_NO", true, "Inventar-Nummer", 100, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(8, "QUANTITY", true, "Menge", 40, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(9, "BASE_UOM_ISO", false, "ME", 40, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(10, "HISTORY", false, "Historie", 30, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(11, "MAIN_DESCRIPT", false, " ", 1, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(12, "ACCT_DETRM", false, " ", 1, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(13, "BASE_UOM", false, " ", 1, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(14, "XDATE", true, "Datum", 78, false, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(15, "XNOTE", true, "Bemerkung", 100, false, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(16, "INCLUDE_IN_LIST", true, "InvKz", 50, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(17, "TALLETO_STATUS", true, "Status", 55, true, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(18, "ID", false, "", 0, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(19, "ROOM", true, "Raum", 100, true, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(20, "COSTCENTER", true, "Kostenstelle", 100, false, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(21, "SAPERROR", true, "SAP Fehler/Text", 100, true, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(22, "SCANNER_NAME", true, "Scanner", 50, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(23, "LATITUDE", true, "Latitude", 1, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(24, "LONGITUDE", true, "Longitude", 1, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(25, "ALTITUDE", true, "Altitude", 1, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(26, "COMPANYCODE", true, "BuKrs", 40, true, true);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(27, "INVENTORY_ID", false, "Inventurlauf Nummer", 0, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(28, "SCANNER_STATUS", false, "Scanner Status", 10, false, false);
            this.SaveItem(cPDB);
            // A_ID is the local key inherited from BusinessEntityBase and gets an entry like the
            // AssetDB columns.
            cPDB = new AssetConfigDB(29, "A_ID", false, "ID Lokal", 10, false, false);
            this.SaveItem(cPDB);
            cPDB = new AssetConfigDB(30, "TYPE", false, "Type", 10, false, false);
            this.SaveItem(cPDB);
        }
    }
}
