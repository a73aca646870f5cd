// Stand-in for the ERP's data server: serves the RemotingUtility interfaces at
// tcp://<address>:<port>/RemotingFactory over a SQLite database (Mono.Data.Sqlite), running the
// handler's T-SQL batches through Batch (TSql.Split and TSql.Rewrite) and holding the ERP procedures and
// functions the handler calls. Usage: DataServer.exe <address> <port> <database file>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Mono.Data.Sqlite;
using RemotingUtility;
using SqlServerDialect;

namespace DataServer
{
    public static class Program
    {
        public static string ConnectionString;

        public static void Main(string[] args)
        {
            ConnectionString = "Data Source=" + args[2];
            SqliteFunction.RegisterFunction(typeof(IsNullFunction));
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(GetDiffFunction));
            var props = new Hashtable { ["bindTo"] = args[0], ["port"] = int.Parse(args[1]) };
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new TcpChannel(props, null, provider), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemotingFactory), "RemotingFactory", WellKnownObjectMode.Singleton);
            Console.WriteLine("data server at tcp://" + args[0] + ":" + args[1] + "/RemotingFactory");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Service : MarshalByRefObject
    {
        protected static readonly object DbLock = new object();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        protected static T WithConnection<T>(Func<SqliteConnection, T> work)
        {
            lock (DbLock)
            {
                using (var conn = new SqliteConnection(Program.ConnectionString))
                {
                    conn.Open();
                    return work(conn);
                }
            }
        }

        /// <summary>A statement in SQLite's form: TSql's rewrite, with the bare names of its ON conditions
        /// qualified from the columns the schema gives each table.</summary>
        public static string Rewrite(SqliteConnection conn, string sql)
        {
            var columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            return TSql.QualifyOnNames(TSql.Rewrite(sql), (table, column) =>
            {
                if (!columns.TryGetValue(table, out var names))
                {
                    columns[table] = names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var reader = Command(conn, "select name from pragma_table_info(@p0)", table).ExecuteReader())
                        while (reader.Read())
                            names.Add(reader.GetString(0));
                }
                return names.Contains(column);
            });
        }

        protected static SqliteCommand Command(SqliteConnection conn, string sql, params object[] values)
        {
            var cmd = new SqliteCommand(Rewrite(conn, sql), conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        protected static void Fill(SqliteConnection conn, DataSet ds, string tableName, string sql, params object[] values)
        {
            new SqliteDataAdapter(Command(conn, sql, values)).Fill(ds, tableName);
        }
    }

    public class RemotingFactory : Service, IRemotingFactory
    {
        public IRDataAccess CreatePDataAccess() { return new DataAccess(); }
        public IRUsersManage CreatePUsersManage() { return new UsersManage(); }
        public IRDownLoadFile CreatePDownLoadFile() { return new DownLoadFile(); }
    }

    public class DataAccess : Service, IRDataAccess
    {
        public DataSet DataSetLoad(string hostName, string tableName, string sql)
        {
            return DataSetLoad(hostName, new[] { tableName }, new[] { sql });
        }

        public DataSet DataSetLoad(string hostName, string[] tableNames, string[] sqls)
        {
            return WithConnection(conn =>
            {
                var ds = new DataSet();
                for (int i = 0; i < tableNames.Length; i++)
                    new Batch(conn, ds, tableNames[i]).Run(sqls[i]);
                return ds;
            });
        }

        public bool ExecuteSQL(string hostName, string sql)
        {
            // SQL Server refuses a command with no text, so an empty statement fails here too.
            if (string.IsNullOrWhiteSpace(sql))
                return false;
            try
            {
                return WithConnection(conn =>
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        new Batch(conn, new DataSet(), "Table").Run(sql);
                        tran.Commit();
                        return true;
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("ExecuteSQL failed: " + ex.Message + "\n" + sql);
                return false;
            }
        }

        public object GetFieldValue(string hostName, string sql)
        {
            return WithConnection(conn =>
            {
                object value = Command(conn, sql).ExecuteScalar();
                // Mono.Data.Sqlite returns integer results as Int64, while SQL Server returns an
                // int column as Int32. This stub narrows values that fit to int so that callers
                // see the SQL Server type, and larger ones stay long.
                return value is long n && n >= int.MinValue && n <= int.MaxValue ? (int)n : value;
            });
        }

        public string GetSerialNumber(string hostName, int locID, string tableName)
        {
            int id = NextID(tableName);
            return id + "," + locID.ToString("000") + DateTime.Now.ToString("yyyyMMdd") + id.ToString("00000");
        }

        public string GetSerialNumber(string hostName, int locID, string tableName, DateTime nowDate, int posID)
        {
            int id = NextID(tableName);
            return id + "," + locID.ToString("000") + posID.ToString("00") + nowDate.ToString("yyyyMMdd") + id.ToString("00000");
        }

        public string GetTableID(string hostName, string tableName)
        {
            return NextID(tableName).ToString();
        }

        /// <summary>The next id of a table, from the stand-in's own counter table SYS_TableID.</summary>
        private static int NextID(string tableName)
        {
            return WithConnection(conn =>
            {
                Command(conn, "insert or ignore into SYS_TableID(TableName, LastID) values(@p0, 1000)", tableName).ExecuteNonQuery();
                Command(conn, "update SYS_TableID set LastID = LastID + 1 where TableName = @p0", tableName).ExecuteNonQuery();
                return System.Convert.ToInt32(Command(conn, "select LastID from SYS_TableID where TableName = @p0", tableName).ExecuteScalar());
            });
        }

        public DataTable LoadSP(string hostName, string tableName, string procName, ArrayList parNames, ArrayList parValues)
        {
            DataSet ds = LoadDS(hostName, procName, parNames, parValues);
            DataTable table = ds.Tables[0];
            table.TableName = tableName;
            return table;
        }

        public DataSet LoadDS(string hostName, string procName, ArrayList parNames, ArrayList parValues)
        {
            var procedure = Procedures.Get(procName);
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < parNames.Count; i++)
                parameters["@" + ((string)parNames[i]).TrimStart('@')] = parValues[i];
            return WithConnection(conn => new Batch(conn, new DataSet(), procName, parameters).Run(procedure.Sql));
        }
    }

    public class UsersManage : Service, IRUsersManage
    {
        public DataSet PhoneLogin(string dataBaseName, string userCode, string password)
        {
            return WithConnection(conn =>
            {
                var ds = new DataSet();
                Fill(conn, ds, "FOT_User", "select * from FOT_User where UserCode = @p0 and Password = @p1", userCode, password);
                if (ds.Tables["FOT_User"].Rows.Count == 0)
                    return null;
                Fill(conn, ds, "FOR_LocationUser", @"select l.LocID, l.LocCode, l.LocName, l.ShortName, o.LocID OrgID, o.LocCode OrgCode, o.LocName OrgName,
                    s.StoID, s.StoCode, s.StoName from FOR_LocationUser lu inner join FOT_Location l on l.LocID = lu.LocID
                    left join FOT_Location o on o.LocID = l.OrgID left join FOT_Storage s on s.LocID = l.LocID
                    where lu.UserID = @p0 order by l.LocID", ds.Tables["FOT_User"].Rows[0]["UserID"]);
                return ds;
            });
        }

        /// <summary>Days left of the maintenance fee: this stand-in always answers expired.</summary>
        public int ServerPhoneLogin(string token, string userID, string userCode, string userName, string hostName, string ipAddress, string dataBaseName, string locID, string locCode, string locName)
        {
            return -1;
        }

        public void Login_Out(string token)
        {
        }

        public int TokenLogin(string dataBaseName, string token)
        {
            return 0;
        }
    }

    public class DownLoadFile : Service, IRDownLoadFile
    {
        public byte[] DataExport_XSD(string hostName, string procName, ArrayList parNames, ArrayList parValues)
        {
            return null;
        }
    }

    /// <summary>A procedure the stand-in holds: its parameters in the order EXEC passes them, and its body,
    /// a batch over those parameters.</summary>
    public class Procedure
    {
        public readonly string[] Parameters;
        public readonly string Sql;

        public Procedure(string parameters, string sql)
        {
            Parameters = parameters.Split(',');
            Sql = sql;
        }
    }

    /// <summary>The procedures the stand-in holds.</summary>
    public static class Procedures
    {
        public static Procedure Get(string name)
        {
            if (!All.TryGetValue(name, out Procedure procedure))
                throw new InvalidOperationException("the data server stand-in holds no procedure " + name);
            return procedure;
        }

        private static readonly Dictionary<string, Procedure> All = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase)
        {
            // 门店零售汇总: the shops' sales of the company between two dates
            ["P_App_PosSaleSum"] = new Procedure("@LocID,@BeginDate,@EndDate", @"select p.PosName, count(s.SheetID) SheetCount, sum(s.Quantity) Quantity, sum(s.Amount) Amount
                from BRT_PosSheet s left join FOT_Pos p on p.PosID = s.PosID
                where s.SheetLocID = @LocID and s.SheetDate between @BeginDate and @EndDate group by p.PosName order by p.PosName"),
            // 保存扫描条码: one more of the barcode on the user's uncommitted scan, answered with its goods
            ["sp_SaveBarCode"] = new Procedure("@UserID,@BarCode", @"insert into ScanBarCodeInfo(UserID, BarCode, Num, IsCommit, CreateDate) select @UserID, @BarCode, 0, 0, GETDATE()
                where not exists(select 1 from ScanBarCodeInfo where UserID = @UserID and BarCode = @BarCode and IsCommit = 0)
                and exists(select 1 from FGT_GoodsCode where BarCode = @BarCode);
                update ScanBarCodeInfo set Num = Num + 1, CreateDate = GETDATE() where UserID = @UserID and BarCode = @BarCode and IsCommit = 0;
                select s.ID, s.BarCode, s.Num, v.GoodsGroupName, v.Color ColorName, v.GSName SizeName from ScanBarCodeInfo s
                inner join View_GoodsCode v on v.BarCode = s.BarCode where s.UserID = @UserID and s.BarCode = @BarCode and s.IsCommit = 0"),
            // 盘点调整单明细生成: a line for each goods code in the storage's stock, locked at the quantity of the sheet's stock lock
            ["BST_InventoryAdjustDetailAuto"] = new Procedure("@SheetID,@StoID,@UserID", @"insert into BST_InventoryAdjustDetail(DetailID, SheetID, GCodeID, Price, OldQuantity,
                NewQuantity, StoID, ShowOrder, LockQuantity, DiffQuantity, BalCostPrice, BalCostQuantity, BalCostAmount, BalPrice)
                select row_number() over (order by j.GCodeID), @SheetID, j.GCodeID, gc.Price, j.BalQuantity, 0, @StoID, row_number() over (order by j.GCodeID),
                isnull(d.Quantity, 0), -isnull(d.Quantity, 0), j.BalPrice, j.BalQuantity, j.BalQuantity * j.BalPrice, j.BalPrice
                from BP_JXC_New j inner join FGT_GoodsCode gc on gc.GCodeID = j.GCodeID inner join BST_InventoryAdjustSheet s on s.SheetID = @SheetID
                left join FOT_LockDetail d on d.SheetID = s.LockSheetID and d.GCodeID = j.GCodeID where j.StoID = @StoID"),
            // 盘点汇总: locked (CK), locked lines not yet counted (LP), counted (SP), counted by the user (GR),
            // surplus (PY), loss (PK), counted lines outside the lock (FWW) and the net difference (PYK)
            ["GetInventoryAdjustData"] = new Procedure("@SheetID,@UserID", @"select isnull(sum(LockQuantity), 0) CKNUM,
                count(case when LockQuantity > 0 and NewQuantity = 0 then 1 end) LPNUM, isnull(sum(NewQuantity), 0) SPNUM,
                (select isnull(sum(Quantity), 0) from ScanContext where TZSheetID = @SheetID and MakerID = @UserID) GRNUM,
                isnull(sum(case when DiffQuantity > 0 then DiffQuantity else 0 end), 0) PYNUM, isnull(sum(case when DiffQuantity < 0 then -DiffQuantity else 0 end), 0) PKNUM,
                count(case when LockQuantity = 0 and NewQuantity > 0 then 1 end) FWWNUM, isnull(sum(DiffQuantity), 0) PYKNUM
                from BST_InventoryAdjustDetail where SheetID = @SheetID"),
            // 盘点明细分页: the number of lines of the sheet, then the page of lines with their goods
            ["GetInventoryAdjustDetail"] = new Procedure("@SheetID,@SheetType,@PageIndex,@PageSize", @"select count(1) from BST_InventoryAdjustDetail where SheetID = @SheetID;
                select a.SheetID, a.GCodeID, a.LockQuantity, a.NewQuantity, a.DiffQuantity, b.GoodsGroupID, b.GoodsGroupName, b.ColorID, b.Color, b.GSizeID, b.GSName
                from BST_InventoryAdjustDetail a left join View_GoodsCode b on b.GCodeID = a.GCodeID where a.SheetID = @SheetID order by a.DetailID
                limit cast(@PageSize as integer) offset (cast(@PageIndex as integer) - 1) * cast(@PageSize as integer)"),
        };
    }
}
