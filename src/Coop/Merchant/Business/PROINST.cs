/*
 * Binds a merchant process instance row, with its PROINST_ID and PROINST_STATE, to the parent's
 * transaction.
 */
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.Coop.Merchant.Business
{
    /// <summary>
    /// 商户流程实例 (COOP_MERCHANT.T_PROINST)
    /// </summary>
    public class PROINST : BusinessObject
    {
        public PROINST(BusinessObject Parent) : base(Parent) { }

        public int? PROINST_ID { get; set; }
        public int? PROINST_STATE { get; set; }
    }
}
