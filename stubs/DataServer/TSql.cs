// Part of the data server stand-in: rewrites the few T-SQL forms SQLite lacks (TOP n, CONVERT,
// DATEADD(DAY, ...), DELETE without FROM) and registers ISNULL and GETDATE. Nothing more is emulated.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace DataServer
{
    public static class TSql
    {
        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\bdelete\s+(?!from\b)([\[\]\w]+)", "delete from $1", RegexOptions.IgnoreCase);
            // ISNULL is a keyword in SQLite: a quoted name reaches the registered function.
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "\"ISNULL\"(", RegexOptions.IgnoreCase);
            sql = RewriteCalls(sql, "convert", Convert);
            sql = RewriteCalls(sql, "dateadd", DateAdd);
            Match top;
            while ((top = LastMatch(sql, @"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s")) != null)
            {
                int end = StatementEnd(sql, top.Index + top.Length);
                sql = sql.Substring(0, end) + " limit " + top.Groups[2].Value + sql.Substring(end);
                sql = sql.Substring(0, top.Index) + "select " + top.Groups[1].Value + sql.Substring(top.Index + top.Length);
            }
            return sql;
        }

        private static string Convert(List<string> args)
        {
            string type = args[0].Trim().ToLower();
            string expr = args[1];
            var length = Regex.Match(type, @"\((\d+)\)");
            if (type.Contains("char"))
            {
                string style = args.Count > 2 ? args[2].Trim() : "";
                string format = style == "120" ? "%Y-%m-%d %H:%M:%S" : style == "23" ? "%Y-%m-%d" : style == "112" ? "%Y%m%d" : style == "108" ? "%H:%M:%S" : null;
                string text = format == null ? "CAST(" + expr + " AS TEXT)" : "strftime('" + format + "', " + expr + ")";
                return length.Success ? "substr(" + text + ", 1, " + length.Groups[1].Value + ")" : text;
            }
            if (type.StartsWith("decimal") || type.StartsWith("numeric") || type.StartsWith("money") || type.StartsWith("float"))
            {
                var scale = Regex.Match(type, @",\s*(\d+)\)");
                return scale.Success ? "ROUND(CAST(" + expr + " AS REAL), " + scale.Groups[1].Value + ")" : "CAST(" + expr + " AS REAL)";
            }
            if (type.Contains("int") || type == "bit")
                return "CAST(" + expr + " AS INTEGER)";
            if (type == "date")
                return "date(" + expr + ")";
            return "datetime(" + expr + ")";
        }

        private static string DateAdd(List<string> args)
        {
            return "datetime(" + args[2] + ", (" + args[1] + ") || ' " + args[0].Trim().ToLower() + "')";
        }

        private static string RewriteCalls(string sql, string name, Func<List<string>, string> rewrite)
        {
            Match call;
            while ((call = LastMatch(sql, @"\b" + name + @"\s*\(")) != null)
            {
                int start = call.Index + call.Length;
                int end = StatementEnd(sql, start);
                var args = SplitArgs(sql.Substring(start, end - start));
                sql = sql.Substring(0, call.Index) + rewrite(args) + sql.Substring(end + 1);
            }
            return sql;
        }

        private static Match LastMatch(string sql, string pattern)
        {
            var matches = Regex.Matches(sql, pattern, RegexOptions.IgnoreCase);
            return matches.Count == 0 ? null : matches[matches.Count - 1];
        }

        /// <summary>Where the query that starts at <paramref name="from"/> ends: a closing parenthesis
        /// of the level it sits in, a semicolon, or the end of the text.</summary>
        private static int StatementEnd(string sql, int from)
        {
            int depth = 0;
            for (int i = from; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    i = sql.IndexOf('\'', i + 1);
                    if (i < 0) return sql.Length;
                }
                else if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) return i;
                else if (c == ';' && depth == 0) return i;
            }
            return sql.Length;
        }

        private static List<string> SplitArgs(string text)
        {
            var args = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'') i = text.IndexOf('\'', i + 1);
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    args.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            args.Add(text.Substring(start));
            return args;
        }
    }

    [SqliteFunction(Name = "ISNULL", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class IsNullFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] == null || args[0] is DBNull ? args[1] : args[0];
        }
    }

    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
