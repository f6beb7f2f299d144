/*
 * Holds one commodity queued for the logistics system; leaving OUTCOMMODITY_ID null lets Insert
 * omit it.
 */
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.SendRec.Storage.Business
{
    /// <summary>
    /// 推送至物流系统的商品: OUTCOMMODITY_ID is generated (SENDREC_STORAGE.T_OUTCOMMODITY)
    /// </summary>
    public class OUTCOMMODITY : BusinessObject
    {
        public OUTCOMMODITY(BusinessObject Parent) : base(Parent) { }

        public int? OUTCOMMODITY_ID { get; set; }
        public int? SERVERPART_ID { get; set; }
        public int? COMMODITY_ID { get; set; }
        public string COMMODITY_CODE { get; set; }
        public string COMMODITY_BARCODE { get; set; }
        public string COMMODITY_NAME { get; set; }
        /// <summary>
        /// A string, not an int: the food test expects the type name 食品 in this column.
        /// </summary>
        public string COMMODITYTYPE_ID { get; set; }
    }
}
