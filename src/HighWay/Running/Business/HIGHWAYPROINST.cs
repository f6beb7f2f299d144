/*
 * Holds one review process instance, the row that the other HighWay records point to by
 * HIGHWAYPROINST_ID.
 */
using System;
using System.Data.Common;
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Running.Business
{
    /// <summary>
    /// 商品复核流程实例 (HIGHWAY_RUNNING.T_HIGHWAYPROINST)
    /// </summary>
    public class HIGHWAYPROINST : BusinessObject
    {
        public HIGHWAYPROINST(BusinessObject Parent) : base(Parent) { }

        public HIGHWAYPROINST(DbTransaction Transaction) : base(Transaction) { }

        public int? HIGHWAYPROINST_ID { get; set; }
        /// <summary>
        /// Load fills Dept_ID from a DEPT_ID column, because its lookup ignores case.
        /// </summary>
        public int? Dept_ID { get; set; }
        public int? HIGHWAYPROINST_NEXTID { get; set; }
        public DateTime? HIGHWAYPROINST_ENDDATE { get; set; }
    }
}
