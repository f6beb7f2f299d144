/*
 * Runs one named job of a handler class against the HighWay database from the command line, in a
 * single transaction that is committed when the job returns true and rolled back when it returns
 * false. Main opens the connection, passes the transaction to Run, then prints the result with the
 * error text and exits with 0 or 1. Run loads the instance, fakes a web host and calls the handler
 * method by reflection.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Npgsql;
using SuperMap.RealEstate.HighWay.Running.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Business;

namespace Example
{
    /// <summary>
    /// Does the workflow host's part: Example &lt;handler class&gt; &lt;EndProcess|PutInStorage|DeleteProcess&gt; &lt;HIGHWAYPROINST_ID&gt;
    /// </summary>
    public class Program
    {
        static int Main(string[] args)
        {
            using (NpgsqlConnection _Connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["HighWay"].ConnectionString))
            {
                _Connection.Open();
                NpgsqlTransaction _Transaction = _Connection.BeginTransaction();
                string ErrorString;
                // args[2] must parse as an integer; a missing argument or a non-number throws
                // here, before either Commit or Rollback is reached.
                bool _Result = Run(_Transaction, args[0], args[1], int.Parse(args[2]), Directory.GetCurrentDirectory(), out ErrorString);
                if (_Result)
                    _Transaction.Commit();
                else
                    _Transaction.Rollback();
                Console.WriteLine(_Result + " " + ErrorString);
                return _Result ? 0 : 1;
            }
        }

        /// <summary>
        /// Loads the working instance by id, null where there is none, and calls the handler's job on
        /// the same transaction, with AppRoot as the application root, as a web host would have it.
        /// </summary>
        public static bool Run(DbTransaction Transaction, string HandlerName, string MethodName, int HIGHWAYPROINST_ID, string AppRoot, out string ErrorString)
        {
            HIGHWAYPROINST _HIGHWAYPROINST = new HIGHWAYPROINST(Transaction);
            _HIGHWAYPROINST.HIGHWAYPROINST_ID = HIGHWAYPROINST_ID;
            if (!_HIGHWAYPROINST.Select())
                _HIGHWAYPROINST = null;
            ProInst WorkFlowProInst = new ProInst(Transaction);

            // The application paths and HttpContext.Current give the handler the environment a web
            // host would, and are set before the handler is created or called.
            AppDomain.CurrentDomain.SetData(".appPath", AppRoot + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));

            // Passing true makes an unknown handler name throw instead of returning null.
            Type _HandlerType = typeof(ProInst).Assembly.GetType("SuperMap.RealEstate.HighWay.Plugins.Cloud." + HandlerName, true);
            object[] _Arguments = { WorkFlowProInst, null };
            // The handler is constructed with the instance, possibly null, and the method receives
            // the process instance plus an out string, which Invoke writes back into
            // _Arguments[1].
            bool _Result = (bool)_HandlerType.GetMethod(MethodName).Invoke(Activator.CreateInstance(_HandlerType, _HIGHWAYPROINST), _Arguments);
            ErrorString = (string)_Arguments[1];
            return _Result;
        }
    }
}
