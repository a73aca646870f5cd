// Shared by the data server stand-in and the AppUser database's provider (SqlServerDialect): splits a
// T-SQL batch into its statements and rewrites the T-SQL forms SQLite lacks (TOP n, CONVERT,
// DATEADD(DAY, ...), DATEDIFF(DAY, ...), DELETE without FROM, + next to a string literal, 'true' / 'false', dbo.name(,
// UPDATE alias ... FROM), qualifies the bare names of ON conditions as SQL Server resolves them
// (QualifyOnNames) and registers ISNULL and GETDATE. Nothing more is emulated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerDialect
{
    public static class TSql
    {
        private static readonly HashSet<string> StatementWords = new HashSet<string> { "if", "else", "begin", "end", "declare", "set", "select", "insert", "update", "delete", "exec", "execute" };

        /// <summary>The pieces of a batch: each statement, and each IF, its condition, ELSE, BEGIN and END
        /// on its own. A statement ends at a semicolon or where T-SQL starts the next one without it.</summary>
        public static List<string> Split(string sql)
        {
            var pieces = new List<string>();
            int start = 0, caseDepth = 0;
            string head = "", previous = "";
            bool owned = false;
            Action<int, int> flush = (end, next) =>
            {
                string piece = sql.Substring(start, end - start).Trim();
                if (piece.Length > 0) pieces.Add(piece);
                start = next;
                head = "";
                owned = false;
            };
            foreach (Match m in TopWords(sql))
            {
                string word = m.Value.ToLowerInvariant();
                if (word == ";")
                    flush(m.Index, m.Index + 1);
                else if (word == "case") caseDepth++;
                else if (caseDepth > 0 && (word == "end" || word == "else")) { if (word == "end") caseDepth--; }
                else if (word == "values" && head == "insert") owned = true;
                else if (StatementWords.Contains(word) && !(word == "select" && (previous == "union" || previous == "all" || previous == "except" || previous == "intersect" || (head == "insert" && !owned)))
                    && !(word == "set" && head == "update" && !owned))
                {
                    flush(m.Index, m.Index);
                    if (word == "if" || word == "else" || word == "begin" || word == "end")
                    {
                        pieces.Add(m.Value);
                        start = m.Index + m.Length;
                    }
                    else head = word;
                }
                else if ((word == "select" && head == "insert") || (word == "set" && head == "update")) owned = true;
                previous = word;
            }
            flush(sql.Length, sql.Length);
            return pieces;
        }

        public static string Rewrite(string sql)
        {
            sql = Literals(sql);
            sql = Regex.Replace(sql, @"\bdbo\.(\w+)\s*\(", "$1(", RegexOptions.IgnoreCase);
            sql = UpdateFrom(sql);
            sql = Regex.Replace(sql, @"\bdelete\s+(?!from\b)([\[\]\w]+)", "delete from $1", RegexOptions.IgnoreCase);
            // ISNULL is a keyword in SQLite: a quoted name reaches the registered function.
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "\"ISNULL\"(", RegexOptions.IgnoreCase);
            sql = RewriteCalls(sql, "convert", Convert);
            sql = RewriteCalls(sql, "dateadd", DateAdd);
            sql = RewriteCalls(sql, "datediff", DateDiff);
            Match top;
            // A count given as a variable, such as TOP (@n), does not match and stays as written;
            // SQL Server accepts it, SQLite does not.
            while ((top = LastMatch(sql, @"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s")) != null)
            {
                int end = StatementEnd(sql, top.Index + top.Length);
                sql = sql.Substring(0, end) + " limit " + top.Groups[2].Value + sql.Substring(end);
                sql = sql.Substring(0, top.Index) + "select " + top.Groups[1].Value + sql.Substring(top.Index + top.Length);
            }
            return sql;
        }

        /// <summary>A string literal next to + makes it concatenation, and 'true' / 'false' are the BIT values 1 / 0.</summary>
        private static string Literals(string sql)
        {
            var sb = new System.Text.StringBuilder();
            bool afterLiteral = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int end = sql.IndexOf('\'', i + 1);
                    while (end >= 0 && end + 1 < sql.Length && sql[end + 1] == '\'') end = sql.IndexOf('\'', end + 2);
                    if (end < 0) end = sql.Length - 1;
                    string literal = sql.Substring(i, end - i + 1), lower = literal.ToLowerInvariant();
                    // Every literal 'true' or 'false' becomes 1 or 0, even one stored into or
                    // compared with a text column, where SQL Server keeps the string.
                    sb.Append(lower == "'true'" ? "1" : lower == "'false'" ? "0" : literal);
                    i = end;
                    afterLiteral = true;
                    continue;
                }
                // Plus becomes || whenever a literal stands next to it, whereas SQL Server adds
                // numerically when the other operand is a number, so '1' + 2 gives 3 there and
                // '12' here.
                if (c == '+' && (afterLiteral || sql.Substring(i + 1).TrimStart().StartsWith("'")))
                    sb.Append("||");
                else
                    sb.Append(c);
                afterLiteral &= char.IsWhiteSpace(c);
            }
            return sb.ToString();
        }

        /// <summary>T-SQL's UPDATE alias SET ... FROM sources as SQLite's UPDATE table AS alias SET ... FROM ...:
        /// the alias's table leaves the sources, its join condition joins the WHERE, and the SET targets lose the alias.</summary>
        private static string UpdateFrom(string sql)
        {
            var head = Regex.Match(sql, @"^\s*update\s+(\w+)\s+set\s", RegexOptions.IgnoreCase);
            var words = TopWords(sql);
            var from = words.FirstOrDefault(w => w.Index > head.Index + head.Length && w.Value.ToLower() == "from");
            if (!head.Success || from == null)
                return sql;
            string alias = head.Groups[1].Value;
            var where = words.FirstOrDefault(w => w.Index > from.Index && w.Value.ToLower() == "where");
            int sourcesEnd = where == null ? sql.Length : where.Index;
            var conditions = new List<string>();
            if (where != null) conditions.Add(sql.Substring(where.Index + 5).Trim());
            // the sources, each as [join words, table and alias, join condition]
            var items = new List<string[]>();
            int itemStart = from.Index + 4, joinStart = -1;
            string join = "";
            foreach (var w in words.Where(w => w.Index > from.Index && w.Index < sourcesEnd))
            {
                string word = w.Value.ToLower();
                bool modifier = JoinWords.Contains(word);
                if (!modifier && word != "join" && word != ",")
                {
                    joinStart = -1;
                    continue;
                }
                if (joinStart < 0) joinStart = w.Index;
                if (modifier) continue;
                items.Add(Item(join, sql.Substring(itemStart, joinStart - itemStart)));
                join = sql.Substring(joinStart, w.Index + w.Length - joinStart).Trim();
                itemStart = w.Index + w.Length;
                joinStart = -1;
            }
            items.Add(Item(join, sql.Substring(itemStart, sourcesEnd - itemStart)));
            int target = items.FindIndex(item => Regex.Match(item[1], @"(\w+)\s*$").Groups[1].Value.Equals(alias, StringComparison.OrdinalIgnoreCase));
            if (target < 0)
                return sql;
            string table = Regex.Match(items[target][1], @"^\s*([\w\[\]]+)").Groups[1].Value;
            if (items[target][2] != null) conditions.Insert(0, items[target][2]);
            items.RemoveAt(target);
            if (target == 0 && items.Count > 0)
            {
                if (items[0][2] != null) conditions.Insert(0, items[0][2]);
                items[0] = new[] { "", items[0][1], null };
            }
            string sources = string.Join(" ", items.Select(item => (item[0] + " " + item[1] + (item[2] == null ? "" : " on " + item[2])).Trim()));
            string set = sql.Substring(head.Index + head.Length, from.Index - head.Index - head.Length);
            set = Regex.Replace(set, @"(^|,)(\s*)" + alias + @"\.", "$1$2", RegexOptions.IgnoreCase);
            return "update " + table + " as " + alias + " set " + set + (sources.Length > 0 ? " from " + sources : "")
                + (conditions.Count > 0 ? " where (" + string.Join(") and (", conditions) + ")" : "");
        }

        private static readonly HashSet<string> ClauseWords = new HashSet<string> { "select", "where", "group", "order", "having", "union", "except", "intersect", "limit", "set", "values", ";" };
        private static readonly HashSet<string> JoinWords = new HashSet<string> { "left", "right", "inner", "outer", "full", "cross" };

        /// <summary>SQL Server looks for a bare column of a JOIN's ON condition only among the tables joined up to
        /// that ON; SQLite looks through every table of the FROM. Each such name is qualified with the one table
        /// (or its alias), among those joined so far, that <paramref name="holds"/> the column.</summary>
        public static string QualifyOnNames(string sql, Func<string, string, bool> holds)
        {
            var tokens = Regex.Matches(sql, @"'(?:[^']|'')*'|""[^""]*""|\[[^\]]*\]|@\w+|(?<!\.\s*)\w+(?:\s*\.\s*(?:\w+|\[[^\]]*\]|\*))*|[(),;]").Cast<Match>().ToList();
            var levels = new Stack<QueryLevel>();
            levels.Push(new QueryLevel());
            int depth = 0;
            var qualifiers = new List<KeyValuePair<int, string>>();
            for (int t = 0; t < tokens.Count; t++)
            {
                var level = levels.Peek();
                string token = tokens[t].Value, word = token.ToLowerInvariant(), next = t + 1 < tokens.Count ? tokens[t + 1].Value.ToLowerInvariant() : "";
                bool atLevel = depth == level.Depth;
                if (word == "(")
                {
                    if (next == "select") levels.Push(new QueryLevel { Depth = depth + 1 });
                    depth++;
                }
                else if (word == ")")
                {
                    if (atLevel && levels.Count > 1)
                    {
                        levels.Pop();
                        level = levels.Peek();
                        // a derived table: a source whose columns are not looked up
                        if (level.State == QueryLevel.Source)
                        {
                            level.Sources.Add(new string[] { null, null });
                            level.State = QueryLevel.AfterSource;
                        }
                    }
                    depth--;
                }
                else if (atLevel && word == "from") level.State = QueryLevel.Source;
                else if (level.State == QueryLevel.Other) { }
                else if (atLevel && ClauseWords.Contains(word)) level.State = QueryLevel.Other;
                else if (atLevel && (word == "join" || word == ",")) level.State = QueryLevel.Source;
                else if (atLevel && word == "on") level.State = QueryLevel.On;
                else if (atLevel && JoinWords.Contains(word)) level.State = QueryLevel.Joins;
                else if (level.State == QueryLevel.Source)
                {
                    level.Sources.Add(new[] { token, null });
                    level.State = QueryLevel.AfterSource;
                }
                else if (level.State == QueryLevel.AfterSource && word != "as")
                {
                    level.Sources[level.Sources.Count - 1][1] = token;
                    level.State = QueryLevel.Joins;
                }
                else if (level.State == QueryLevel.On && Regex.IsMatch(token, @"^[A-Za-z_]\w*$") && next != "(")
                {
                    var holders = level.Sources.Where(source => source[0] != null && holds(source[0].Trim('[', ']'), token)).ToList();
                    if (holders.Count == 1)
                        qualifiers.Add(new KeyValuePair<int, string>(tokens[t].Index, (holders[0][1] ?? holders[0][0]) + "."));
                }
            }
            for (int i = qualifiers.Count - 1; i >= 0; i--)
                sql = sql.Insert(qualifiers[i].Key, qualifiers[i].Value);
            return sql;
        }

        /// <summary>A query, or a subquery at its parenthesis depth, as QualifyOnNames walks its FROM: where it is
        /// (outside the FROM, at a source's name or alias, between joins, in an ON) and its sources as [table, alias].</summary>
        private class QueryLevel
        {
            public const int Other = 0, Source = 1, AfterSource = 2, Joins = 3, On = 4;
            public int Depth, State;
            public readonly List<string[]> Sources = new List<string[]>();
        }

        private static string[] Item(string join, string text)
        {
            var on = TopWords(text).FirstOrDefault(w => w.Value.ToLower() == "on");
            return on == null ? new[] { join, text.Trim(), null } : new[] { join, text.Substring(0, on.Index).Trim(), text.Substring(on.Index + 2).Trim() };
        }

        /// <summary>The words, commas and semicolons of a batch that stand outside parentheses and literals.</summary>
        private static List<Match> TopWords(string sql)
        {
            var words = new List<Match>();
            int depth = 0;
            foreach (Match m in Regex.Matches(sql, @"'[^']*'|\[[^\]]*\]|[()]|[,;]|(?<![\w@.])\w+"))
            {
                if (m.Value == "(") depth++;
                else if (m.Value == ")") depth--;
                else if (depth == 0 && m.Value[0] != '\'' && m.Value[0] != '[') words.Add(m);
            }
            return words;
        }

        private static string Convert(List<string> args)
        {
            string type = args[0].Trim().ToLower();
            string expr = args[1];
            var length = Regex.Match(type, @"\((\d+)\)");
            if (type.Contains("char"))
            {
                string style = args.Count > 2 ? args[2].Trim() : "";
                // Only styles 120, 23, 112 and 108 get a format; SQL Server's other CONVERT styles
                // become a plain text cast here.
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
            // The unit becomes an SQLite modifier word, so day, month, year, hour, minute and
            // second work, but SQL Server's week, quarter and abbreviations such as dd do not; the
            // result is datetime text even for a date argument.
            return "datetime(" + args[2] + ", (" + args[1] + ") || ' " + args[0].Trim().ToLower() + "')";
        }

        /// <summary>DATEDIFF(DAY, a, b): the day boundaries crossed from a to b.</summary>
        private static string DateDiff(List<string> args)
        {
            // The unit in args[0] is ignored and days are always counted, unlike SQL Server's
            // DATEDIFF, which counts boundaries of the named unit, such as months or hours.
            return "CAST(julianday(date(" + args[2] + ")) - julianday(date(" + args[1] + ")) AS INTEGER)";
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
        /// <summary>
        /// The second argument comes back as given, unlike SQL Server's ISNULL, which converts it
        /// to the type of the first argument.
        /// </summary>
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
            // Gives local time as text to whole seconds, unlike SQL Server's GETDATE, which
            // returns a datetime value with fractional seconds.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
