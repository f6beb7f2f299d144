using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Running.Business
{
    /// <summary>
    /// 变更记录: FIELD_VALUE holds the id of the changed row of TABLE_NAME (HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE)
    /// </summary>
    public class MODIFYFROMSTORAGE : BusinessObject
    {
        public MODIFYFROMSTORAGE(BusinessObject Parent) : base(Parent) { }

        public int? MODIFYFROMSTORAGE_ID { get; set; }
        public int? HIGHWAYPROINST_ID { get; set; }
        public string TABLE_NAME { get; set; }
        public int? FIELD_VALUE { get; set; }
    }
}
