/*
 * Filter that ties an entry to a database entry: the global data holds the Database, and the local
 * data holds a list of entries whose first element serves as Entry.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class FilterDatabaseLocalData : FilterLocalData
{
    public List<DatabaseEntry> entries = new List<DatabaseEntry>();

    public DatabaseEntry Entry {
        // An empty list gives null.
        get { return entries.Count > 0 ? entries[0] : null; }
    }
    

	public void Init (Database _db)
	{		   
	    entries.Clear();
    }
}
public class FilterDatabaseGlobalData : FilterGlobalData
{
	public Database Database;
	public Type GetDatabaseType ()
	{
		// Null when no database is set; otherwise the database's runtime type.
		return Database != null ? Database.GetType () : null;
	}
}

namespace Mimenia.SDK
{
	public class FilterDatabase : Filter<FilterDatabaseGlobalData, FilterDatabaseLocalData>
	{
        public override string GetFilterName ()
        {
            return "Database Entry";
        }
        public override string GetFilterDescription ()
        {
            return "Filters by certain entry of database";
        }
    }
}
