/*
 * Builds filter arguments from the command line and asks MyClass.GetSql for the report SQL. It
 * then prints that SQL, runs it against Utility.ConnectionString and prints each row with its
 * values separated by tabs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using U8Login;
using UFIDA.U8.Audit.BusinessService;
using UFIDA.U8.UAP.Services.ReportFilterService;

namespace WorkFlowSurveillant.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // The first two arguments are required, joined by '|' into the token; a third
            // argument, if given, becomes the filter.
            FilterArgs e = new FilterArgs { Login = new clsLogin { userToken = args[0] + "|" + args[1] }, DataSource = { FilterString = args.Length > 2 ? args[2] : null } };
            new MyClass().GetSql(e);
            Console.WriteLine(e.DataSource.SQL);

            DataTable table = new DataTable();
            new SqlDataAdapter(e.DataSource.SQL, Utility.ConnectionString).Fill(table);
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine(string.Join("\t", row.ItemArray));
            }
        }
    }
}
