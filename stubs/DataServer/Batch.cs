// Part of the data server stand-in: runs a T-SQL batch over one SQLite connection as SQL Server does for
// the handler's batches: IF / ELSE with BEGIN ... END, DECLARE, SET and SELECT @v = (the variables are
// bound as parameters), EXEC of the stand-in's procedures, and each plain SELECT as the next table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using SqlServerDialect;

namespace DataServer
{
    public class Batch
    {
        /// <summary>The connection a batch runs on, for the stand-in's functions.</summary>
        public static SqliteConnection Current;

        private readonly SqliteConnection conn;
        private readonly DataSet ds;
        private readonly string tableName;
        private readonly Dictionary<string, object> vars;

        public Batch(SqliteConnection conn, DataSet ds, string tableName, Dictionary<string, object> vars = null)
        {
            this.conn = conn;
            this.ds = ds;
            this.tableName = tableName;
            this.vars = vars ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public DataSet Run(string sql)
        {
            Current = conn;
            var pieces = TSql.Split(sql);
            for (int i = 0; i < pieces.Count;)
                i = Run(pieces, i, true);
            return ds;
        }

        /// <summary>Runs (or, when <paramref name="run"/> is false, passes over) the statement or block at
        /// <paramref name="i"/> and returns the index after it.</summary>
        private int Run(List<string> pieces, int i, bool run)
        {
            switch (pieces[i].ToLowerInvariant())
            {
                case "if":
                    bool condition = run && Convert.ToInt64(Scalar("select case when " + pieces[i + 1] + " then 1 else 0 end")) == 1;
                    i = Run(pieces, i + 2, run && condition);
                    return i < pieces.Count && pieces[i].Equals("else", StringComparison.OrdinalIgnoreCase) ? Run(pieces, i + 1, run && !condition) : i;
                case "begin":
                    for (i++; !pieces[i].Equals("end", StringComparison.OrdinalIgnoreCase);)
                        i = Run(pieces, i, run);
                    return i + 1;
            }
            if (run)
                Statement(pieces[i]);
            return i + 1;
        }

        private void Statement(string sql)
        {
            Match m;
            if ((m = Regex.Match(sql, @"^declare\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                foreach (Match v in Regex.Matches(m.Groups[1].Value, @"(@\w+)[^,=]*(?:=([^,]*))?"))
                    vars[v.Groups[1].Value] = v.Groups[2].Success ? Scalar("select " + v.Groups[2].Value) : null;
            }
            else if ((m = Regex.Match(sql, @"^set\s+(@\w+)\s*=(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
                vars[m.Groups[1].Value] = Scalar("select " + m.Groups[2].Value);
            else if ((m = Regex.Match(sql, @"^select\s+((?:@\w+\s*=[^,]*?,?\s*)+)(\bfrom\b.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                var targets = Regex.Matches(m.Groups[1].Value, @"(@\w+)\s*=\s*(.*?)\s*(?:,|$)", RegexOptions.Singleline).Cast<Match>().ToList();
                var result = new DataTable();
                new SqliteDataAdapter(Command("select " + string.Join(", ", targets.Select(t => t.Groups[2].Value)) + " " + m.Groups[2].Value)).Fill(result);
                for (int k = 0; k < targets.Count; k++)
                    if (result.Rows.Count > 0)
                        vars[targets[k].Groups[1].Value] = result.Rows[result.Rows.Count - 1][k];
            }
            else if ((m = Regex.Match(sql, @"^exec(?:ute)?\s+([\w.]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                var procedure = Procedures.Get(m.Groups[1].Value);
                // Arguments are read only by position, each as a quoted string, a variable or an
                // integer literal. A named argument such as @p = 1, or a decimal literal, throws
                // here, although SQL Server accepts both.
                var args = Regex.Matches(m.Groups[2].Value, @"'(?:[^']|'')*'|[^,\s]+").Cast<Match>().Select(a => a.Value).ToList();
                var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // Arguments beyond the procedure's parameter list are dropped without notice,
                // whereas SQL Server rejects a call that passes too many arguments.
                for (int k = 0; k < args.Count && k < procedure.Parameters.Length; k++)
                    parameters[procedure.Parameters[k]] = args[k].StartsWith("'") ? args[k].Substring(1, args[k].Length - 2).Replace("''", "'")
                        : args[k].StartsWith("@") ? vars[args[k]] : (object)long.Parse(args[k]);
                new Batch(conn, ds, tableName, parameters).Run(procedure.Sql);
            }
            else if (Regex.IsMatch(sql, @"^select\b", RegexOptions.IgnoreCase))
            {
                int count = ds.Tables.Cast<DataTable>().Count(t => t.TableName == tableName || Regex.IsMatch(t.TableName, "^" + Regex.Escape(tableName) + @"\d+$"));
                new SqliteDataAdapter(Command(sql)).Fill(ds, count == 0 ? tableName : tableName + count);
            }
            else
                Command(sql).ExecuteNonQuery();
        }

        private object Scalar(string sql)
        {
            return Command(sql).ExecuteScalar();
        }

        /// <summary>The statement rewritten for SQLite, with the variables it names bound.</summary>
        private SqliteCommand Command(string sql)
        {
            var cmd = new SqliteCommand(Service.Rewrite(conn, sql), conn);
            foreach (var v in vars)
                if (Regex.IsMatch(cmd.CommandText, Regex.Escape(v.Key) + @"\b", RegexOptions.IgnoreCase))
                    cmd.Parameters.AddWithValue(v.Key, v.Value);
            return cmd;
        }
    }

    /// <summary>dbo.getdiff(sheet, goods code, quantity): what a stock-taking line's DiffQuantity holds once
    /// the quantity is counted: the line's count so far plus the quantity, less its locked quantity.</summary>
    [SqliteFunction(Name = "getdiff", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class GetDiffFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var cmd = new SqliteCommand(@"select coalesce((select NewQuantity from BST_InventoryAdjustDetail where SheetID = @p0 and GCodeID = @p1), 0) + @p2
                - coalesce((select LockQuantity from BST_InventoryAdjustDetail where SheetID = @p0 and GCodeID = @p1),
                (select d.Quantity from BST_InventoryAdjustSheet s inner join FOT_LockDetail d on d.SheetID = s.LockSheetID where s.SheetID = @p0 and d.GCodeID = @p1), 0)", Batch.Current);
            for (int i = 0; i < 3; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd.ExecuteScalar();
        }
    }
}
