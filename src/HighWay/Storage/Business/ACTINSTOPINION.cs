using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// HIGHWAY_STORAGE.T_ACTINSTOPINION: the stored copy of HIGHWAY_RUNNING.T_ACTINSTOPINION, with the same columns
    /// </summary>
    public class ACTINSTOPINION : Running.Business.ACTINSTOPINION
    {
        public ACTINSTOPINION(BusinessObject Parent) : base(Parent) { }
    }
}
