/*
 * Holds the opinion text of a review instance, linked by HIGHWAYPROINST_ID; its Storage namesake
 * inherits these columns for HIGHWAY_STORAGE.
 */
using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Running.Business
{
    /// <summary>
    /// 处理意见 (HIGHWAY_RUNNING.T_ACTINSTOPINION)
    /// </summary>
    public class ACTINSTOPINION : BusinessObject
    {
        public ACTINSTOPINION(BusinessObject Parent) : base(Parent) { }

        public int? ACTINSTOPINION_ID { get; set; }
        public int? HIGHWAYPROINST_ID { get; set; }
        public string OPINION_CONTENT { get; set; }
    }
}
