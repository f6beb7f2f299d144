using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// HIGHWAY_STORAGE.T_HIGHWAYPROINST: the stored copy of HIGHWAY_RUNNING.T_HIGHWAYPROINST, with the same columns
    /// </summary>
    public class HIGHWAYPROINST : Running.Business.HIGHWAYPROINST
    {
        public HIGHWAYPROINST(BusinessObject Parent) : base(Parent) { }
    }
}
