/*
 * Holds a logged-in user's session state: who they are, the database and server they use, their
 * token, the company and storage they chose, and the shop-shift details once a shift is opened.
 * userInfo pairs a User with a DateTime. EnumLogin holds the outcomes -1, 0 and 1, and SheetType
 * holds numbered sheet kinds.
 */
using System;
using System.Data;

namespace AppWebService.Model
{
    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class User
    {
        public string UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public bool IsSys { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string DataBaseName { get; set; }
        public string ServerIP { get; set; }
        public string Moblie { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// "-1" until set_company chooses a company; the gate in ProcessRequest refuses every other action until then.
        /// </summary>
        public string LocationID { get; set; } = "-1";
        public string LocationCode { get; set; }
        public string LocationName { get; set; }
        public string LocationShortName { get; set; }
        public string OrganizationID { get; set; }
        public string OrganizationCode { get; set; }
        public string OrganizationName { get; set; }
        /// <summary>
        /// A bool, unlike the text ids beside it.
        /// </summary>
        public bool OrganizationType { get; set; }
        public bool IsHeadOffice { get; set; }
        public string StorageID { get; set; }
        public string StorageCode { get; set; }
        public string StorageName { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until a shop-shift login fills it.
        /// </summary>
        public PosLoginUserInfo PosLoginUser { get; set; }
    }

    /// <summary>
    /// 在线用户及其最后访问时间
    /// </summary>
    public class userInfo
    {
        public DateTime CreateDate { get; set; }
        public User userData { get; set; }
    }

    public class Enums
    {
        public enum EnumLogin
        {
            非法登录 = -1,
            未登录或已掉线 = 0,
            登录成功 = 1
        }
    }

    /// <summary>
    /// 单据类型编号
    /// </summary>
    public enum SheetType
    {
        /// <summary>
        /// The value equals the number in the name, so casting to int gives 50010.
        /// </summary>
        PosSheetSave50010 = 50010
    }

    /// <summary>
    /// 门店班次登录用户信息
    /// </summary>
    public class PosLoginUserInfo
    {
        public DateTime NowDate { get; set; }
        public string PosID { get; set; }
        public string PosCode { get; set; }
        public string PosName { get; set; }
        /// <summary>
        /// An int here, while LoginPosTeam carries StoID as text that defaults to "0".
        /// </summary>
        public int StoID { get; set; }
        public string StoCode { get; set; }
        public string StoName { get; set; }
        public string TeamID { get; set; }
        public string TeamName { get; set; }
        public string WeatherID { get; set; }
        public string PosWorkID { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until set.
        /// </summary>
        public DataSet DS { get; set; }
    }
}
