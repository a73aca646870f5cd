/*
 * Runs SQL against the AppUserDBConn connection string through whichever ADO.NET provider its
 * providerName names, falling back to SqlClient when none is set. Callers pass SqlParameter
 * objects, and Command copies only their name and value onto provider-neutral parameters. Each
 * call opens its own connection and closes it before returning.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace AppWebService.Data
{
    /// <summary>
    /// AppUser 库访问：按 connectionStrings 中 AppUserDBConn 的 providerName 打开连接
    /// </summary>
    public class DbHelperSQL
    {
        private static DbConnection Open()
        {
            // A missing AppUserDBConn entry leaves setting null, so the next line throws.
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["AppUserDBConn"];
            DbProviderFactory factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(setting.ProviderName) ? "System.Data.SqlClient" : setting.ProviderName);
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = setting.ConnectionString;
            conn.Open();
            return conn;
        }

        private static DbCommand Command(DbConnection conn, string sql, SqlParameter[] cmdParms)
        {
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // Only the name and value are copied; the provider infers each parameter's type from
            // its value. No direction or size is carried over.
            foreach (SqlParameter parm in cmdParms)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = parm.ParameterName;
                p.Value = parm.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public static DataSet Query(string sql, params SqlParameter[] cmdParms)
        {
            using (DbConnection conn = Open())
            using (DbDataReader reader = Command(conn, sql, cmdParms).ExecuteReader())
            {
                DataSet ds = new DataSet();
                // The first result set is loaded into a table named "ds"; existing rows would be
                // overwritten.
                ds.Load(reader, LoadOption.OverwriteChanges, "ds");
                return ds;
            }
        }

        /// <summary>
        /// Returns the provider's affected-row count.
        /// </summary>
        public static int ExecuteSql(string sql, params SqlParameter[] cmdParms)
        {
            using (DbConnection conn = Open())
                return Command(conn, sql, cmdParms).ExecuteNonQuery();
        }
    }
}
