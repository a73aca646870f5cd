// Stand-in for the DBUtil library: the paging SQL that Common.QueryData asks of an IDbAccess.
namespace DBUtil
{
    public interface IDbAccess
    {
        string GetSqlForPageSize(string sql, string order, int pageSize, int pageIndex);
    }

    public static class IDBFactory
    {
        public static IDbAccess CreateIDB(string connectionString, string dbType)
        {
            return new SqlServerDbAccess();
        }
    }

    /// <summary>Wraps a query in ROW_NUMBER paging, as SQL Server pages. An order that is no "order by" clause
    /// is the caller's column list, handed on when no order was asked: the rows keep the query's own order.</summary>
    public class SqlServerDbAccess : IDbAccess
    {
        public string GetSqlForPageSize(string sql, string order, int pageSize, int pageIndex)
        {
            order = order.Trim();
            if (!order.ToLower().StartsWith("order by")) order = "order by (select null)";
            return string.Format("select * from (select ROW_NUMBER() over({0}) RowNumber, pagedata.* from ({1}) pagedata) paged where RowNumber between {2} and {3} order by RowNumber",
                order, sql, (pageIndex - 1) * pageSize + 1, pageIndex * pageSize);
        }
    }
}
