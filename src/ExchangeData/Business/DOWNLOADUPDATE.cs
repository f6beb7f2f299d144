using System;
using System.Data.Common;
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.ExchangeData.Business
{
    /// <summary>
    /// 下载数据版本: the time of the newest data of a table, per code of a service area or province,
    /// for the servers below to download (EXCHANGEDATA.T_DOWNLOADUPDATE)
    /// </summary>
    public class DOWNLOADUPDATE : BusinessObject
    {
        DOWNLOADUPDATE(DbTransaction Transaction) : base(Transaction) { }

        public int? DOWNLOADUPDATE_ID { get; set; }
        public string UPDATE_CODE { get; set; }
        public string TABLE_NAME { get; set; }
        public DateTime? UPDATE_DATE { get; set; }

        public static void UpdateDataVersion(DbTransaction Transaction, string UPDATE_CODE, string TABLE_NAME, DateTime UPDATE_DATE)
        {
            DOWNLOADUPDATE _DOWNLOADUPDATE = new DOWNLOADUPDATE(Transaction);
            _DOWNLOADUPDATE.AddSearchParameter("UPDATE_CODE", UPDATE_CODE);
            _DOWNLOADUPDATE.AddSearchParameter("TABLE_NAME", TABLE_NAME);
            if (_DOWNLOADUPDATE.Search())
                _DOWNLOADUPDATE.Delete();
            _DOWNLOADUPDATE.ResetProperty();
            _DOWNLOADUPDATE.UPDATE_CODE = UPDATE_CODE;
            _DOWNLOADUPDATE.TABLE_NAME = TABLE_NAME;
            _DOWNLOADUPDATE.UPDATE_DATE = UPDATE_DATE;
            _DOWNLOADUPDATE.Insert();
        }
    }
}
