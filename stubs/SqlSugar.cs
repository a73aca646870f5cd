// Stand-in for the SqlSugar ORM: Queryable<T>().Where(expression).ToList() reads the table named
// like T and keeps the rows the compiled expression accepts. The connection is opened through the
// ADO.NET provider that the config's connectionStrings names for that connection string.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    public enum DbType { MySql, SqlServer, Sqlite, Oracle, PostgreSQL }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
    }

    public class SqlSugarClient
    {
        private readonly ConnectionConfig config;

        public SqlSugarClient(ConnectionConfig config)
        {
            this.config = config;
        }

        public SugarQueryable<T> Queryable<T>() where T : new()
        {
            return new SugarQueryable<T>(ReadTable<T>);
        }

        private List<T> ReadTable<T>() where T : new()
        {
            var setting = ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>()
                .FirstOrDefault(c => c.ConnectionString == config.ConnectionString);
            // DbType is ignored here: the provider comes from the connectionStrings entry holding
            // the same string, unlike SqlSugar, which picks its driver by DbType.
            var factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(setting?.ProviderName) ? "System.Data.SqlClient" : setting.ProviderName);
            var rows = new List<T>();
            using (var conn = factory.CreateConnection())
            {
                conn.ConnectionString = config.ConnectionString;
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "select * from " + typeof(T).Name;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new T();
                        foreach (var prop in typeof(T).GetProperties())
                        {
                            int i;
                            try { i = reader.GetOrdinal(prop.Name); } catch (IndexOutOfRangeException) { continue; }
                            if (reader.IsDBNull(i) || !prop.CanWrite) continue;
                            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                            prop.SetValue(row, Convert.ChangeType(reader.GetValue(i), type));
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }

    public class SugarQueryable<T>
    {
        private readonly Func<List<T>> source;
        private readonly List<Func<T, bool>> filters = new List<Func<T, bool>>();

        internal SugarQueryable(Func<List<T>> source)
        {
            this.source = source;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            // The expression filters in memory over every row read, unlike SqlSugar, which
            // translates it into the SQL WHERE clause.
            filters.Add(expression.Compile());
            return this;
        }

        public List<T> ToList()
        {
            return source().Where(row => filters.All(f => f(row))).ToList();
        }
    }
}
