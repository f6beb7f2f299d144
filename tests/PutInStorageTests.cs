/*
 * Checks PutInStorage, which is expected to publish a review's running commodities into
 * HIGHWAY_STORAGE. The tests cover reviews with and without linked merchant instances, symbol
 * numbering under each handler name, retiring copies at other sites for a department's barcode,
 * queueing food for logistics, and province tables with their own version rows. Most expectations
 * are built in SQL with string_agg, so that one assertion compares several rows in a fixed order.
 */
using Xunit;

namespace Tests
{
    public class PutInStorageTests : DatabaseTest
    {
        void Publish(string HandlerName, int HIGHWAYPROINST_ID)
        {
            string ErrorString;
            Assert.True(Run(HandlerName, "PutInStorage", HIGHWAYPROINST_ID, out ErrorString), ErrorString);
        }

        /// <summary>
        /// Rows are ordered by COMMODITY_ID; TableSuffix picks a province's own table, such as
        /// T_COMMODITY_32.
        /// </summary>
        string Stored(string Column, string Where, string TableSuffix = "")
        {
            return Scalar("SELECT string_agg(" + Column + "::text, ',' ORDER BY COMMODITY_ID) FROM HIGHWAY_STORAGE.T_COMMODITY" + TableSuffix + " WHERE " + Where);
        }

        /// <summary>
        /// Counts the T_COMMODITYEX_UNIT version rows under one update code, which is either a
        /// service area code such as SP10 or a province code such as 33.
        /// </summary>
        string Version(string UPDATE_CODE)
        {
            return Scalar("SELECT COUNT(*) FROM EXCHANGEDATA.T_DOWNLOADUPDATE WHERE TABLE_NAME = 'T_COMMODITYEX_UNIT' AND UPDATE_CODE = '" + UPDATE_CODE + "'");
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void LinkedReviewIsPublishedAsABatch(string HandlerName)
        {
            // Instance 1 links merchant instances 7 and 8. Commodity 100 already has a stored copy
            // with the symbol old, and 300 exists only in storage.
            Sql(@"INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10);
                INSERT INTO HIGHWAY_STORAGE.T_RELATIONTABLES VALUES (1, 'T_HIGHWAYPROINST', 1, 'COOP_MERCHANT', 'T_PROINST', 7),
                    (2, 'T_HIGHWAYPROINST', 1, 'COOP_MERCHANT', 'T_PROINST', 8);
                INSERT INTO COOP_MERCHANT.T_PROINST VALUES (7, 1000), (8, 1000), (9, 1000);
                INSERT INTO HIGHWAY_RUNNING.T_ATTACHMENT VALUES (1, 1, 'a.jpg');
                INSERT INTO HIGHWAY_RUNNING.T_ACTINSTOPINION VALUES (1, 1, 'ok')");
            AddCommodity(1, 100, 10, 1, "690", "1");
            AddCommodity(1, 101, 40, 1, "691", "T1");
            AddStored(100, 10, 1, "690", "old");
            AddStored(300, 10, 1, "699", "3");

            Publish(HandlerName, 1);

            // Merchant instances 7 and 8 move to 9000, while the unlinked 9 keeps 1000.
            Assert.Equal("9000,9000,1000", Scalar("SELECT string_agg(PROINST_STATE::text, ',' ORDER BY PROINST_ID) FROM COOP_MERCHANT.T_PROINST"));
            // The replaced copy of 100 must reach HIGHWAY_HISTORY dated one second before
            // LOCALTIMESTAMP(0), which PostgreSQL keeps fixed for the whole transaction.
            Assert.Equal("old", Scalar("SELECT string_agg(COMMODITY_SYMBOL, ',') FROM HIGHWAY_HISTORY.T_COMMODITY WHERE COMMODITY_ID = 100 AND OPERATE_DATE = LOCALTIMESTAMP(0) - INTERVAL '1 second'"));
            Assert.Equal("100,101,300", Stored("COMMODITY_ID", "TRUE"));
            // 100 and 101 now carry their running names, so the old copy was overwritten; 300
            // keeps its stored name.
            Assert.Equal("N100,N101,stored", Stored("COMMODITY_NAME", "TRUE"));
            // Exactly one log row with CHANGE_TYPE 1001 must exist for TABLE_ID 1, and its
            // OPERATELOG_ID must be filled.
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM HIGHWAY_STORAGE.T_OPERATELOG WHERE CHANGE_TYPE = 1001 AND TABLE_ID = 1 AND OPERATELOG_ID IS NOT NULL"));
            // Both change records, the one attachment and the one opinion are copied to storage.
            Assert.Equal("2,1,1", Scalar("SELECT (SELECT COUNT(*) FROM HIGHWAY_STORAGE.T_MODIFYFROMSTORAGE) || ',' || (SELECT COUNT(*) FROM HIGHWAY_STORAGE.T_ATTACHMENT) || ',' || (SELECT COUNT(*) FROM HIGHWAY_STORAGE.T_ACTINSTOPINION)"));
            Assert.Equal("9000", Scalar("SELECT HIGHWAYPROINST_NEXTID FROM HIGHWAY_STORAGE.T_HIGHWAYPROINST WHERE HIGHWAYPROINST_ID = 1 AND HIGHWAYPROINST_ENDDATE IS NOT NULL"));
            // Department 10's service area code is SP10, and it gets one version row.
            Assert.Equal("1", Version("SP10"));
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void UnlinkedReviewIsPublishedItemByItem(string HandlerName)
        {
            // There is no T_RELATIONTABLES row here, so the same publish runs without any merchant
            // instance.
            Sql(@"INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10);
                INSERT INTO HIGHWAY_RUNNING.T_ACTINSTOPINION VALUES (1, 1, 'ok')");
            AddCommodity(1, 100, 10, 1, "690", "1");
            AddCommodity(1, 101, 40, 1, "691", "T1");

            Publish(HandlerName, 1);

            Assert.Equal("100,101", Stored("COMMODITY_ID", "TRUE"));
            Assert.Equal("2,1", Scalar("SELECT (SELECT COUNT(*) FROM HIGHWAY_STORAGE.T_MODIFYFROMSTORAGE) || ',' || (SELECT COUNT(*) FROM HIGHWAY_STORAGE.T_ACTINSTOPINION)"));
            Assert.Equal("9000", Scalar("SELECT HIGHWAYPROINST_NEXTID FROM HIGHWAY_STORAGE.T_HIGHWAYPROINST WHERE HIGHWAYPROINST_ID = 1 AND HIGHWAYPROINST_ENDDATE IS NOT NULL"));
            Assert.Equal("1", Version("SP10"));
        }

        [Fact]
        public void FirstClassNumbersEachItemInItsSeries()
        {
            // Runs only HighWayProcessHandler. Stored 300 holds symbol 5 and stored 301 holds 20
            // at site 10 under another business type, and stored 302 holds T7 at department site
            // 40.
            Sql("INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10)");
            AddStored(300, 10, 1, "699", "5");
            AddStored(301, 10, 2, "699", "20");
            AddStored(302, 40, 1, "699", "T7");
            AddCommodity(1, 100, 10, 1, "690", "1");
            AddCommodity(1, 101, 40, 1, "691", "1");
            AddCommodity(1, 102, 10, 9032, "692", "S1");

            Publish("HighWayProcessHandler", 1);

            // 100 follows 5 and becomes 6, because 301's 20 has another business type; 101 follows
            // T7 with T8; 102, of business type 9032, keeps S1.
            Assert.Equal("6,T8,S1", Stored("COMMODITY_SYMBOL", "COMMODITY_ID < 300"));
        }

        [Fact]
        public void SecondClassNumbersAnItemOnlyWhenItsBusinessTypeChanged()
        {
            // Runs only HighwayProcessHandler. Stored 100 and 101 have business type 2 and become
            // type 1, 102 stays type 1, 103 has no stored copy, and 104 becomes type 9032.
            Sql("INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10)");
            AddStored(300, 10, 1, "699", "5");
            AddStored(302, 40, 1, "699", "T7");
            AddStored(100, 10, 2, "690", "20");
            AddStored(101, 40, 2, "691", "T20");
            AddStored(102, 10, 1, "692", "4");
            AddStored(104, 10, 2, "694", "21");
            AddCommodity(1, 100, 10, 1, "690", "1");
            AddCommodity(1, 101, 40, 1, "691", "1");
            AddCommodity(1, 102, 10, 1, "692", "3");
            AddCommodity(1, 103, 10, 1, "693", "2");
            AddCommodity(1, 104, 10, 9032, "694", "S1");

            Publish("HighwayProcessHandler", 1);

            // Only the changed 100 and 101 are renumbered, to 6 after 5 and T8 after T7. 102 keeps
            // its running 3 over the stored 4, the new 103 keeps 2, and 104 keeps S1.
            Assert.Equal("6,T8,3,2,S1", Stored("COMMODITY_SYMBOL", "COMMODITY_ID < 300"));
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void DepartmentBarcodeRetiresActiveCopiesAtOtherSites(string HandlerName)
        {
            // Department 40 publishes barcode 690, which stored 300 and 301 carry under business
            // type 1 at sites 10 and 11; 302 has the same barcode under type 2.
            Sql("INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 40)");
            AddStored(300, 10, 1, "690", "1");
            AddStored(301, 11, 1, "690", "1");
            AddStored(302, 11, 2, "690", "2");
            AddStored(303, 40, 1, "692", "T1");
            AddCommodity(1, 100, 40, 1, "690", "1");
            AddCommodity(1, 101, 40, 1, "691", "1");
            AddCommodity(1, 102, 10, 1, "692", "1");

            Publish(HandlerName, 1);

            // In COMMODITY_ID order, 100, 101 and 102 are expected to have the states 2, 1 and 2.
            Assert.Equal("2,1,2", Stored("COMMODITY_STATE", "COMMODITY_ID < 300"));
            // 300 and 301 drop to state 0, while 302, of another business type, and 303, with
            // barcode 692, keep 1.
            Assert.Equal("0,0,1,1", Stored("COMMODITY_STATE", "COMMODITY_ID >= 300"));
            // Sites 10 and 11 and province code 33 each get a version row; site 20 of province 2
            // gets none.
            Assert.Equal("1,1,0,1", Version("SP10") + "," + Version("SP11") + "," + Version("SP20") + "," + Version("33"));
            // The two retired copies, 300 and 301, are each logged with CHANGE_TYPE 5052.
            Assert.Equal("300,301", Scalar("SELECT string_agg(TABLE_ID::text, ',' ORDER BY TABLE_ID) FROM HIGHWAY_STORAGE.T_OPERATELOG WHERE CHANGE_TYPE = 5052"));
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void FoodIsQueuedForLogisticsOnce(string HandlerName)
        {
            Sql("INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10)");
            // The last argument is COMMODITY_TYPE: 100 has type 1, which is seeded as 食品, and 101
            // has type 2.
            AddCommodity(1, 100, 10, 1, "690", "1", 1);
            AddCommodity(1, 101, 10, 1, "691", "2", 2);

            Publish(HandlerName, 1);
            // The second publish must not queue 100 a second time.
            Publish(HandlerName, 1);

            // A single row must hold 100's site, id, code, barcode, name and type name; 101 is not
            // queued.
            Assert.Equal("10,100,C100,690,N100,食品", Scalar("SELECT string_agg(concat_ws(',', SERVERPART_ID, COMMODITY_ID, COMMODITY_CODE, COMMODITY_BARCODE, COMMODITY_NAME, COMMODITYTYPE_ID), ';') FROM SENDREC_STORAGE.T_OUTCOMMODITY"));
        }

        [Theory]
        [InlineData("HighWayProcessHandler", "T5")]
        [InlineData("HighwayProcessHandler", "1")]
        public void OtherProvinceGoesToItsOwnTableAndVersion(string HandlerName, string COMMODITY_SYMBOL)
        {
            // Department 50 belongs to province 2, whose code 32 names the table T_COMMODITY_32,
            // where stored 300 holds symbol T4.
            Sql("INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 50)");
            AddStored(300, 50, 1, "699", "T4", 1, "_32");
            AddCommodity(1, 100, 50, 1, "690", "1");

            Publish(HandlerName, 1);

            Assert.Equal("100,300", Stored("COMMODITY_ID", "TRUE", "_32"));
            // The first handler numbers the new item after T4 as T5, while the second keeps its
            // running symbol 1.
            Assert.Equal(COMMODITY_SYMBOL, Stored("COMMODITY_SYMBOL", "COMMODITY_ID = 100", "_32"));
            // The main table stays empty, so string_agg gives NULL and Scalar gives an empty
            // string.
            Assert.Equal("", Stored("COMMODITY_ID", "TRUE"));
            // The count subquery is appended to every code, so "32:1" means exactly one version
            // row in total, under code 32.
            Assert.Equal("32:1", Scalar("SELECT string_agg(UPDATE_CODE || ':' || (SELECT COUNT(*) FROM EXCHANGEDATA.T_DOWNLOADUPDATE), ',') FROM EXCHANGEDATA.T_DOWNLOADUPDATE"));
        }
    }
}
