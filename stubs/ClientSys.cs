// Stand-in for the ERP client library's ClientSys.User: the static session values the code reads.
using RemotingUtility;

namespace ClientSys
{
    public static class User
    {
        public static IRemotingFactory RemotingFactory;
        public static string UserID;
        public static string UserCode;
        public static string LocationID;
        public static string LocationCode;
        public static string HostName;
        public static bool IsSys;
    }
}
