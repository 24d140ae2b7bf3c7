/*
 * Table row holding the database version and a date, both stored as plain strings.
 */
using System;

namespace ZendaTra.Core
{
    public class VersionInfo : EvlaTec
    {
        public String DB_Version
        {
            get;
            set;
        }

        public String Date 
        {
            get;
            set; 
        }
    }
}
