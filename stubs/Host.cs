// Stand-in for the host: its report engine, sign-in and workflow engine.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using UFIDA.U8.Audit.BusinessInfo;
using UFIDA.U8.Workflow.Engine.DataAccess;
using UFSoft.U8.Framework.LoginContext;

namespace UFIDA.U8.UAP.Services.ReportFilterService
{
    public interface IGetSql
    {
        void GetSql(IFilterArgs e);
    }

    public interface IFilterArgs
    {
        object Login { get; }
        CustomDataSource DataSource { get; }
    }

    public enum CustomDataSourceTypeEnum
    {
        SQL
    }

    public class CustomDataSource
    {
        public string FilterString, SQL;
        public CustomDataSourceTypeEnum Type;
    }

    public class FilterArgs : IFilterArgs
    {
        public object Login { get; set; }
        public CustomDataSource DataSource { get; } = new CustomDataSource();
    }
}

namespace U8Login
{
    public class clsLogin
    {
        public string userToken;
    }
}

namespace UFSoft.U8.Framework.LoginContext
{
    public class CalledContext
    {
        public string token;
    }
}

namespace UFSoft.U8.Framework.Login
{
    internal class Placeholder
    {
    }
}

namespace UFSoft.U8.Framework.BusinessDomain
{
    internal class Placeholder
    {
    }
}

namespace UFSoft.U8.Framework.EffectController
{
    internal class Placeholder
    {
    }
}

namespace UFIDA.U8.Audit.BusinessInfo
{
    public class AuditContext
    {
        public string AccountId, Year, WFConnectionString, AccConnectionString;
    }
}

namespace UFIDA.U8.Audit.BusinessService
{
    public static class Utility
    {
        public const string ConnectionString = "Data Source=127.0.0.1";

        public static AuditContext BuildContext(CalledContext t)
        {
            string[] token = t.token.Split('|');
            return new AuditContext { AccountId = token[0], Year = token[1], WFConnectionString = ConnectionString, AccConnectionString = ConnectionString };
        }

        public static string BuildSqlConnectionString(string connectionString)
        {
            return connectionString;
        }

        public static void OutputDebugString(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

namespace UFIDA.U8.Workflow.Engine.Core
{
    public class WorkFlowEngine
    {
        public Hashtable GetManualTaskNames(string piid, ref DictionaryEntry dea)
        {
            Hashtable names = new Hashtable();
            DataTable tasks = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter("select t.activityId, taskName, isStart from wf_manualtask t join wf_activeflow f on f.pdid = t.pdid and f.version = t.version where piid = @piid", DACConfigure.ConnString);
            adapter.SelectCommand.Parameters.AddWithValue("@piid", piid);
            adapter.Fill(tasks);
            foreach (DataRow task in tasks.Rows)
            {
                names.Add(task[0], task[1]);
                if (Convert.ToInt32(task[2]) == 1)
                {
                    dea = new DictionaryEntry(task[0], task[1]);
                }
            }
            return names;
        }
    }
}

namespace UFIDA.U8.Workflow.Engine.DataAccess
{
    public static class DACConfigure
    {
        internal static string ConnString;

        public static void SetConnString(string connString)
        {
            ConnString = connString;
        }
    }
}
