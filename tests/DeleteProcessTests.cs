/*
 * Checks DeleteProcess under both handler names on rows seeded inside the rolled-back transaction:
 * everything tied to instance 1 must go, and other instances must stay. Merchant instances linked
 * through T_RELATIONTABLES are expected to move to state 5000. Attachment files are expected to be
 * removed from disk, and a file that is not there is passed over.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class DeleteProcessTests : DatabaseTest
    {
        /// <summary>
        /// Joins a column's values in ascending order so that the comparison does not depend on row
        /// order; an empty table gives NULL, which Scalar turns into an empty string.
        /// </summary>
        string Ids(string Column, string Table)
        {
            return Scalar("SELECT string_agg(" + Column + "::text, ',' ORDER BY " + Column + ") FROM " + Table);
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void LinkedReviewIsDeletedWithItsFiles(string HandlerName)
        {
            // Instance 1 links merchant instances 7 and 8 and instance 2 links 9, so only 7 and 8
            // should change state.
            Sql(@"INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10), (2, 10);
                INSERT INTO HIGHWAY_STORAGE.T_RELATIONTABLES VALUES (1, 'T_HIGHWAYPROINST', 1, 'COOP_MERCHANT', 'T_PROINST', 7),
                    (2, 'T_HIGHWAYPROINST', 1, 'COOP_MERCHANT', 'T_PROINST', 8), (3, 'T_HIGHWAYPROINST', 2, 'COOP_MERCHANT', 'T_PROINST', 9);
                INSERT INTO COOP_MERCHANT.T_PROINST VALUES (7, 1000), (8, 1000), (9, 1000);
                INSERT INTO HIGHWAY_RUNNING.T_ATTACHMENT VALUES (1, 1, 'a.jpg'), (2, 1, 'b.jpg'), (3, 2, 'c.jpg');
                INSERT INTO HIGHWAY_RUNNING.T_ACTINSTOPINION VALUES (1, 1, 'ok'), (2, 2, 'ok')");
            AddCommodity(1, 100, 10, 1, "690", "1");
            AddCommodity(1, 101, 10, 1, "691", "2");
            AddCommodity(2, 200, 10, 1, "692", "3");
            // The files sit under this test's own AppRoot, in the UploadImageDir/CompactFile
            // folder named by the ATTACHMENT summary.
            string CompactFile = Path.Combine(AppRoot, "UploadImageDir", "CompactFile");
            Directory.CreateDirectory(CompactFile);
            foreach (string ATTACHMENT_NAME in new[] { "a.jpg", "b.jpg", "c.jpg" })
                File.WriteAllText(Path.Combine(CompactFile, ATTACHMENT_NAME), "");

            string ErrorString;
            Assert.True(Run(HandlerName, "DeleteProcess", 1, out ErrorString), ErrorString);

            // Commodities 100 and 101 belong to instance 1 through their change records; commodity
            // 200 of instance 2 must remain.
            Assert.Equal("200", Ids("COMMODITY_ID", "HIGHWAY_RUNNING.T_COMMODITY"));
            Assert.Equal("2", Ids("HIGHWAYPROINST_ID", "HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE"));
            Assert.Equal("2", Ids("HIGHWAYPROINST_ID", "HIGHWAY_RUNNING.T_ACTINSTOPINION"));
            Assert.Equal("3", Ids("ATTACHMENT_ID", "HIGHWAY_RUNNING.T_ATTACHMENT"));
            Assert.Equal("2", Ids("HIGHWAYPROINST_ID", "HIGHWAY_RUNNING.T_HIGHWAYPROINST"));
            Assert.Equal("3", Ids("RELATIONTABLES_ID", "HIGHWAY_STORAGE.T_RELATIONTABLES"));
            // In PROINST_ID order 7, 8, 9: the two linked instances become 5000 and the third
            // keeps 1000.
            Assert.Equal("5000,5000,1000", Scalar("SELECT string_agg(PROINST_STATE::text, ',' ORDER BY PROINST_ID) FROM COOP_MERCHANT.T_PROINST"));
            // a.jpg and b.jpg were instance 1's attachments, so only c.jpg should be left.
            Assert.Equal(new[] { Path.Combine(CompactFile, "c.jpg") }, Directory.GetFiles(CompactFile));
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void MissingAttachmentFileIsPassedOver(string HandlerName)
        {
            // No file is written for a.jpg, so its absence must not make the job fail.
            Sql(@"INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10);
                INSERT INTO HIGHWAY_RUNNING.T_ATTACHMENT VALUES (1, 1, 'a.jpg')");
            AddCommodity(1, 100, 10, 1, "690", "1");

            string ErrorString;
            Assert.True(Run(HandlerName, "DeleteProcess", 1, out ErrorString), ErrorString);

            // Every count must be zero: the attachment row is deleted along with the instance even
            // though its file was missing.
            Assert.Equal("0,0,0,0", Scalar(@"SELECT (SELECT COUNT(*) FROM HIGHWAY_RUNNING.T_COMMODITY) || ',' || (SELECT COUNT(*) FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE) || ',' ||
                (SELECT COUNT(*) FROM HIGHWAY_RUNNING.T_ATTACHMENT) || ',' || (SELECT COUNT(*) FROM HIGHWAY_RUNNING.T_HIGHWAYPROINST)"));
        }
    }
}
