// Stand-in for the workflow host's process instance: the host is not part of this plug-in. It only
// carries the host's transaction, so that business objects can be made from it.
using System.Data.Common;
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.WorkFlow.Instance.Business
{
    public class ProInst : BusinessObject
    {
        public ProInst(DbTransaction Transaction) : base(Transaction) { }
    }
}
