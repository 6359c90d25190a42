/*
 * Declares for System.Data.SQLite a collation named NVARCHAR_NOCASE that orders strings with
 * culture-aware, case-insensitive String.Compare.
 */
using System;
using System.Data.SQLite;

namespace WDManifest
{
    [SQLiteFunction(Name = "NVARCHAR_NOCASE", FuncType = FunctionType.Collation)]
    public class SQLiteCaseInsensitiveCollation : SQLiteFunction
    {
        public override int Compare(String x, String y)
        {
            return String.Compare(x, y, true);
        }
    }
}
