namespace talleto.Droid.Database
{
    /// <summary>
    /// One parameter of a station (scanner): its name and value, stored as text.
    /// </summary>
    public class ParameterDB : Settings
    {
        public ParameterDB()
        {
        }

        public ParameterDB(string _station, string _xparameter, string _xvalue) : base(_station, _xparameter, _xvalue)
        {
        }
    }
}
