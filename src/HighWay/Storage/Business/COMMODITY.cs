using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// HIGHWAY_STORAGE.T_COMMODITY: the stored copy of HIGHWAY_RUNNING.T_COMMODITY, with the same columns
    /// </summary>
    public class COMMODITY : Running.Business.COMMODITY
    {
        public COMMODITY(BusinessObject Parent) : base(Parent) { }
    }
}
