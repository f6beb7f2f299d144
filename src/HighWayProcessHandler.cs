/*
 * Moves a review process's commodity changes from the running schema into storage, or discards
 * them. One HighWayProcessHandler wraps one running-side process record, and most business objects
 * and SQL here are built from that record. The T_MODIFYFROMSTORAGE rows with its ID say which
 * commodities belong to the process. PutInStorage publishes in one of two ways: it swaps whole
 * rows when T_RELATIONTABLES links the process to COOP_MERCHANT instances, and otherwise numbers,
 * checks and inserts each commodity. It then copies the process's records to storage and bumps a
 * download data version. EndProcess and DeleteProcess remove the running-side records instead, and
 * DeleteProcess also updates linked merchant instances and deletes uploaded files.
 */
using System;
using System.Linq;
using SuperMap.RealEstate.HighWay.Running.Business;
using SuperMap.RealEstate.HighWay.Storage.Business;
using SuperMap.RealEstate.WorkFlow.Instance.Business;
using HIGHWAYPROINST = SuperMap.RealEstate.HighWay.Running.Business.HIGHWAYPROINST;
using COMMODITY = SuperMap.RealEstate.HighWay.Running.Business.COMMODITY;
using MODIFYFROMSTORAGE = SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE;
using ATTACHMENT = SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT;
using ACTINSTOPINION = SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION;

namespace SuperMap.RealEstate.HighWay.Plugins.Cloud
{
    /// <summary>
    /// 商品复核信息发布
    /// </summary>
    public class HighWayProcessHandler
    {
        /// <summary>
        /// The running-side process record every method acts on. Each method checks it for null
        /// first and returns false with a message rather than throwing.
        /// </summary>
        HIGHWAYPROINST _HIGHWAYPROINST = null;
        /// <summary>
        /// Read per instance from app settings; a server part whose province matches it uses the
        /// unsuffixed T_COMMODITY tables. The key must exist, because ToString is called on its
        /// value during construction.
        /// </summary>
        protected string _PROVINCE_CODE = System.Configuration.ConfigurationManager.AppSettings["PROVINCE_CODE"].ToString();
        public HighWayProcessHandler(HIGHWAYPROINST __HIGHWAYPROINST)
        {
            _HIGHWAYPROINST = __HIGHWAYPROINST;
        }

        /// <summary>
        /// 还原补录
        /// </summary>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool EndProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_HIGHWAYPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // Commodities are found through a subquery on T_MODIFYFROMSTORAGE, so they must be
                // deleted before those rows below, or the lookup would come back empty and leave
                // them behind.
                foreach (COMMODITY _COMMODITY in new COMMODITY(_HIGHWAYPROINST).FillCollection("where COMMODITY_ID in(select Field_Value from HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE where HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + " AND TABLE_NAME = 'T_COMMODITY')"))
                    _COMMODITY.Delete();

                foreach (MODIFYFROMSTORAGE _MODIFYFROMSTORAGE in new MODIFYFROMSTORAGE(_HIGHWAYPROINST).FillCollection("where HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                    _MODIFYFROMSTORAGE.Delete();

                foreach (ATTACHMENT _ATTACHMENT in new ATTACHMENT(_HIGHWAYPROINST).FillCollection("where PROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                    _ATTACHMENT.Delete();

                foreach (ACTINSTOPINION _ACTINSTOPINION in new ACTINSTOPINION(_HIGHWAYPROINST).FillCollection("WHERE HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                    _ACTINSTOPINION.Delete();

                // The process record goes last, after every child row keyed by its ID.
                _HIGHWAYPROINST.Delete();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure becomes ErrorString and false; this method does nothing to restore
                // rows deleted before the exception.
                ErrorString = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool PutInStorage(ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            // Unlike the other two methods, there is no try/catch here, so database errors
            // propagate to the caller instead of filling ErrorString.
            if (_HIGHWAYPROINST == null)
            {
                ErrorString = "当前流程不存在";
                return false;
            }
            // ProvinceCode becomes a table-name suffix: empty for the home province, otherwise an
            // underscore plus the code. With a looked-up code of 12 and a configured 34, storage
            // statements target HIGHWAY_STORAGE.T_COMMODITY_12. ServerPart stays "0" unless the
            // lookup below finds a server part.
            string ProvinceCode = "";
            string ServerPart = "0";
            if (_HIGHWAYPROINST.Dept_ID != null)        //当前工商部门id不为空
            {
                SERVERPART _SERVERPART = new SERVERPART(_HIGHWAYPROINST);
                _SERVERPART.SERVERPART_ID = _HIGHWAYPROINST.Dept_ID;
                if (_SERVERPART.Select())
                {
                    ProvinceCode = CommonHelper.GetProvinceCode(_SERVERPART.PROVINCE_CODE, _HIGHWAYPROINST.Transaction);
                    if (ProvinceCode == _PROVINCE_CODE)
                        ProvinceCode = "";
                    else
                        ProvinceCode = "_" + ProvinceCode;

                    SERVERPART _SERVERPART2 = new SERVERPART(_HIGHWAYPROINST);
                    // The search uses the department's raw PROVINCE_CODE, not the converted one,
                    // to find that province's 质检部门 server part. Its ID later decides symbol
                    // prefixes, duplicate handling and which data version is bumped.
                    _SERVERPART2.AddSearchParameter("PROVINCE_CODE", _SERVERPART.PROVINCE_CODE);
                    _SERVERPART2.AddSearchParameter("STATISTIC_TYPE", Data.STATISTICTYPE.质检部门);
                    if (_SERVERPART2.Search())
                    {
                        ServerPart = _SERVERPART2.SERVERPART_ID.ToString();
                    }
                }
            }
            // WM_CONCAT folds all matching link rows into one comma-separated list per column, so
            // the aggregate returns a single row. Its first column is empty when the process has
            // no COOP_MERCHANT links, which picks the branch below. Column 1 is placed directly
            // inside an IN list.
            System.Data.DataTable dt = _HIGHWAYPROINST.ExecuteDataTable(@"SELECT 
                    WM_CONCAT(RELATIONTABLES_ID) AS RELATIONTABLES_ID,WM_CONCAT(NEXTTABLE_ID) AS PROINST_ID 
                FROM HIGHWAY_STORAGE.T_RELATIONTABLES 
                WHERE FORMATTABLE_NAME = 'T_HIGHWAYPROINST' AND NEXTUSER_NAME = 'COOP_MERCHANT' AND 
                    NEXTTABLE_NAME = 'T_PROINST' AND FORMATTABLE_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID);
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
            {
                new Coop.Merchant.Business.PROINST(_HIGHWAYPROINST).ExecuteNonQuery("UPDATE T_PROINST SET PROINST_STATE = 9000 WHERE PROINST_ID IN (" + dt.Rows[0][1].ToString() + ")");

                // The four statements depend on this order. Storage rows are stamped one second
                // before now (1/86400 of a day) and copied to HIGHWAY_HISTORY with that stamp.
                // They are then removed and replaced by the running rows with the same
                // COMMODITY_ID, so old and new copies never coexist.
                _HIGHWAYPROINST.ExecuteNonQuery(string.Format(@"UPDATE HIGHWAY_STORAGE.T_COMMODITY{0} A SET OPERATE_DATE = SYSDATE - 1/86400 
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = {1})", ProvinceCode, _HIGHWAYPROINST.HIGHWAYPROINST_ID));

                _HIGHWAYPROINST.ExecuteNonQuery(string.Format(@"INSERT INTO HIGHWAY_HISTORY.T_COMMODITY SELECT * FROM HIGHWAY_STORAGE.T_COMMODITY{0} A 
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = {1})", ProvinceCode, _HIGHWAYPROINST.HIGHWAYPROINST_ID));

                _HIGHWAYPROINST.ExecuteNonQuery(string.Format(@"DELETE FROM HIGHWAY_STORAGE.T_COMMODITY{0} A 
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = {1})", ProvinceCode, _HIGHWAYPROINST.HIGHWAYPROINST_ID));

                _HIGHWAYPROINST.ExecuteNonQuery(string.Format(@"INSERT INTO HIGHWAY_STORAGE.T_COMMODITY{0} SELECT * FROM HIGHWAY_RUNNING.T_COMMODITY A 
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = {1})", ProvinceCode, _HIGHWAYPROINST.HIGHWAYPROINST_ID));

                // Logs change type 1001 for this process; the SELECT yields a row only while the
                // running process record exists.
                _HIGHWAYPROINST.ExecuteNonQuery(@"INSERT INTO HIGHWAY_STORAGE.T_OPERATELOG (
                        OPERATELOG_ID,TABLE_NAME,TABLE_ID,CHANGE_TYPE,OPERATEDATE,OPERATE_DESC,OPERATE_TYPE)  
                    SELECT HIGHWAY_STORAGE.SEQ_OPERATELOG.NEXTVAL,'T_HIGHWAYPROINST',HIGHWAYPROINST_ID,1001,SYSDATE,
                        '更新T_HIGHWAYPROINST日志',NULL FROM HIGHWAY_RUNNING.T_HIGHWAYPROINST 
                    WHERE HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID);
            }
            else
            {
                // Without merchant links each commodity is handled one at a time. Every change
                // made to _COMMODITY here is carried into storage by CopyFrom further down.
                foreach (COMMODITY _COMMODITY in new COMMODITY(_HIGHWAYPROINST).FillCollection("where COMMODITY_ID in(select Field_Value from HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE where HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + " AND TABLE_NAME = 'T_COMMODITY')"))
                {
                    if (_COMMODITY.BUSINESSTYPE != 9032)
                    {
                        // The next symbol is the largest numeric symbol for the same server part
                        // and business type, after REGEXP_REPLACE strips one leading letter, plus
                        // one; NVL gives 0 when none exist. With T12 and 7 stored, the maximum is
                        // 12, so the ServerPart's commodity gets T13 and any other gets 13.
                        // Business type 9032 keeps its symbol.
                        int _COMMODITY_SYMBOL = int.Parse(new Storage.Business.COMMODITY(_HIGHWAYPROINST).ExecuteDataTable(string.Format(@"SELECT NVL(MAX(to_number(REGEXP_REPLACE(COMMODITY_SYMBOL, '^[[:alpha:]]'))),0) 
                            FROM HIGHWAY_STORAGE.T_COMMODITY{0} WHERE SERVERPART_ID = {1} AND BUSINESSTYPE = {2}", ProvinceCode, _COMMODITY.SERVERPART_ID, _COMMODITY.BUSINESSTYPE)).Rows[0][0].ToString()) + 1;
                        if (ServerPart == _COMMODITY.SERVERPART_ID.ToString())
                            _COMMODITY.COMMODITY_SYMBOL = "T" + _COMMODITY_SYMBOL.ToString();
                        else
                            _COMMODITY.COMMODITY_SYMBOL = _COMMODITY_SYMBOL.ToString();
                    }

                    Storage.Business.COMMODITY _COMMODITY2 = new Storage.Business.COMMODITY(_HIGHWAYPROINST);
                    // For the ServerPart's own commodity, dt2 lists other server parts holding an
                    // active (state 1) storage commodity with the same barcode, province and
                    // business type.
                    if (_COMMODITY.SERVERPART_ID.ToString() == ServerPart)
                    {
                        _COMMODITY.COMMODITY_HOTKEY = "";
                        //证书条码监控 通知地市召回并--destroy
                        System.Data.DataTable dt2 = _COMMODITY2.ExecuteDataTable("SELECT A.SERVERPART_ID,A.SERVERPART_CODE,A.SERVERPART_NAME FROM HIGHWAY_STORAGE.T_SERVERPART A,HIGHWAY_STORAGE.T_COMMODITY" + ProvinceCode + " B WHERE A.SERVERPART_ID = B.SERVERPART_ID AND B.COMMODITY_STATE = 1 AND B.SERVERPART_ID <> " + ServerPart + " AND B.PROVINCE_CODE = " + _COMMODITY.PROVINCE_CODE + " AND B.BUSINESSTYPE = " + _COMMODITY.BUSINESSTYPE + " AND B.COMMODITY_BARCODE = '" + EscapeSqlText(_COMMODITY.COMMODITY_BARCODE) + "'");
                        if (dt2.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow dr in dt2.Rows)
                            {
                                // Each such server part gets its T_COMMODITYEX_UNIT data version
                                // bumped by its code. Then the new commodity takes state 2, and
                                // every other storage row with that barcode, province and business
                                // type is set to state 0.
                                SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(_HIGHWAYPROINST.Transaction, dr["SERVERPART_CODE"].ToString(), "T_COMMODITYEX_UNIT", DateTime.Now);
                            }
                            _COMMODITY.COMMODITY_STATE = 2;
                            _COMMODITY.ExecuteNonQuery(string.Format(@"UPDATE HIGHWAY_STORAGE.T_COMMODITY{0} 
                                SET COMMODITY_STATE = 0,OPERATE_DATE = SYSDATE 
                                WHERE COMMODITY_BARCODE = '{1}' AND PROVINCE_CODE = {2} AND BUSINESSTYPE = {3} AND COMMODITY_ID <> {4}",
                                ProvinceCode, EscapeSqlText(_COMMODITY.COMMODITY_BARCODE), _COMMODITY.PROVINCE_CODE, _COMMODITY.BUSINESSTYPE, _COMMODITY.COMMODITY_ID));
                        }
                        // This change type 5052 log is written whether or not dt2 found anything,
                        // one entry per other storage row sharing the barcode, business type and
                        // province.
                        _COMMODITY.ExecuteNonQuery(string.Format(@"INSERT INTO HIGHWAY_STORAGE.T_OPERATELOG (
                                OPERATELOG_ID,TABLE_NAME,TABLE_ID,CHANGE_TYPE,OPERATEDATE,OPERATE_DESC,OPERATE_TYPE)  
                            SELECT HIGHWAY_STORAGE.SEQ_OPERATELOG.NEXTVAL,'T_COMMODITY',COMMODITY_ID,5052,SYSDATE,
                                '更新T_COMMODITY日志',NULL FROM HIGHWAY_STORAGE.T_COMMODITY{0} 
                            WHERE COMMODITY_BARCODE = '{1}' AND BUSINESSTYPE = {2} AND COMMODITY_ID <> {3} AND PROVINCE_CODE = {4}",
                                 ProvinceCode, EscapeSqlText(_COMMODITY.COMMODITY_BARCODE), _COMMODITY.BUSINESSTYPE, _COMMODITY.COMMODITY_ID, _COMMODITY.PROVINCE_CODE));
                    }
                    else
                    {
                        // A commodity from another server part takes state 2 when the ServerPart
                        // already stores one with the same barcode, province and business type.
                        if (_COMMODITY.SERVERPART_ID.ToString() != ServerPart && _COMMODITY2.GetCount("WHERE SERVERPART_ID = " + ServerPart + " AND PROVINCE_CODE = " + _COMMODITY.PROVINCE_CODE + " AND BUSINESSTYPE = " + _COMMODITY.BUSINESSTYPE + " AND COMMODITY_BARCODE = '" + EscapeSqlText(_COMMODITY.COMMODITY_BARCODE) + "'", ProvinceCode) > 0)
                            _COMMODITY.COMMODITY_STATE = 2;
                    }

                    // The storage copy, carrying the symbol, hotkey and state set above, is
                    // inserted with the ProvinceCode suffix.
                    _COMMODITY2.CopyFrom(_COMMODITY, true);
                    _COMMODITY2.Insert(ProvinceCode);

                    //推送至物流系统
                    Storage.Business.COMMODITYTYPE _COMMODITYTYPE = new Storage.Business.COMMODITYTYPE(_HIGHWAYPROINST);
                    _COMMODITYTYPE.AddSearchParameter("COMMODITYTYPE_ID", _COMMODITY2.COMMODITY_TYPE);
                    if (_COMMODITYTYPE.Search())
                    {
                        // Only types whose code starts with 51 are queued in OUTCOMMODITY, and
                        // only once per server part and commodity ID.
                        if (_COMMODITYTYPE.COMMODITYTYPE_CODE.StartsWith("51")) //是食品的
                        {
                            //查询 推送表中是否有数据
                            SuperMap.RealEstate.SendRec.Storage.Business.OUTCOMMODITY _OUTCOMMODITY = new SendRec.Storage.Business.OUTCOMMODITY(_HIGHWAYPROINST);
                            _OUTCOMMODITY.AddSearchParameter("SERVERPART_ID", _COMMODITY2.SERVERPART_ID);
                            _OUTCOMMODITY.AddSearchParameter("COMMODITY_ID", _COMMODITY2.COMMODITY_ID);
                            if (!_OUTCOMMODITY.Search())
                            {
                                _OUTCOMMODITY.ResetProperty();
                                _OUTCOMMODITY.SERVERPART_ID = _COMMODITY2.SERVERPART_ID;
                                _OUTCOMMODITY.COMMODITY_BARCODE = _COMMODITY2.COMMODITY_BARCODE;
                                _OUTCOMMODITY.COMMODITY_NAME = _COMMODITY2.COMMODITY_NAME;
                                _OUTCOMMODITY.COMMODITYTYPE_ID = _COMMODITYTYPE.COMMODITYTYPE_NAME;
                                _OUTCOMMODITY.COMMODITY_CODE = _COMMODITY2.COMMODITY_CODE;
                                _OUTCOMMODITY.COMMODITY_ID = _COMMODITY2.COMMODITY_ID;
                                _OUTCOMMODITY.Insert();
                            }
                        }
                    }
                }
            }
            // Both branches end here: the process's modify rows, attachments and opinions are
            // copied into storage, and this method leaves the running rows in place.
            foreach (MODIFYFROMSTORAGE _MODIFYFROMSTORAGE in new MODIFYFROMSTORAGE(_HIGHWAYPROINST).FillCollection("where HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
            {
                Storage.Business.MODIFYFROMSTORAGE _MODIFYFROMSTORAGE2 = new SuperMap.RealEstate.HighWay.Storage.Business.MODIFYFROMSTORAGE(_HIGHWAYPROINST);
                _MODIFYFROMSTORAGE2.CopyFrom(_MODIFYFROMSTORAGE, true);
                _MODIFYFROMSTORAGE2.Insert();
            }
            foreach (ATTACHMENT _ATTACHMENT in new ATTACHMENT(_HIGHWAYPROINST).FillCollection("where PROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
            {
                Storage.Business.ATTACHMENT _ATTACHMENT2 = new SuperMap.RealEstate.HighWay.Storage.Business.ATTACHMENT(_HIGHWAYPROINST);
                _ATTACHMENT2.CopyFrom(_ATTACHMENT, true);
                _ATTACHMENT2.Insert();
            }

            foreach (ACTINSTOPINION _ACTINSTOPINION in new ACTINSTOPINION(_HIGHWAYPROINST).FillCollection("WHERE HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
            {
                Storage.Business.ACTINSTOPINION _ACTINSTOPINION2 = new SuperMap.RealEstate.HighWay.Storage.Business.ACTINSTOPINION(_HIGHWAYPROINST);
                _ACTINSTOPINION2.CopyFrom(_ACTINSTOPINION, true);
                _ACTINSTOPINION2.Insert();
            }

            Storage.Business.HIGHWAYPROINST _HIGHWAYPROINST2 = new Storage.Business.HIGHWAYPROINST(_HIGHWAYPROINST);
            _HIGHWAYPROINST2.CopyFrom(_HIGHWAYPROINST, true);

            // Only the stored copy gets NEXTID 9000 and the current time as its end date; the
            // running record is not changed here.
            _HIGHWAYPROINST2.HIGHWAYPROINST_NEXTID = 9000;
            _HIGHWAYPROINST2.HIGHWAYPROINST_ENDDATE = DateTime.Now;

            _HIGHWAYPROINST2.Insert();

            // The download data version is bumped under WorkFlowProInst's transaction. When the
            // department is the ServerPart the key is the province code; otherwise it is the
            // department's own SERVERPART_CODE.
            if (_HIGHWAYPROINST2.Dept_ID.ToString() == ServerPart)
            {
                // An empty ProvinceCode means the home province, whose key comes from
                // configuration; otherwise the suffix without its leading "_" is the code.
                if (string.IsNullOrWhiteSpace(ProvinceCode))
                    SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(WorkFlowProInst.Transaction, _PROVINCE_CODE, "T_COMMODITYEX_UNIT", DateTime.Now);
                else
                    SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(WorkFlowProInst.Transaction, ProvinceCode.Substring(1), "T_COMMODITYEX_UNIT", DateTime.Now);
            }
            else
            {
                SERVERPART _SERVERPART = new SERVERPART(WorkFlowProInst);
                _SERVERPART.SERVERPART_ID = _HIGHWAYPROINST2.Dept_ID;
                // Nothing is bumped when the department's server part cannot be selected.
                if (_SERVERPART.Select())
                    SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(WorkFlowProInst.Transaction, _SERVERPART.SERVERPART_CODE, "T_COMMODITYEX_UNIT", DateTime.Now);
            }

            return true;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool DeleteProcess(ProInst WorkFlowProInst, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                if (_HIGHWAYPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // This is the same link query as in PutInStorage. Here, linked merchant instances
                // are set to state 5000, and the link rows are deleted by their concatenated IDs.
                System.Data.DataTable dt = _HIGHWAYPROINST.ExecuteDataTable(@"SELECT 
                        WM_CONCAT(RELATIONTABLES_ID) AS RELATIONTABLES_ID,WM_CONCAT(NEXTTABLE_ID) AS PROINST_ID 
                    FROM HIGHWAY_STORAGE.T_RELATIONTABLES 
                    WHERE FORMATTABLE_NAME = 'T_HIGHWAYPROINST' AND NEXTUSER_NAME = 'COOP_MERCHANT' AND 
                        NEXTTABLE_NAME = 'T_PROINST' AND FORMATTABLE_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID);
                if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
                {
                    // In the linked case these bulk deletes already remove the commodities and
                    // modify rows, so the first two loops below find nothing. Without links those
                    // loops do the deleting, commodities first because they are found through the
                    // modify rows.
                    _HIGHWAYPROINST.ExecuteNonQuery(@"DELETE FROM HIGHWAY_RUNNING.T_COMMODITY A WHERE EXISTS (
                        SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                            B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID + ")");

                    _HIGHWAYPROINST.ExecuteNonQuery("DELETE FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE WHERE HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID);

                    _HIGHWAYPROINST.ExecuteNonQuery("DELETE FROM HIGHWAY_STORAGE.T_RELATIONTABLES WHERE RELATIONTABLES_ID IN (" + dt.Rows[0][0].ToString() + ")");

                    new Coop.Merchant.Business.PROINST(_HIGHWAYPROINST).ExecuteNonQuery("UPDATE T_PROINST SET PROINST_STATE = 5000 WHERE PROINST_ID IN (" + dt.Rows[0][1].ToString() + ")");
                }

                foreach (COMMODITY _COMMODITY in new COMMODITY(_HIGHWAYPROINST).FillCollection("where COMMODITY_ID in(select Field_Value from HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE where HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + " AND TABLE_NAME = 'T_COMMODITY')"))
                    _COMMODITY.Delete();

                foreach (MODIFYFROMSTORAGE _MODIFYFROMSTORAGE in new MODIFYFROMSTORAGE(_HIGHWAYPROINST).FillCollection("where HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                    _MODIFYFROMSTORAGE.Delete();

                foreach (ACTINSTOPINION _ACTINSTOPINION in new ACTINSTOPINION(_HIGHWAYPROINST).FillCollection("WHERE HIGHWAYPROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                    _ACTINSTOPINION.Delete();

                foreach (ATTACHMENT _ATTACHMENT in new ATTACHMENT(_HIGHWAYPROINST).FillCollection("WHERE PROINST_ID = " + _HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                {
                    // Each attachment's file under ~/UploadImageDir/CompactFile is deleted before
                    // its record. Outside a web request HttpContext.Current is null, the access
                    // throws, and the method returns false with that message.
                    if (System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath("~/UploadImageDir/CompactFile")) &&
                        System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath("~/UploadImageDir/CompactFile/") + _ATTACHMENT.ATTACHMENT_NAME))
                    {
                        System.IO.File.Delete(System.Web.HttpContext.Current.Server.MapPath("~/UploadImageDir/CompactFile/") + _ATTACHMENT.ATTACHMENT_NAME);
                    }
                    _ATTACHMENT.Delete();
                }
                _HIGHWAYPROINST.Delete();

                return true;
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Doubles every single quote so a barcode can sit inside a quoted SQL literal, turning
        /// O'Neil into O''Neil. Null is returned as null, which the concatenations and
        /// string.Format calls turn into an empty literal ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
