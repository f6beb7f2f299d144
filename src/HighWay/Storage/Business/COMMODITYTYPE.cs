/*
 * Maps a commodity type id to its code and name; Select loads one, on the parent's transaction,
 * once COMMODITYTYPE_ID is set.
 */
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// 商品类型 (HIGHWAY_STORAGE.T_COMMODITYTYPE)
    /// </summary>
    public class COMMODITYTYPE : BusinessObject
    {
        public COMMODITYTYPE(BusinessObject Parent) : base(Parent) { }

        public int? COMMODITYTYPE_ID { get; set; }
        public string COMMODITYTYPE_CODE { get; set; }
        public string COMMODITYTYPE_NAME { get; set; }
    }
}
