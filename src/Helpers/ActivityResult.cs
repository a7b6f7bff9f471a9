namespace talleto.Droid.Helpers
{
    /// <summary>
    /// Request codes of the activities started for a result.
    /// </summary>
    public enum ActivityResult
    {
        Searchrun = 1
    }
}
