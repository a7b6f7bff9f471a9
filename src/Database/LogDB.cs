using System;
using System.Xml.Serialization;
using SQLite;
using talleto;

namespace talleto.Droid.Database
{
    /// <summary>
    /// LogDB entity: stores actions 
    /// </summary>
    public class LogDB : BusinessEntityBase
    {
        /// <summary>
        /// Stored in UTC when the object is created; converted to local time only for display.
        /// </summary>
        public DateTime dateTimeEvent { get; set; } = DateTime.UtcNow;
        public String logstring { get; set; } = string.Empty;

        // Property without database column and
        // display the date without UTC Offset
        [SQLite.Ignore]
        public string CreatedDisplay
        {
            // Uses the device time zone, so the same row can show a different time on another
            // device.
            get
            {
                return this.dateTimeEvent.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        public LogDB()
        {

        }
    }
}
