/*
 * Builds the data behind a workflow monitoring report. GetSql is the entry point: it first runs
 * GetActivityName, then points the report at a select over tempdb..WorkflowSurveillance.
 * GetActivityName reads the account and year from the login token and finds the latest active
 * instance of each process definition and version. It merges the manual task names the workflow
 * engine returns for those instances, writes them into tempdb..Activity, then runs the
 * WorkflowSurveillant stored procedure on the account database. Any failure is logged and
 * rethrown, so the report SQL is never set after an error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using UFIDA.U8.UAP.Services.ReportFilterService;
using UFIDA.U8.Workflow;
using UFIDA.U8.Workflow.Engine;
using UFIDA.U8.Workflow.Engine.Core;
using UFSoft.U8.Framework.BusinessDomain;
using UFSoft.U8.Framework.Login;
using U8Login;
using UFSoft.U8.Framework.LoginContext;
using UFIDA.U8.Audit.BusinessInfo;
using UFIDA.U8.Audit.BusinessService;
using System.ServiceModel;
using UFSoft.U8.Framework.EffectController;
using UFIDA.U8.Workflow.Engine.DataAccess;
using System.Collections;



namespace WorkFlowSurveillant
{
    /// <summary>
    /// 暂时通过这个类来作为报表中间件
    /// </summary>
    public class MyClass : IGetSql
    {
        /// <summary>
        /// Assigned from the filter arguments on every GetActivityName call.
        /// </summary>
        private clsLogin _login = null;//U8登录类

        /// <summary>
        /// Overwritten from the audit context on every GetActivityName call, so a value set through
        /// GetAccountId lasts only until the next report run.
        /// </summary>
        private string accountId = string.Empty;
        public string GetAccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }

        /// <summary>
        /// Stored as text from the audit context's Year, and overwritten on every call like
        /// accountId.
        /// </summary>
        private string year = string.Empty;
        public string GetYear
        {
            get { return year; }
            set { year = value; }
        }
        public void GetActivityName(IFilterArgs args)
        {
            #region
            _login = args.Login as clsLogin;

            WorkFlowEngine engine = new WorkFlowEngine();

            CalledContext calledContext = new CalledContext();
            calledContext.token = _login.userToken;
            // The context built from the user token supplies the account, the year and both
            // connection strings used below.
            AuditContext context = UFIDA.U8.Audit.BusinessService.Utility.BuildContext(calledContext);
            accountId = context.AccountId;
            year = context.Year.ToString();
            DACConfigure.SetConnString(Utility.BuildSqlConnectionString(context.WFConnectionString));
            // Passed by ref to every GetManualTaskNames call; its Key is checked against each
            // merged key before the insert.
            DictionaryEntry dea = new DictionaryEntry();

            // conn creates the table and reads instances; conn2 runs the inserts.
            SqlConnection conn = new SqlConnection(Utility.BuildSqlConnectionString(context.WFConnectionString));
            SqlConnection conn2 = new SqlConnection(Utility.BuildSqlConnectionString(context.WFConnectionString));
            try
            {
                // Drops and recreates the table on every call, so rows from an earlier run never
                // remain; accountId is limited to three characters.
                String strSql = "IF EXISTS (SELECT * FROM tempdb.dbo.sysobjects where id = object_id('tempdb.dbo.Activity'))drop table [tempdb]..[Activity]Create Table tempdb..Activity(activityId nvarchar(1000) null,taskName   nvarchar(1000) null,accountId  nvarchar(3)    not null )";
                conn.Open();
                SqlCommand query = new SqlCommand(strSql, conn);
                query.ExecuteNonQuery();

                //查询出流程配置表
                strSql = "select max(CONVERT(nvarchar(100),piid)), pdid,version from wf_activeflow where cAcc_Id = @accountId group by pdid,version";
                // Each row is one process definition and version, with its largest instance id
                // compared as text after conversion.
                query = new SqlCommand(strSql, conn);
                query.Parameters.AddWithValue("@accountId", (object)accountId ?? DBNull.Value);
                Utility.OutputDebugString("read from wf_activeflow");
                SqlDataAdapter dap = new SqlDataAdapter(query);
                DataSet ds = new DataSet();
                dap.Fill(ds);                   
                Utility.OutputDebugString("read from wf_activeflow finished");
                Hashtable activityInfos = new Hashtable();

                Utility.OutputDebugString("start to filter");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    try
                    {
                        Utility.OutputDebugString("start to get activities");
                        // Column 0 is that instance id as a string.
                        Hashtable tempActivityInfos = engine.GetManualTaskNames(dr[0].ToString(), ref dea);
                        //将两个结果筛选合并
                        foreach (DictionaryEntry deaTemp in tempActivityInfos)
                        {
                            // The first row to supply a key keeps its name; if two instances
                            // return key K with "Approve" and then "Review", "Approve" is stored.
                            if (!activityInfos.ContainsKey(deaTemp.Key))
                            {
                                activityInfos.Add(deaTemp.Key, deaTemp.Value);
                            }
                        }
                        Utility.OutputDebugString("get activities end");
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                Utility.OutputDebugString("filter finished");
                conn2.Open();
                //将拿到的节点名称插入到临时表中
                foreach (DictionaryEntry de in activityInfos)
                {
                    String key = de.Key.ToString();
                    // Both operands are object, so == compares references and matches only the
                    // identical key instance held in dea.
                    if (de.Key == dea.Key)
                    {
                        // That key is stored as Guid.Empty in hyphenated "D" format.
                        key = Guid.Empty.ToString("D");
                    }

                    // Each merged entry becomes one parameterized single-row insert.
                    strSql = "insert into [tempdb]..[Activity] values ";
                    String activitySql = "(@activityId,@taskName,@accountId)";
                    Utility.OutputDebugString("开始插入语句，sql:" + strSql + activitySql);
                    SqlCommand query2 = new SqlCommand(strSql + activitySql, conn2);
                    query2.Parameters.AddWithValue("@activityId", key);
                    query2.Parameters.AddWithValue("@taskName", de.Value.ToString());
                    query2.Parameters.AddWithValue("@accountId", (object)accountId ?? DBNull.Value);
                    try
                    {
                        query2.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }                    
                }
                conn.Close();
                conn2.Close();
                // Both workflow connections are closed before conn is replaced by a connection to
                // the account database.
                conn = new SqlConnection(Utility.BuildSqlConnectionString(context.AccConnectionString));
                conn.Open();
                SqlCommand comd = new SqlCommand();
                comd.Connection = conn;
                comd.CommandType = CommandType.StoredProcedure;
                comd.CommandText = "WorkflowSurveillant";
                // The timeout is at least 100 seconds: a ConnectionTimeout of 15 gives 100, and
                // 180 gives 180.
                if (conn.ConnectionTimeout < 100)
                    comd.CommandTimeout = 100;
                else
                    comd.CommandTimeout = conn.ConnectionTimeout;
                SqlParameter returnValue = new SqlParameter("@returnVal", SqlDbType.Int);
                returnValue.Direction = ParameterDirection.ReturnValue;
                comd.Parameters.Add(returnValue);
                comd.ExecuteNonQuery();
                // Any non-zero return code is turned into an exception carrying that code.
                int value = (int)returnValue.Value;
                if (value != 0)
                {
                    throw new Exception(string.Format("存储过程返回错误，错误代码为{0}", value.ToString()));
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Both connections are closed before logging; the finally block closes them again,
                // which Close allows on a closed connection.
                conn.Close();
                conn2.Close();
                Utility.OutputDebugString(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
            finally
            {
                conn2.Close();
                conn.Close();
            }
        }     

        public void GetSql(IFilterArgs e)
        {
            GetActivityName(e);
            // With FilterString "UserID='a'", the query ends in " where UserID='a'"; a null filter
            // adds nothing.
            string filter = e.DataSource.FilterString == null ? "" : " where " + e.DataSource.FilterString;

            e.DataSource.SQL = @"select cCategoryName,cBizobjectName,VoucherCode,VoucherType,WorkflowName,SubmitName,SubmitTime,TaskName,UserID,CreateTime,LastTaskName,OperatorName,[action],Opinion,ProcessElapseTime,ProcessStandardTime,TimeOverStandard,ProcessStatus,IfOverStandardTime,doingaction from tempdb..WorkflowSurveillance " + filter;
            // Marks the data source as plain SQL, so the report runs the statement set above.
            e.DataSource.Type = CustomDataSourceTypeEnum.SQL;
        }
    }
}
