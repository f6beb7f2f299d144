using System;
using System.Configuration;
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
    class Program
    {
        static int Main(string[] args)
        {
            using (NpgsqlConnection _Connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["HighWay"].ConnectionString))
            {
                _Connection.Open();
                NpgsqlTransaction _Transaction = _Connection.BeginTransaction();
                HIGHWAYPROINST _HIGHWAYPROINST = new HIGHWAYPROINST(_Transaction);
                _HIGHWAYPROINST.HIGHWAYPROINST_ID = int.Parse(args[2]);
                if (!_HIGHWAYPROINST.Select())
                    _HIGHWAYPROINST = null;
                ProInst WorkFlowProInst = new ProInst(_Transaction);

                // The current folder is the application root, as a web host would have it.
                AppDomain.CurrentDomain.SetData(".appPath", Directory.GetCurrentDirectory() + "/");
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));

                Type _HandlerType = typeof(ProInst).Assembly.GetType("SuperMap.RealEstate.HighWay.Plugins.Cloud." + args[0], true);
                object _Handler = Activator.CreateInstance(_HandlerType, _HIGHWAYPROINST);
                object[] _Arguments = { WorkFlowProInst, null };
                bool _Result = (bool)_HandlerType.GetMethod(args[1]).Invoke(_Handler, _Arguments);
                if (_Result)
                    _Transaction.Commit();
                else
                    _Transaction.Rollback();
                Console.WriteLine(_Result + " " + _Arguments[1]);
                return _Result ? 0 : 1;
            }
        }
    }
}
