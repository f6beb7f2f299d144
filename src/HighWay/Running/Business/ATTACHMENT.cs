using SuperMap.RealEstate.Data;

namespace SuperMap.RealEstate.HighWay.Running.Business
{
    /// <summary>
    /// 附件: ATTACHMENT_NAME is the file under UploadImageDir/CompactFile/ (HIGHWAY_RUNNING.T_ATTACHMENT)
    /// </summary>
    public class ATTACHMENT : BusinessObject
    {
        public ATTACHMENT(BusinessObject Parent) : base(Parent) { }

        public int? ATTACHMENT_ID { get; set; }
        public int? PROINST_ID { get; set; }
        public string ATTACHMENT_NAME { get; set; }
    }
}
