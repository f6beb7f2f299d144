/*
 * Maps one service area row of the storage schema; its PROVINCE_CODE holds a PROVINCE_ID, which
 * CommonHelper.GetProvinceCode looks up in T_PROVINCE to get the province code.
 */
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// 服务区: STATISTIC_TYPE 4000 is a province's quality inspection department (HIGHWAY_STORAGE.T_SERVERPART)
    /// </summary>
    public class SERVERPART : BusinessObject
    {
        public SERVERPART(BusinessObject Parent) : base(Parent) { }

        public int? SERVERPART_ID { get; set; }
        public string SERVERPART_CODE { get; set; }
        public string SERVERPART_NAME { get; set; }
        public int? PROVINCE_CODE { get; set; }
        public int? STATISTIC_TYPE { get; set; }
    }
}
