using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// HIGHWAY_STORAGE.T_MODIFYFROMSTORAGE: the stored copy of HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE, with the same columns
    /// </summary>
    public class MODIFYFROMSTORAGE : Running.Business.MODIFYFROMSTORAGE
    {
        public MODIFYFROMSTORAGE(BusinessObject Parent) : base(Parent) { }
    }
}
