using System.Data.Common;
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// 省份: PROVINCE_ID is what T_SERVERPART.PROVINCE_CODE holds (HIGHWAY_STORAGE.T_PROVINCE)
    /// </summary>
    public class PROVINCE : BusinessObject
    {
        public PROVINCE(DbTransaction Transaction) : base(Transaction) { }

        public int? PROVINCE_ID { get; set; }
        public string PROVINCE_CODE { get; set; }
    }
}
