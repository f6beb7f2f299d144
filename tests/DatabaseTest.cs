using System;
using System.Configuration;
using System.IO;
using Npgsql;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs each test in a transaction that is rolled back, on emptied tables and rows of its own, and
    /// calls the handlers through the example host. Province 1 (code 33) is the configured one,
    /// province 2 (code 32) has its own table T_COMMODITY_32; service areas 40 and 50 are their
    /// quality inspection departments.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly NpgsqlConnection Connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["HighWay"].ConnectionString);
        protected readonly NpgsqlTransaction Transaction;
        protected readonly string AppRoot = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        protected DatabaseTest()
        {
            Connection.Open();
            Transaction = Connection.BeginTransaction();
            Sql("DROP TABLE IF EXISTS HIGHWAY_STORAGE.T_COMMODITY_32");
            Sql("TRUNCATE " + Scalar("SELECT string_agg(schemaname || '.' || tablename, ',') FROM pg_tables WHERE tableowner = CURRENT_USER"));
            Sql(@"INSERT INTO HIGHWAY_STORAGE.T_PROVINCE VALUES (1, '33'), (2, '32');
                INSERT INTO HIGHWAY_STORAGE.T_SERVERPART VALUES (10, 'SP10', 'A', 1, 1000), (11, 'SP11', 'B', 1, 1000),
                    (40, 'QC33', 'C', 1, 4000), (20, 'SP20', 'D', 2, 1000), (50, 'QC32', 'E', 2, 4000);
                INSERT INTO HIGHWAY_STORAGE.T_COMMODITYTYPE VALUES (1, '5101', '食品'), (2, '2001', '日用品');
                CREATE TABLE HIGHWAY_STORAGE.T_COMMODITY_32 (LIKE HIGHWAY_STORAGE.T_COMMODITY);");
            // The application root holds the settings as a web host's web.config, which Mono reads
            // once HttpContext has started the web configuration.
            Directory.CreateDirectory(AppRoot);
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(AppRoot, "web.config"));
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        }

        public void Dispose()
        {
            Transaction.Rollback();
            Connection.Dispose();
            Directory.Delete(AppRoot, true);
        }

        protected void Sql(string Text)
        {
            using (NpgsqlCommand _Command = new NpgsqlCommand(Text, Connection, Transaction))
                _Command.ExecuteNonQuery();
        }

        protected string Scalar(string Text)
        {
            using (NpgsqlCommand _Command = new NpgsqlCommand(Text, Connection, Transaction))
                return Convert.ToString(_Command.ExecuteScalar());
        }

        /// <summary>
        /// A working commodity of the instance, named by its change record.
        /// </summary>
        protected void AddCommodity(int HIGHWAYPROINST_ID, int COMMODITY_ID, int SERVERPART_ID, int BUSINESSTYPE, string COMMODITY_BARCODE, string COMMODITY_SYMBOL, int COMMODITY_TYPE = 2)
        {
            Sql(string.Format(@"INSERT INTO HIGHWAY_RUNNING.T_COMMODITY (COMMODITY_ID, SERVERPART_ID, PROVINCE_CODE, BUSINESSTYPE, COMMODITY_TYPE, COMMODITY_CODE, COMMODITY_BARCODE, COMMODITY_NAME, COMMODITY_SYMBOL, COMMODITY_HOTKEY, COMMODITY_STATE)
                SELECT {1}, {2}, PROVINCE_CODE, {3}, {6}, 'C{1}', '{4}', 'N{1}', '{5}', 'K', 1 FROM HIGHWAY_STORAGE.T_SERVERPART WHERE SERVERPART_ID = {2};
                INSERT INTO HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE VALUES ({1}, {0}, 'T_COMMODITY', {1})",
                HIGHWAYPROINST_ID, COMMODITY_ID, SERVERPART_ID, BUSINESSTYPE, COMMODITY_BARCODE, COMMODITY_SYMBOL, COMMODITY_TYPE));
        }

        /// <summary>
        /// A stored commodity, in T_COMMODITY or the table of the suffix.
        /// </summary>
        protected void AddStored(int COMMODITY_ID, int SERVERPART_ID, int BUSINESSTYPE, string COMMODITY_BARCODE, string COMMODITY_SYMBOL, int COMMODITY_STATE = 1, string TableSuffix = "")
        {
            Sql(string.Format(@"INSERT INTO HIGHWAY_STORAGE.T_COMMODITY{6} (COMMODITY_ID, SERVERPART_ID, PROVINCE_CODE, BUSINESSTYPE, COMMODITY_BARCODE, COMMODITY_NAME, COMMODITY_SYMBOL, COMMODITY_STATE)
                SELECT {0}, {1}, PROVINCE_CODE, {2}, '{3}', 'stored', '{4}', {5} FROM HIGHWAY_STORAGE.T_SERVERPART WHERE SERVERPART_ID = {1}",
                COMMODITY_ID, SERVERPART_ID, BUSINESSTYPE, COMMODITY_BARCODE, COMMODITY_SYMBOL, COMMODITY_STATE, TableSuffix));
        }

        /// <summary>
        /// Calls the handler's job through the example host, on this test's transaction.
        /// </summary>
        protected bool Run(string HandlerName, string MethodName, int HIGHWAYPROINST_ID, out string ErrorString)
        {
            return Example.Program.Run(Transaction, HandlerName, MethodName, HIGHWAYPROINST_ID, AppRoot, out ErrorString);
        }
    }
}
