using System.Data.Common;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    public static class CommonHelper
    {
        /// <summary>
        /// 根据服务区的省份编码取省份代码: the key of the PROVINCE_CODE app setting and the suffix
        /// of the province's table T_COMMODITY_&lt;code&gt;
        /// </summary>
        public static string GetProvinceCode(int? PROVINCE_CODE, DbTransaction Transaction)
        {
            PROVINCE _PROVINCE = new PROVINCE(Transaction);
            _PROVINCE.PROVINCE_ID = PROVINCE_CODE;
            _PROVINCE.Select();
            return _PROVINCE.PROVINCE_CODE;
        }
    }
}
