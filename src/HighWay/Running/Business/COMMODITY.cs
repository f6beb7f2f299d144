/*
 * Holds one commodity of a service area. The Storage subclass and the suffixed province tables
 * reuse these properties, and CopyFrom moves them by name between such classes.
 */
using System;
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Running.Business
{
    /// <summary>
    /// 商品 (HIGHWAY_RUNNING.T_COMMODITY)
    /// </summary>
    public class COMMODITY : BusinessObject
    {
        /// <summary>
        /// FillCollection needs this parent constructor to create one object per row.
        /// </summary>
        public COMMODITY(BusinessObject Parent) : base(Parent) { }

        public int? COMMODITY_ID { get; set; }
        public int? SERVERPART_ID { get; set; }
        public int? PROVINCE_CODE { get; set; }
        public int? BUSINESSTYPE { get; set; }
        public int? COMMODITY_TYPE { get; set; }
        public string COMMODITY_CODE { get; set; }
        public string COMMODITY_BARCODE { get; set; }
        public string COMMODITY_NAME { get; set; }
        public string COMMODITY_SYMBOL { get; set; }
        public string COMMODITY_HOTKEY { get; set; }
        public int? COMMODITY_STATE { get; set; }
        public DateTime? OPERATE_DATE { get; set; }
    }
}
