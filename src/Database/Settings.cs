using System.Xml.Serialization;
using talleto;

namespace talleto.Droid.Database {
    public class Settings : BusinessEntityBase
    {
        public string station { get; set; } = string.Empty;
        public string xparameter { get; set; } = string.Empty;
        public string xvalue { get; set; } = string.Empty;
        /// <summary>
        /// Has no parameterless constructor, which SQLite-net needs to build objects when reading
        /// rows.
        /// </summary>
        public Settings(string _station, string _xparameter, string _xvalue)
        {
            this.station = _station;
            this.xparameter = _xparameter;
            this.xvalue = _xvalue;
        }
    }
}
