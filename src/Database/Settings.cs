/*
 * Holds one row of station, parameter name and value in its own table, which the TALLETODatabase
 * constructor creates; the three-argument constructor fills all three text columns at once and
 * leaves A_ID at 0, so the first SaveItem inserts it.
 */
using System.Xml.Serialization;
using talleto;

namespace talleto.Droid.Database {
    public class Settings : BusinessEntityBase
    {
        public string station { get; set; } = string.Empty;
        public string xparameter { get; set; } = string.Empty;
        public string xvalue { get; set; } = string.Empty;
        /// <summary>
        /// SQLite-net builds objects through this constructor when reading rows.
        /// </summary>
        public Settings()
        {
        }

        public Settings(string _station, string _xparameter, string _xvalue)
        {
            this.station = _station;
            this.xparameter = _xparameter;
            this.xvalue = _xvalue;
        }
    }
}
