/*
 * Ends a highway process instance in one of three ways: it can abandon it, publish it into
 * storage, or delete it from its first step. The instance comes from the constructor, and each
 * public method first checks that it is not null. The commodity rows that belong to the instance
 * are reached only through its HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE rows with TABLE_NAME
 * 'T_COMMODITY', so those rows must be read before they are deleted. PutInStorage works out a
 * commodity-table suffix and a region service-area id, moves the commodities and related records
 * into HIGHWAY_STORAGE, and then bumps a download data version. EndProcess and DeleteProcess turn
 * exceptions into ErrorString and false, while exceptions from PutInStorage reach the caller.
 */
using System;
using System.Linq;
using System.IO;

using System.Configuration;

namespace SuperMap.RealEstate.HighWay.Plugins.Cloud
{
    public class HighwayProcessHandler
    {
        #region 变量
        /// <summary>
        /// Process instance that every method acts on. Most business objects built here receive it
        /// as their constructor argument, and it supplies the Transaction passed to CommonHelper
        /// and DOWNLOADUPDATE calls.
        /// </summary>
        SuperMap.RealEstate.HighWay.Running.Business.HIGHWAYPROINST _HIGHWAYPROINST = null;
        /// <summary>
        /// Read from AppSettings each time a handler is built, and a missing key throws
        /// NullReferenceException there. A service area whose resolved province equals this value
        /// uses the unsuffixed storage tables.
        /// </summary>
        protected string _PROVINCE_CODE = System.Configuration.ConfigurationManager.AppSettings["PROVINCE_CODE"].ToString();
        #endregion

        #region 构造函数
        /// <summary>
        /// Null is accepted here, and each method then returns false with "当前流程不存在" instead of
        /// throwing.
        /// </summary>
        public HighwayProcessHandler(SuperMap.RealEstate.HighWay.Running.Business.HIGHWAYPROINST __HIGHWAYPROINST)
        {
            this._HIGHWAYPROINST = __HIGHWAYPROINST;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 结束流程，删除流程相关数据
        /// </summary>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool EndProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            // The out parameter must be set on every path, and an empty string goes with a true
            // result.
            ErrorString = "";
            try
            {
                if (this._HIGHWAYPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                //删除商品表记录
                SuperMap.RealEstate.HighWay.Running.Business.COMMODITY _COMMODITY = new SuperMap.RealEstate.HighWay.Running.Business.COMMODITY(this._HIGHWAYPROINST);
                // Commodities are deleted before the modify records because this subquery finds
                // them through those records. If the next loop ran first, no commodity would match
                // and the rows would be left behind.
                foreach (SuperMap.RealEstate.HighWay.Running.Business.COMMODITY _item in _COMMODITY.FillCollection("WHERE COMMODITY_ID IN(SELECT FIELD_VALUE FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + " AND TABLE_NAME = 'T_COMMODITY')"))
                {
                    _item.Delete();
                }
                foreach (SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE _item in (new SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE(this._HIGHWAYPROINST)).FillCollection("where HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID))
                {
                    _item.Delete();
                }
                // Attachments are matched on PROINST_ID, which holds the highway instance id. Only
                // the database rows are removed here, and unlike DeleteProcess no upload file is
                // touched.
                foreach (SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT _item in (new SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT(this._HIGHWAYPROINST)).FillCollection("where PROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID))
                {
                    _item.Delete();
                }
                foreach (SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION _item in (new SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION(this._HIGHWAYPROINST)).FillCollection("WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                {
                    _item.Delete();
                }

                // The instance row goes last, after every row keyed by its id.
                this._HIGHWAYPROINST.Delete();

                return true;
            }
            catch (Exception ex)
            {
                // Deletions that finished before the exception are not undone by this method.
                ErrorString = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 发送商品入成品表
        /// </summary>
        /// <param name="WorkFlowProInst"></param>
        /// <param name="ErrorString"></param>
        /// <returns></returns>
        public bool PutInStorage(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            // Steps run in a fixed order. First the table suffix and region service-area id are
            // resolved, and then commodities move either in bulk (when merchant processes are
            // linked) or one by one. After that, modify records, attachments and opinions are
            // copied to storage, a finished instance row is inserted, and a download version is
            // bumped.
            ErrorString = "";
            if (this._HIGHWAYPROINST == null)
            {
                ErrorString = "当前流程不存在";
                return false;
            }

            // _REGION_CODE is appended to HIGHWAY_STORAGE.T_COMMODITY and stays "" when Dept_ID is
            // null or the service area is not found. _SERVERPART_ID is compared as a string with
            // service-area ids, and the default "0" matches none unless an id is 0.
            string _REGION_CODE = "";
            string _SERVERPART_ID = "0";
            //根据部门编码查询出大区编码
            if (this._HIGHWAYPROINST.Dept_ID != null)
            {
                SuperMap.RealEstate.HighWay.Storage.Business.SERVERPART _SERVERPART = new SuperMap.RealEstate.HighWay.Storage.Business.SERVERPART(this._HIGHWAYPROINST);
                _SERVERPART.SERVERPART_ID = this._HIGHWAYPROINST.Dept_ID;
                if (_SERVERPART.Select())
                {
                    // Example: with a configured PROVINCE_CODE of "A", a returned "A" gives suffix
                    // "" and table T_COMMODITY, while a returned "B" gives "_B" and table
                    // T_COMMODITY_B.
                    _REGION_CODE = SuperMap.RealEstate.HighWay.Storage.Business.CommonHelper.GetProvinceCode(_SERVERPART.PROVINCE_CODE, this._HIGHWAYPROINST.Transaction);
                    if (_REGION_CODE == this._PROVINCE_CODE)
                    {
                        _REGION_CODE = "";
                    }
                    else
                    {
                        _REGION_CODE = "_" + _REGION_CODE;
                    }

                    // This finds the service area in the same province with STATISTIC_TYPE 质检部门.
                    // Its id decides the symbol prefix, the duplicate-barcode branch, and which
                    // download version is bumped.
                    SuperMap.RealEstate.HighWay.Storage.Business.SERVERPART _SERVERPART_REGION = new SuperMap.RealEstate.HighWay.Storage.Business.SERVERPART(this._HIGHWAYPROINST);
                    _SERVERPART_REGION.AddSearchParameter("PROVINCE_CODE", _SERVERPART.PROVINCE_CODE);
                    _SERVERPART_REGION.AddSearchParameter("STATISTIC_TYPE", SuperMap.RealEstate.Data.STATISTICTYPE.质检部门);
                    if (_SERVERPART_REGION.Search())
                    {
                        // This is set only when the search finds a row, and otherwise it keeps
                        // "0".
                        _SERVERPART_ID = _SERVERPART_REGION.SERVERPART_ID.ToString();
                    }
                }
            }

            //更新商品表
            System.Data.DataTable _DataTable = this._HIGHWAYPROINST.ExecuteDataTable(@"SELECT 
                    WM_CONCAT(RELATIONTABLES_ID) AS RELATIONTABLES_ID,WM_CONCAT(NEXTTABLE_ID) AS PROINST_ID 
                FROM HIGHWAY_STORAGE.T_RELATIONTABLES 
                WHERE FORMATTABLE_NAME = 'T_HIGHWAYPROINST' AND NEXTUSER_NAME = 'COOP_MERCHANT' AND 
                    NEXTTABLE_NAME = 'T_PROINST' AND FORMATTABLE_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString());
            // WM_CONCAT aggregates, so one row comes back even with no matches, and column 0 is
            // then empty. A non-empty value means the instance is linked to COOP_MERCHANT
            // processes, and column 1 holds their comma-separated PROINST ids, which are placed
            // directly inside IN (...).
            if (_DataTable.Rows.Count > 0 && _DataTable.Rows[0][0].ToString() != "")
            {
                #region 通过关联信息更新商品表
                // The linked merchant processes are set to state 9000 in the same pass that
                // publishes the commodities.
                new SuperMap.RealEstate.Coop.Merchant.Business.PROINST(this._HIGHWAYPROINST).ExecuteNonQuery("UPDATE T_PROINST SET PROINST_STATE = 9000 WHERE PROINST_ID IN (" + _DataTable.Rows[0][1].ToString() + ")");
                // The four statements must run in this order. First the existing storage rows get
                // OPERATE_DATE one second before now (1/86400 of a day), then are copied to
                // HIGHWAY_HISTORY with that date, then deleted, and finally replaced by the
                // running rows. INSERT ... SELECT * needs the running, storage and history tables
                // to share one column layout.
                this._HIGHWAYPROINST.ExecuteNonQuery("UPDATE HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + " A SET OPERATE_DATE = SYSDATE - 1/86400 " + @"
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID + ")");
                this._HIGHWAYPROINST.ExecuteNonQuery("INSERT INTO HIGHWAY_HISTORY.T_COMMODITY SELECT * FROM HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + " A " + @"
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID + ")");
                this._HIGHWAYPROINST.ExecuteNonQuery("DELETE FROM HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + " A " + @"
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID + ")");
                this._HIGHWAYPROINST.ExecuteNonQuery("INSERT INTO HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + " SELECT * FROM HIGHWAY_RUNNING.T_COMMODITY A " + @"
                    WHERE EXISTS (SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                        B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID + ")");
                // Writes one operate-log row, with change type 1001, for this instance.
                this._HIGHWAYPROINST.ExecuteNonQuery(@"INSERT INTO HIGHWAY_STORAGE.T_OPERATELOG (
                        OPERATELOG_ID,TABLE_NAME,TABLE_ID,CHANGE_TYPE,OPERATEDATE,OPERATE_DESC,OPERATE_TYPE)  
                    SELECT HIGHWAY_STORAGE.SEQ_OPERATELOG.NEXTVAL,'T_HIGHWAYPROINST',HIGHWAYPROINST_ID,1001,SYSDATE,
                        '更新T_HIGHWAYPROINST日志',NULL FROM HIGHWAY_RUNNING.T_HIGHWAYPROINST 
                    WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID);
                #endregion
            }
            else
            {
                // Unlinked path: each running commodity is checked for symbol renumbering and
                // duplicate barcodes, and then written to the suffixed storage table.
                SuperMap.RealEstate.HighWay.Running.Business.COMMODITY _senderCOMMODITY = new SuperMap.RealEstate.HighWay.Running.Business.COMMODITY(this._HIGHWAYPROINST);
                foreach (SuperMap.RealEstate.HighWay.Running.Business.COMMODITY _item in _senderCOMMODITY.FillCollection("WHERE COMMODITY_ID IN(SELECT FIELD_VALUE FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + " AND TABLE_NAME = 'T_COMMODITY')"))
                {
                    #region 直接更新商品信息表
                    // Business type 9032 skips the symbol renumbering below.
                    if (_item.BUSINESSTYPE != 9032)
                    {
                        SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY _COMMODITY = new SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY(this._HIGHWAYPROINST);
                        _COMMODITY.COMMODITY_ID = _item.COMMODITY_ID;
                        // Renumbering happens only when the commodity already exists in storage
                        // and its business type has changed, so a new commodity keeps its own
                        // symbol.
                        if (_COMMODITY.Select(_REGION_CODE))
                        {
                            if (_item.BUSINESSTYPE != _COMMODITY.BUSINESSTYPE)
                            {
                                SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY _COMMODITY_MAXHOTKEY = new SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY(this._HIGHWAYPROINST);
                                // The regex strips one leading letter from each symbol, and the
                                // remaining numbers are maxed, with NVL giving 0 for none.
                                // Example: existing "T12" and "7" for this service area and
                                // business type give 12 and 7, so _hotkeyMax is 13.
                                System.Data.DataTable _DataTable_MAXHOTKEY = _COMMODITY_MAXHOTKEY.ExecuteDataTable(@"SELECT NVL(MAX(to_number(REGEXP_REPLACE(COMMODITY_SYMBOL, '^[[:alpha:]]'))),0) FROM HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + " WHERE SERVERPART_ID = " + _item.SERVERPART_ID + " AND BUSINESSTYPE = " + _item.BUSINESSTYPE);
                                int _hotkeyMax = int.Parse(_DataTable_MAXHOTKEY.Rows[0][0].ToString()) + 1;
                                // Continuing the example, a commodity of the region service area
                                // gets "T13" and any other gets "13". The change is made only on
                                // the in-memory running object and reaches storage through
                                // CopyFrom below.
                                if (_SERVERPART_ID == _item.SERVERPART_ID.ToString())
                                {
                                    _item.COMMODITY_SYMBOL = "T" + _hotkeyMax.ToString();
                                }
                                else
                                {
                                    _item.COMMODITY_SYMBOL = _hotkeyMax.ToString();
                                }
                            }
                        }
                    }
                    #region 重复条码逻辑处理
                    SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY Commodity = new SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY(this._HIGHWAYPROINST);
                    // The commodity belongs to the region service area found above.
                    if (_item.SERVERPART_ID.ToString() == _SERVERPART_ID) //同大区
                    {
                        _item.COMMODITY_HOTKEY = "";
                        // Finds active (state 1) rows in other service areas of the same province,
                        // business type and barcode. A null barcode is treated as '' and quotes
                        // are doubled so the literal stays valid.
                        System.Data.DataTable _DataTable_REPLEACECODE = Commodity.ExecuteDataTable(@"SELECT A.SERVERPART_ID,A.SERVERPART_CODE,A.SERVERPART_NAME FROM HIGHWAY_STORAGE.T_SERVERPART A,HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + @" B WHERE A.SERVERPART_ID = B.SERVERPART_ID AND B.COMMODITY_STATE = 1 AND B.SERVERPART_ID <> " + _SERVERPART_ID + " AND B.PROVINCE_CODE = " + _item.PROVINCE_CODE + " AND B.BUSINESSTYPE = " + _item.BUSINESSTYPE + " AND B.COMMODITY_BARCODE = '" + (_item.COMMODITY_BARCODE ?? "").Replace("'", "''") + "'");
                        if (_DataTable_REPLEACECODE.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow _thisrow in _DataTable_REPLEACECODE.Rows)
                            {
                                // There is one version bump per matching row, so a service area
                                // with several matches is bumped several times.
                                SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(this._HIGHWAYPROINST.Transaction, _thisrow["SERVERPART_CODE"].ToString(), "T_COMMODITYEX_UNIT", DateTime.Now);
                            }
                            // Once a duplicate exists, this commodity gets state 2 and every other
                            // row with the same barcode, province and business type gets state 0
                            // with a fresh OPERATE_DATE.
                            _item.COMMODITY_STATE = 2;
                            _item.ExecuteNonQuery(@"UPDATE HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + @" 
                                   SET COMMODITY_STATE = 0,OPERATE_DATE = SYSDATE 
                                   WHERE COMMODITY_BARCODE = '" + (_item.COMMODITY_BARCODE ?? "").Replace("'", "''") + "' AND PROVINCE_CODE = " + _item.PROVINCE_CODE + " AND BUSINESSTYPE = " + _item.BUSINESSTYPE + " AND COMMODITY_ID <> " + _item.COMMODITY_ID);
                        }
                        // Logs change type 5052 for every other row with this barcode, business
                        // type and province. It runs even when no duplicate was found.
                        _item.ExecuteNonQuery(@"INSERT INTO HIGHWAY_STORAGE.T_OPERATELOG (
                                       OPERATELOG_ID,TABLE_NAME,TABLE_ID,CHANGE_TYPE,OPERATEDATE,OPERATE_DESC,OPERATE_TYPE)  
                                   SELECT HIGHWAY_STORAGE.SEQ_OPERATELOG.NEXTVAL,'T_COMMODITY',COMMODITY_ID,5052,SYSDATE,
                                       '更新T_COMMODITY日志',NULL 
                                   FROM HIGHWAY_STORAGE.T_COMMODITY" + _REGION_CODE + @" WHERE COMMODITY_BARCODE = '" + (_item.COMMODITY_BARCODE ?? "").Replace("'", "''") + "' AND BUSINESSTYPE = " + _item.BUSINESSTYPE + " AND COMMODITY_ID <> " + _item.COMMODITY_ID + " AND PROVINCE_CODE = " + _item.PROVINCE_CODE);
                    }
                    else
                    {
                        // For a commodity of another service area, state 2 is set when the region
                        // service area already has the same barcode in the same province and
                        // business type. No rows of other service areas are changed in this case.
                        if (_item.SERVERPART_ID.ToString() != _SERVERPART_ID && Commodity.GetCount("WHERE SERVERPART_ID = " + _SERVERPART_ID + " AND PROVINCE_CODE = " + _item.PROVINCE_CODE + " AND BUSINESSTYPE = " + _item.BUSINESSTYPE + " AND COMMODITY_BARCODE = '" + (_item.COMMODITY_BARCODE ?? "").Replace("'", "''") + "'", _REGION_CODE) > 0)
                        {
                            _item.COMMODITY_STATE = 2;
                        }
                    }
                    #endregion
                    // The commodity is written by delete-then-insert, so the new row carries the
                    // symbol, hotkey and state changes made above.
                    SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY _COMMODITY_NOW = new SuperMap.RealEstate.HighWay.Storage.Business.COMMODITY(this._HIGHWAYPROINST);
                    _COMMODITY_NOW.COMMODITY_ID = _item.COMMODITY_ID;
                    if (_COMMODITY_NOW.Select(_REGION_CODE))
                    {
                        _COMMODITY_NOW.Delete(_REGION_CODE);
                        // Clearing the object before CopyFrom keeps no value from the deleted row
                        // in the inserted one.
                        _COMMODITY_NOW.ResetProperty();
                        _COMMODITY_NOW.CopyFrom(_item, true);
                        _COMMODITY_NOW.Insert(_REGION_CODE);

                        SuperMap.RealEstate.HighWay.Storage.Business.COMMODITYTYPE _COMMODITYTYPE = new SuperMap.RealEstate.HighWay.Storage.Business.COMMODITYTYPE(this._HIGHWAYPROINST);
                        _COMMODITYTYPE.AddSearchParameter("COMMODITYTYPE_ID", _COMMODITY_NOW.COMMODITY_TYPE);
                        if (_COMMODITYTYPE.Search())
                        {
                            // Types whose code starts with "51" also need an OUTCOMMODITY row per
                            // service area and commodity, added only when none exists. Its
                            // COMMODITYTYPE_ID receives the type name, not the id.
                            if (_COMMODITYTYPE.COMMODITYTYPE_CODE.StartsWith("51"))
                            {
                                SuperMap.RealEstate.SendRec.Storage.Business.OUTCOMMODITY _OUTCOMMODITY = new SuperMap.RealEstate.SendRec.Storage.Business.OUTCOMMODITY(this._HIGHWAYPROINST);
                                _OUTCOMMODITY.AddSearchParameter("SERVERPART_ID", _COMMODITY_NOW.SERVERPART_ID);
                                _OUTCOMMODITY.AddSearchParameter("COMMODITY_ID", _COMMODITY_NOW.COMMODITY_ID);
                                if (!_OUTCOMMODITY.Search())
                                {
                                    _OUTCOMMODITY.ResetProperty();
                                    _OUTCOMMODITY.SERVERPART_ID = _COMMODITY_NOW.SERVERPART_ID;
                                    _OUTCOMMODITY.COMMODITY_BARCODE = _COMMODITY_NOW.COMMODITY_BARCODE;
                                    _OUTCOMMODITY.COMMODITY_NAME = _COMMODITY_NOW.COMMODITY_NAME;
                                    _OUTCOMMODITY.COMMODITYTYPE_ID = _COMMODITYTYPE.COMMODITYTYPE_NAME;
                                    _OUTCOMMODITY.COMMODITY_CODE = _COMMODITY_NOW.COMMODITY_CODE;
                                    _OUTCOMMODITY.COMMODITY_ID = _COMMODITY_NOW.COMMODITY_ID;
                                    _OUTCOMMODITY.Insert();
                                }
                            }
                        }
                    }
                    else
                    {
                        // No storage row exists yet, so the commodity is inserted directly,
                        // followed by the same OUTCOMMODITY handling.
                        _COMMODITY_NOW.ResetProperty();
                        _COMMODITY_NOW.CopyFrom(_item, true);
                        _COMMODITY_NOW.Insert(_REGION_CODE);
                        SuperMap.RealEstate.HighWay.Storage.Business.COMMODITYTYPE _COMMODITYTYPE = new SuperMap.RealEstate.HighWay.Storage.Business.COMMODITYTYPE(this._HIGHWAYPROINST);
                        _COMMODITYTYPE.AddSearchParameter("COMMODITYTYPE_ID", _COMMODITY_NOW.COMMODITY_TYPE);
                        if (_COMMODITYTYPE.Search())
                        {
                            if (_COMMODITYTYPE.COMMODITYTYPE_CODE.StartsWith("51"))
                            {
                                SuperMap.RealEstate.SendRec.Storage.Business.OUTCOMMODITY _OUTCOMMODITY = new SuperMap.RealEstate.SendRec.Storage.Business.OUTCOMMODITY(this._HIGHWAYPROINST);
                                _OUTCOMMODITY.AddSearchParameter("SERVERPART_ID", _COMMODITY_NOW.SERVERPART_ID);
                                _OUTCOMMODITY.AddSearchParameter("COMMODITY_ID", _COMMODITY_NOW.COMMODITY_ID);
                                if (!_OUTCOMMODITY.Search())
                                {
                                    _OUTCOMMODITY.ResetProperty();
                                    _OUTCOMMODITY.SERVERPART_ID = _COMMODITY_NOW.SERVERPART_ID;
                                    _OUTCOMMODITY.COMMODITY_BARCODE = _COMMODITY_NOW.COMMODITY_BARCODE;
                                    _OUTCOMMODITY.COMMODITY_NAME = _COMMODITY_NOW.COMMODITY_NAME;
                                    _OUTCOMMODITY.COMMODITYTYPE_ID = _COMMODITYTYPE.COMMODITYTYPE_NAME;
                                    _OUTCOMMODITY.COMMODITY_CODE = _COMMODITY_NOW.COMMODITY_CODE;
                                    _OUTCOMMODITY.COMMODITY_ID = _COMMODITY_NOW.COMMODITY_ID;
                                    _OUTCOMMODITY.Insert();
                                }
                            }
                        }
                    }
                    #endregion
                }
            }

            //保存变更记录
            foreach (SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE _item in (new SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE(this._HIGHWAYPROINST)).FillCollection("WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID))
            {
                // This runs on both paths. The running modify records are copied into storage but
                // not deleted by this method.
                SuperMap.RealEstate.HighWay.Storage.Business.MODIFYFROMSTORAGE _MODIFYFROMSTORAGE = new SuperMap.RealEstate.HighWay.Storage.Business.MODIFYFROMSTORAGE(this._HIGHWAYPROINST);
                _MODIFYFROMSTORAGE.CopyFrom(_item, true);
                _MODIFYFROMSTORAGE.Insert();
            }
            //保存附件信息
            foreach (SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT _item in (new SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT(this._HIGHWAYPROINST)).FillCollection("where PROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID))
            {
                // Attachment rows are copied to storage as they are, and no file is moved.
                SuperMap.RealEstate.HighWay.Storage.Business.ATTACHMENT _ATTACHMENT = new SuperMap.RealEstate.HighWay.Storage.Business.ATTACHMENT(this._HIGHWAYPROINST);
                _ATTACHMENT.CopyFrom(_item, true);
                _ATTACHMENT.Insert();
            }
            //保存处理结论
            foreach (SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION _item in (new SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION(this._HIGHWAYPROINST)).FillCollection("WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID))
            {
                // Opinions are copied in the same way, keyed by the instance id.
                SuperMap.RealEstate.HighWay.Storage.Business.ACTINSTOPINION _ACTINSTOPINION = new SuperMap.RealEstate.HighWay.Storage.Business.ACTINSTOPINION(this._HIGHWAYPROINST);
                _ACTINSTOPINION.CopyFrom(_item, true);
                _ACTINSTOPINION.Insert();
            }

            //流程置为审结，然后向高速成品表新加一条记录
            SuperMap.RealEstate.HighWay.Storage.Business.HIGHWAYPROINST _HIGHWAYPROINST_NEW = new SuperMap.RealEstate.HighWay.Storage.Business.HIGHWAYPROINST(this._HIGHWAYPROINST);
            // The finished instance is a storage copy of the running one, and the running instance
            // row is left in place by this method.
            _HIGHWAYPROINST_NEW.CopyFrom(this._HIGHWAYPROINST, true);
            // NEXTID 9000 together with the end date marks this copy as finished.
            _HIGHWAYPROINST_NEW.HIGHWAYPROINST_NEXTID = 9000;
            _HIGHWAYPROINST_NEW.HIGHWAYPROINST_ENDDATE = System.DateTime.Now;
            _HIGHWAYPROINST_NEW.Insert();

            //更新下级服务器端数据版本
            if (_HIGHWAYPROINST_NEW.Dept_ID.ToString() == _SERVERPART_ID)
            {
                // An empty suffix means the configured province. A non-empty suffix starts with
                // "_", which is dropped to pass the province code.
                if (string.IsNullOrWhiteSpace(_REGION_CODE))
                {
                    // WorkFlowProInst's Transaction is used here instead of the highway
                    // instance's, so WorkFlowProInst must not be null.
                    SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(WorkFlowProInst.Transaction, this._PROVINCE_CODE, "T_COMMODITYEX_UNIT", DateTime.Now);
                }
                else
                {
                    SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(WorkFlowProInst.Transaction, _REGION_CODE.Substring(1), "T_COMMODITYEX_UNIT", DateTime.Now);
                }
            }
            else
            {
                // Any other department bumps the version of its own service area, looked up by
                // Dept_ID. No bump happens when that service area is not found.
                SuperMap.RealEstate.HighWay.Storage.Business.SERVERPART _SERVERPART = new SuperMap.RealEstate.HighWay.Storage.Business.SERVERPART(WorkFlowProInst);
                _SERVERPART.SERVERPART_ID = _HIGHWAYPROINST_NEW.Dept_ID;
                if (_SERVERPART.Select())
                {
                    SuperMap.RealEstate.ExchangeData.Business.DOWNLOADUPDATE.UpdateDataVersion(WorkFlowProInst.Transaction, _SERVERPART.SERVERPART_CODE, "T_COMMODITYEX_UNIT", DateTime.Now);
                }
            }

            // The method returns true whenever no exception was thrown, even when no commodity
            // rows were found.
            return true;
        }
        /// <summary>
        /// 删除流程时只能首环节使用
        /// </summary>
        /// <returns></returns>
        public bool DeleteProcess(SuperMap.RealEstate.WorkFlow.Instance.Business.ProInst WorkFlowProInst, out string ErrorString)
        {
            // Per the summary, this is meant for the first step only, and it removes running data
            // without copying anything into storage.
            ErrorString = "";
            try
            {
                if (this._HIGHWAYPROINST == null)
                {
                    ErrorString = "当前流程不存在";
                    return false;
                }

                // This is the same aggregate as in PutInStorage, and a non-empty column 0 means
                // merchant processes are linked.
                System.Data.DataTable _DataTable = this._HIGHWAYPROINST.ExecuteDataTable(@"SELECT 
                        WM_CONCAT(RELATIONTABLES_ID) AS RELATIONTABLES_ID,WM_CONCAT(NEXTTABLE_ID) AS PROINST_ID 
                    FROM HIGHWAY_STORAGE.T_RELATIONTABLES 
                    WHERE FORMATTABLE_NAME = 'T_HIGHWAYPROINST' AND NEXTUSER_NAME = 'COOP_MERCHANT' AND 
                        NEXTTABLE_NAME = 'T_PROINST' AND FORMATTABLE_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString());
                if (_DataTable.Rows.Count > 0 && _DataTable.Rows[0][0].ToString() != "")
                {
                    // Commodities are deleted before the modify records because the commodity
                    // delete finds them through those records.
                    this._HIGHWAYPROINST.ExecuteNonQuery(@"DELETE FROM HIGHWAY_RUNNING.T_COMMODITY A WHERE EXISTS (
                        SELECT 1 FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE B WHERE A.COMMODITY_ID = B.Field_Value AND 
                            B.TABLE_NAME = 'T_COMMODITY' AND B.HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + ")");
                    this._HIGHWAYPROINST.ExecuteNonQuery(@"DELETE FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString());
                    // The relation rows are removed by id list, and the linked merchant processes
                    // go back to state 5000.
                    this._HIGHWAYPROINST.ExecuteNonQuery(@"DELETE FROM HIGHWAY_STORAGE.T_RELATIONTABLES WHERE RELATIONTABLES_ID IN (" + _DataTable.Rows[0][0].ToString() + ")");
                    new SuperMap.RealEstate.Coop.Merchant.Business.PROINST(this._HIGHWAYPROINST).ExecuteNonQuery("UPDATE T_PROINST SET PROINST_STATE = 5000 WHERE PROINST_ID IN (" + _DataTable.Rows[0][1].ToString() + ")");
                }

                // After the linked branch these loops find nothing for commodities and modify
                // records, and on the unlinked path they do the deletion.
                foreach (SuperMap.RealEstate.HighWay.Running.Business.COMMODITY _item in (new SuperMap.RealEstate.HighWay.Running.Business.COMMODITY(this._HIGHWAYPROINST)).FillCollection("WHERE COMMODITY_ID IN(SELECT FIELD_VALUE FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString() + " AND TABLE_NAME = 'T_COMMODITY')"))
                {
                    _item.Delete();
                }
                foreach (SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE _item in (new SuperMap.RealEstate.HighWay.Running.Business.MODIFYFROMSTORAGE(this._HIGHWAYPROINST)).FillCollection("where HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID))
                {
                    _item.Delete();
                }
                foreach (SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION _item in (new SuperMap.RealEstate.HighWay.Running.Business.ACTINSTOPINION(this._HIGHWAYPROINST)).FillCollection("WHERE HIGHWAYPROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                {
                    _item.Delete();
                }
                foreach (SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT _item in (new SuperMap.RealEstate.HighWay.Running.Business.ATTACHMENT(this._HIGHWAYPROINST)).FillCollection("WHERE PROINST_ID = " + this._HIGHWAYPROINST.HIGHWAYPROINST_ID.ToString()))
                {
                    // The file lives under ~/UploadImageDir/CompactFile/ and is resolved with
                    // HttpContext.Current. Outside a web request that is null, so the resulting
                    // exception makes the method return false.
                    if (Directory.Exists(System.Web.HttpContext.Current.Server.MapPath("~/UploadImageDir/CompactFile")) && File.Exists(System.Web.HttpContext.Current.Server.MapPath("~/UploadImageDir/CompactFile/") + _item.ATTACHMENT_NAME))
                    {
                        File.Delete(System.Web.HttpContext.Current.Server.MapPath("~/UploadImageDir/CompactFile/") + _item.ATTACHMENT_NAME);
                    }
                    // The attachment row is deleted whether or not a file existed.
                    _item.Delete();
                }

                // The instance row is deleted last, after all rows that refer to it.
                this._HIGHWAYPROINST.Delete();
                return true;
            }
            catch (Exception ex)
            {
                // As in EndProcess, deletions already done are not undone by this method.
                ErrorString = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
