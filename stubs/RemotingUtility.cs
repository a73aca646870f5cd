// Stand-in for the ERP's RemotingUtility library: the interfaces the handler calls on the data
// server through .NET Remoting, with the signatures its calls imply. stubs/DataServer implements them.
using System.Collections;
using System.Data;

namespace RemotingUtility
{
    public interface IRemotingFactory
    {
        IRDataAccess CreatePDataAccess();
        IRUsersManage CreatePUsersManage();
        IRDownLoadFile CreatePDownLoadFile();
    }

    public interface IRDataAccess
    {
        DataSet DataSetLoad(string hostName, string tableName, string sql);
        DataSet DataSetLoad(string hostName, string[] tableNames, string[] sqls);
        bool ExecuteSQL(string hostName, string sql);
        object GetFieldValue(string hostName, string sql);
        string GetSerialNumber(string hostName, int locID, string tableName);
        string GetSerialNumber(string hostName, int locID, string tableName, System.DateTime nowDate, int posID);
        string GetTableID(string hostName, string tableName);
        DataTable LoadSP(string hostName, string tableName, string procName, ArrayList parNames, ArrayList parValues);
        DataSet LoadDS(string hostName, string procName, ArrayList parNames, ArrayList parValues);
    }

    public interface IRUsersManage
    {
        DataSet PhoneLogin(string dataBaseName, string userCode, string password);
        int ServerPhoneLogin(string token, string userID, string userCode, string userName, string hostName, string ipAddress, string dataBaseName, string locID, string locCode, string locName);
        void Login_Out(string token);
        int TokenLogin(string dataBaseName, string token);
    }

    public interface IRDownLoadFile
    {
        byte[] DataExport_XSD(string hostName, string procName, ArrayList parNames, ArrayList parValues);
    }
}
