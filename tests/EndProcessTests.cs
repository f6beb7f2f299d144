/*
 * Checks that EndProcess removes the running rows of one instance and leaves another instance's
 * rows alone. It also checks that each job given an unknown instance fails with the message
 * 当前流程不存在.
 */
using Xunit;

namespace Tests
{
    public class EndProcessTests : DatabaseTest
    {
        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void EndProcessClearsTheReviewAndLeavesOthers(string HandlerName)
        {
            // Instance 2 has its own commodity, attachment and opinion, and all of them must
            // survive the end of instance 1.
            Sql(@"INSERT INTO HIGHWAY_RUNNING.T_HIGHWAYPROINST (HIGHWAYPROINST_ID, DEPT_ID) VALUES (1, 10), (2, 10);
                INSERT INTO HIGHWAY_RUNNING.T_ATTACHMENT VALUES (1, 1, 'a.jpg'), (2, 2, 'b.jpg');
                INSERT INTO HIGHWAY_RUNNING.T_ACTINSTOPINION VALUES (1, 1, 'ok'), (2, 2, 'ok')");
            AddCommodity(1, 100, 10, 1, "690", "1");
            AddCommodity(1, 101, 10, 1, "691", "2");
            AddCommodity(2, 200, 10, 1, "692", "3");

            string ErrorString;
            Assert.True(Run(HandlerName, "EndProcess", 1, out ErrorString), ErrorString);

            // Each table keeps only instance 2's rows; commodities 100 and 101 go together with
            // their change records.
            Assert.Equal("200", Scalar("SELECT string_agg(COMMODITY_ID::text, ',') FROM HIGHWAY_RUNNING.T_COMMODITY"));
            Assert.Equal("2", Scalar("SELECT string_agg(HIGHWAYPROINST_ID::text, ',') FROM HIGHWAY_RUNNING.T_MODIFYFROMSTORAGE"));
            Assert.Equal("2", Scalar("SELECT string_agg(PROINST_ID::text, ',') FROM HIGHWAY_RUNNING.T_ATTACHMENT"));
            Assert.Equal("2", Scalar("SELECT string_agg(HIGHWAYPROINST_ID::text, ',') FROM HIGHWAY_RUNNING.T_ACTINSTOPINION"));
            Assert.Equal("2", Scalar("SELECT string_agg(HIGHWAYPROINST_ID::text, ',') FROM HIGHWAY_RUNNING.T_HIGHWAYPROINST"));
        }

        [Theory]
        [InlineData("HighWayProcessHandler")]
        [InlineData("HighwayProcessHandler")]
        public void EveryJobAnswersThatAMissingInstanceDoesNotExist(string HandlerName)
        {
            // Instance 999 is never inserted, so each of the three jobs must return false with the
            // same message.
            foreach (string MethodName in new[] { "EndProcess", "PutInStorage", "DeleteProcess" })
            {
                string ErrorString;
                Assert.False(Run(HandlerName, MethodName, 999, out ErrorString));
                Assert.Equal("当前流程不存在", ErrorString);
            }
        }
    }
}
