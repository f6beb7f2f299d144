// Stand-in for the Oracle server, with stubs/oracle.sql: PostgreSQL runs the plug-in's Oracle SQL. The
// functions are loaded into PostgreSQL; what PostgreSQL cannot parse is translated here, as the SQL is
// handed to the connection.
using System.Text.RegularExpressions;

namespace SuperMap.RealEstate.Data
{
    internal static class OracleSql
    {
        public static string Translate(string Sql)
        {
            Sql = Regex.Replace(Sql, @"^ALTER SESSION SET CURRENT_SCHEMA = (\w+)$", "SET search_path TO $1, public");
            Sql = Regex.Replace(Sql, @"\b(\w+\.\w+)\.NEXTVAL\b", "nextval('$1')", RegexOptions.IgnoreCase);
            Sql = Regex.Replace(Sql, @"\bSYSDATE\b", "LOCALTIMESTAMP(0)", RegexOptions.IgnoreCase);
            // Oracle divides numbers as decimals, PostgreSQL divides integers as integers (1/86400 is 0).
            return Regex.Replace(Sql, @"\b(\d+)\s*/\s*(\d+)\b", "CAST($1 AS NUMERIC)/$2");
        }
    }
}
