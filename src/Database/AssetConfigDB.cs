namespace talleto.Droid.Database
{
    /// <summary>
    /// Column layout of the asset fields: position, field name, visibility, header, width and the
    /// read-only and displayed flags that the server sets.
    /// </summary>
    public class AssetConfigDB : BusinessEntityBase
    {
        public int position { get; set; }
        public string field { get; set; } = string.Empty;
        public bool visible { get; set; }
        public string header { get; set; } = string.Empty;
        public int width { get; set; }
        public bool readonlyField { get; set; }
        public bool displayonscanner { get; set; }

        public AssetConfigDB()
        {
        }

        public AssetConfigDB(int _position, string _field, bool _visible, string _header, int _width, bool _readonlyField, bool _displayonscanner)
        {
            this.position = _position;
            this.field = _field;
            this.visible = _visible;
            this.header = _header;
            this.width = _width;
            this.readonlyField = _readonlyField;
            this.displayonscanner = _displayonscanner;
        }
    }
}
