using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Storage.Business
{
    /// <summary>
    /// HIGHWAY_STORAGE.T_ATTACHMENT: the stored copy of HIGHWAY_RUNNING.T_ATTACHMENT, with the same columns
    /// </summary>
    public class ATTACHMENT : Running.Business.ATTACHMENT
    {
        public ATTACHMENT(BusinessObject Parent) : base(Parent) { }
    }
}
