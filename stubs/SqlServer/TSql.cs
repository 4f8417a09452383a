// Stands in for SQL Server: rewrites the few T-SQL forms that the app and its schema use into
// SQLite's SQL.
using System.Text.RegularExpressions;

namespace SqlServer;

public static class TSql
{
    static readonly Regex Top = new(@"\bSELECT\s+TOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex IsNull = new(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);
    static readonly Regex GetDate = new(@"\bGETDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex Hints = new(@"\s+WITH\s*\(\s*UPDLOCK\s*,\s*HOLDLOCK\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex Identity = new(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase);
    static readonly Regex Output = new(
        @"DECLARE\s+(@\w+)\s+TABLE\s*\([^)]*\)\s*;\s*(INSERT\s+INTO\s+\w+\s*\([^)]*\))\s*OUTPUT\s+INSERTED\.(\w+)\s+INTO\s+\1\s+(VALUES\s*\([^;]*\))\s*;\s*SELECT\s+\w+\s+FROM\s+\1\s*;?",
        RegexOptions.IgnoreCase);

    public static string ToSqlite(string sql)
    {
        sql = Output.Replace(sql, "$2 $4 RETURNING $3;");
        sql = IsNull.Replace(sql, "IFNULL(");
        sql = GetDate.Replace(sql, "datetime('now', 'localtime')");
        sql = Hints.Replace(sql, "");
        sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
        // TOP (n) stands only in single SELECTs, so its LIMIT goes at the statement's end.
        if (Top.Match(sql) is { Success: true } top)
            sql = Top.Replace(sql, "SELECT", 1).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
        return sql;
    }
}
