/*
 * Integration tests run MyClass against a local database served by a Python process. The SqlServer
 * fixture starts that process and seeds wf_manualtask and wf_activeflow, and xUnit shares one
 * fixture among the tests of MyClassTests. Both tests sign in as account 001, so the seeded flow
 * of account 002 is expected in neither result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using U8Login;
using UFIDA.U8.Audit.BusinessService;
using UFIDA.U8.UAP.Services.ReportFilterService;
using Xunit;

namespace WorkFlowSurveillant.Tests
{
    public class SqlServer : IDisposable
    {
        /// <summary>
        /// Runs four levels above the test run directory, where the relative script paths are
        /// resolved; output is redirected so the constructor can read from it.
        /// </summary>
        Process server = Process.Start(new ProcessStartInfo("python3", "stubs/sqlserver.py stubs/workflow.sql sql/WorkflowSurveillant.sql") { WorkingDirectory = "../../../..", RedirectStandardOutput = true, UseShellExecute = false });

        public SqlServer()
        {
            // Blocks until the server writes its first line, so the inserts below do not start
            // earlier.
            server.StandardOutput.ReadLine();
            foreach (string task in "P1 s1 Submit 1 8,P1 t1 Approve 0 8,P1 u1 Confirm 0 8,P2 t2 Review 0 2,P3 t3 Other 0 8".Split(','))
            {
                // Appending " 1" gives a sixth value, which the insert places second as @p5.
                Query("insert into wf_manualtask values (@p0, @p5, @p1, @p2, @p3, @p4)", (task + " 1").Split(' '));
            }
            // Fields are piid, pdid, cAcc_Id, activityId, lastActivityId and an hour count; i1
            // comes from the empty Guid, i2 continues from t1, and only i4 belongs to account 002.
            foreach (string flow in ("i1 P1 001 t1 " + Guid.Empty + " 10,i2 P1 001 u1 t1 1,i3 P2 001 t2 t2 1,i4 P3 002 t3 t3 1").Split(','))
            {
                string[] values = (flow + " 1").Split(' ');
                // Turns the hour count into a timestamp that many hours back in the sortable "s"
                // format, e.g. "10" becomes ten hours before now.
                values[5] = DateTime.Now.AddHours(-int.Parse(values[5])).ToString("s");
                Query("insert into wf_activeflow (piid, pdid, cAcc_Id, activityId, lastActivityId, CreateTime, version) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", values);
            }
        }

        public static DataRow[] Query(string sql, params string[] values)
        {
            SqlDataAdapter adapter = new SqlDataAdapter(sql, Utility.ConnectionString);
            adapter.SelectCommand.Parameters.AddRange(values.Select((value, i) => new SqlParameter("@p" + i, value)).ToArray());
            DataTable table = new DataTable();
            adapter.Fill(table);
            return table.Select();
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class MyClassTests : IClassFixture<SqlServer>
    {
        /// <summary>
        /// The stub Utility.BuildContext splits such a token at '|' into AccountId and then Year.
        /// </summary>
        clsLogin login = new clsLogin { userToken = "001|2026" };

        [Fact]
        public void GetActivityNameCollectsTheTaskNamesOfTheAccount()
        {
            new MyClass().GetActivityName(new FilterArgs { Login = login });
            // Sorted by taskName; t3 Other is absent because its only flow belongs to account 002,
            // and Submit is expected under the empty Guid rather than s1.
            Assert.Equal("t1 Approve,u1 Confirm,t2 Review," + Guid.Empty + " Submit", string.Join(",", SqlServer.Query("select activityId, taskName from tempdb..Activity order by taskName").Select(r => r[0] + " " + r[1])));
        }

        [Fact]
        public void GetSqlGivesTheReportWithTheFilter()
        {
            FilterArgs e = new FilterArgs { Login = login, DataSource = { FilterString = "TaskName <> 'Review'" } };
            new MyClass().GetSql(e);
            Assert.Equal(CustomDataSourceTypeEnum.SQL, e.DataSource.Type);
            // The filter drops Review, leaving flows i1 and i2; columns are compared by position.
            Assert.Equal(new[] { "Approve Submit 10 8 2 1", "Confirm Approve 1 8 -7 0" }, SqlServer.Query(e.DataSource.SQL + " order by TaskName").Select(r => string.Join(" ", r[7], r[10], r[14], r[15], r[16], r[18])));

            e = new FilterArgs { Login = login };
            new MyClass().GetSql(e);
            // Without a filter, all three account-001 flows, i1, i2 and i3, come back.
            Assert.Equal(3, SqlServer.Query(e.DataSource.SQL).Length);
            SqlServer.Query("alter table wf_activeflow rename to f");
            // With wf_activeflow renamed, GetSql throws SqlException; renaming it back restores
            // the table for the shared fixture.
            Assert.Throws<SqlException>(() => new MyClass().GetSql(e));
            SqlServer.Query("alter table f rename to wf_activeflow");
        }
    }
}
