/*
 * Plain shapes for the handler's requests and replies: login and company rows, lookup lists, goods
 * groups, reports, saves, sheet lists and details, shop-shift login and cash reconciliation.
 * Login, loginCompany and the goods reply classes (ResGoodsGroupInfo, Color, Size) have no
 * initializers. Every other string property starts as "" or as a fixed text such as "0", "1" or
 * "10", and nested objects start as new instances, so none of them begins as null.
 */
using System.Collections.Generic;

namespace AppWebService.Model
{
    /// <summary>
    /// Nothing here has a default, so any field that is not set stays null.
    /// </summary>
    public class Login
    {
        public string Moblie { get; set; }
        public string password { get; set; }
        public string oldPassword { get; set; }
        public string username { get; set; }
        public string database_name { get; set; }
        public string IPAddress { get; set; }
    }

    public class loginCompany
    {
        public string LocID { get; set; }
        public string LocCode { get; set; }
        public string LocName { get; set; }
        public string ShortName { get; set; }
        public string OrgID { get; set; }
        public string OrgCode { get; set; }
        public string OrgName { get; set; }
        public string StoID { get; set; }
        public string StoCode { get; set; }
        public string StoName { get; set; }
    }

    /// <summary>
    /// 参照列表请求；字符串属性按 "@" + 属性名 替换进模块SQL
    /// </summary>
    public class GetSelectModule
    {
        public string ModuleType { get; set; } = "";
        public string key { get; set; } = "";
        /// <summary>
        /// Here paging is int and starts at 0. GetReportData and GetsheetHisList use strings that
        /// default to "1" and "10". A request that leaves these out carries 0 for both.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
        /// <summary>
        /// The filter ids are text and start empty, so an unset filter is "" and never null.
        /// </summary>
        public string StoID { get; set; } = "";
        public string PosID { get; set; } = "";
        public string BBTID { get; set; } = "";
        public string BrandID { get; set; } = "";
        public string FabricID { get; set; } = "";
        public string RelatedUnitID { get; set; } = "";
        public string SeriesID { get; set; } = "";
    }

    public class reqGoodsGroupInfo
    {
        public string ModuleType { get; set; } = "";
        public string GoodsGroupID { get; set; } = "";
        public string StoID { get; set; } = "";
        public string RelID { get; set; } = "";
        public string CardID { get; set; } = "";
        public string PriceType { get; set; } = "";
    }

    /// <summary>
    /// Reply shape for one goods group. ColorData holds its colours and each Color holds its own
    /// SizeData, so stock reads group, then colour, then size. Arrays that are never set stay null.
    /// </summary>
    public class ResGoodsGroupInfo
    {
        public string GoodsGroupID { get; set; }
        public string GoodsGroupCode { get; set; }
        public string GoodsGroupName { get; set; }
        public string ColorGroupID { get; set; }
        public string FactoryCode { get; set; }
        /// <summary>
        /// Price is text here and in Color, but decimal in Size.
        /// </summary>
        public string Price { get; set; }
        public string MsgName1 { get; set; }
        public string GSizeGID { get; set; }
        public Color[] ColorData { get; set; }
    }

    public class Color
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ColorID { get; set; }
        public string ColorCode { get; set; }
        public string ColorName { get; set; }
        public string HelpCode { get; set; }
        public string Price { get; set; }
        public string Discount { get; set; }
        public string BalPrice { get; set; }
        public string BalQuantity { get; set; }
        public string STPrice { get; set; }
        public string BuyPrice { get; set; }
        public Size[] SizeData { get; set; }
    }

    public class Size
    {
        public int SizeID { get; set; }
        public string SizeCode { get; set; }
        public string SizeName { get; set; }
        public string ShowOrder { get; set; }
        /// <summary>
        /// Quantity and BalQuantity are whole numbers here, while Color keeps BalQuantity as text.
        /// </summary>
        public int Quantity { get; set; }
        public int GCodeID { get; set; }
        public decimal Price { get; set; }
        public int BalQuantity { get; set; }
        public string Discount { get; set; }
    }

    public class GetReportData
    {
        public string ModuleType { get; set; } = "";
        /// <summary>
        /// Paging is text here, so an omitted page stands at "1" with a size of "10".
        /// </summary>
        public string pageIndex { get; set; } = "1";
        public string pageSize { get; set; } = "10";
        /// <summary>
        /// Starts as an empty ReportParaData whose fields are all "", so the conditions are present
        /// until something replaces them.
        /// </summary>
        public ReportParaData ReportParaData { get; set; } = new ReportParaData();
    }

    /// <summary>
    /// 报表条件；属性按 "@" + 属性名 替换进报表SQL
    /// </summary>
    public class ReportParaData
    {
        public string BeginDate { get; set; } = "";
        public string EndDate { get; set; } = "";
        public string RelID { get; set; } = "";
        public string CardID { get; set; } = "";
        public string VCCard { get; set; } = "";
    }

    public class SaveTable
    {
        public string ModuleType { get; set; } = "";
        /// <summary>
        /// Starts as a TableData with every field already set, so a save request always has content
        /// to read.
        /// </summary>
        public TableData TableData { get; set; } = new TableData();
    }

    /// <summary>
    /// 基础资料保存内容；属性按 "@" + 属性名 替换进保存SQL
    /// </summary>
    public class TableData
    {
        public string ID { get; set; } = "";
        public string TeamID { get; set; } = "";
        public string TeamCode { get; set; } = "";
        public string TeamName { get; set; } = "";
        public string PaymentID { get; set; } = "";
        public string Name { get; set; } = "";
        public string LocID { get; set; } = "";
        public string UserID { get; set; } = "";
        public string RelID { get; set; } = "";
        public string RelName { get; set; } = "";
        public string UnitSubTypeID { get; set; } = "";
        public string SubTypeID { get; set; } = "";
        public string SubTypeName { get; set; } = "";
        public string AddressID { get; set; } = "";
        public string AddressName { get; set; } = "";
        public string ContactID { get; set; } = "";
        public string ContactName { get; set; } = "";
        public string PhoneNumber { get; set; } = "";
        public string FinanceTel { get; set; } = "";
        public string OpenBank { get; set; } = "";
        public string Accounts { get; set; } = "";
        public string HelpCode { get; set; } = "";
        public string Remark { get; set; } = "";
        /// <summary>
        /// The flag-like fields IsLocked, IsNegativeStock, IsClosed and IsModify are text that
        /// defaults to "0", not bool.
        /// </summary>
        public string IsLocked { get; set; } = "0";
        public string LockDate { get; set; } = "";
        public string StoID { get; set; } = "";
        public string StoCode { get; set; } = "";
        public string StoName { get; set; } = "";
        public string IsNegativeStock { get; set; } = "0";
        public string PosID { get; set; } = "";
        public string PosCode { get; set; } = "";
        public string PosName { get; set; } = "";
        public string OpenDate { get; set; } = "";
        public string CloseDate { get; set; } = "";
        public string IsClosed { get; set; } = "0";
        public string ParaID { get; set; } = "";
        public string DefaultTag { get; set; } = "";
        public string DefaultValue { get; set; } = "";
        public string IsModify { get; set; } = "0";
    }

    /// <summary>
    /// 单据列表请求；属性按 "@" + 属性名 替换进列表SQL
    /// </summary>
    public class GetsheetHisList
    {
        public string ModuleType { get; set; } = "";
        public string Key { get; set; } = "";
        public string pageIndex { get; set; } = "1";
        public string pageSize { get; set; } = "10";
        /// <summary>
        /// TeamID is the only int here and starts at 0; every other field is text.
        /// </summary>
        public int TeamID { get; set; }
        public string BeginDate { get; set; } = "";
        public string EndDate { get; set; } = "";
        public string SheetCode { get; set; } = "";
        public string StatusID { get; set; } = "";
        public string StoID { get; set; } = "";
        public string RelID { get; set; } = "";
        public string GoodsGroupID { get; set; } = "";
        public string PosID { get; set; } = "";
        public string MakerID { get; set; } = "";
        public string GuideUserID { get; set; } = "";
    }

    public class GetsheetHisDetail
    {
        public string ModuleType { get; set; } = "";
        public string SheetID { get; set; } = "";
        /// <summary>
        /// StatusID is an int here, but text in GetsheetHisList.
        /// </summary>
        public int StatusID { get; set; }
    }

    /// <summary>
    /// 门店班次登录请求
    /// </summary>
    public class LoginPosTeam
    {
        public string PosID { get; set; } = "";
        public string PosCode { get; set; } = "";
        public string PosName { get; set; } = "";
        /// <summary>
        /// StoID alone starts as "0" rather than "", so it holds a number even when unset.
        /// PosLoginUserInfo keeps StoID as an int.
        /// </summary>
        public string StoID { get; set; } = "0";
        public string TeamID { get; set; } = "";
        public string TeamName { get; set; } = "";
        public string WeatherID { get; set; } = "";
        public string WorkDate { get; set; } = "";
        public string PosWorkID { get; set; } = "";
        public string IsNegativeStock { get; set; } = "";
        public string MinDiscount { get; set; } = "";
    }

    /// <summary>
    /// 收银对账
    /// </summary>
    public class CashAcc
    {
        /// <summary>
        /// Both parts start as empty instances, so a CashAcc has a sheet and a detail list, which
        /// may be empty, until they are replaced.
        /// </summary>
        public CashAccSheet SheetData { get; set; } = new CashAccSheet();
        public List<CashAccDetail> DetailData { get; set; } = new List<CashAccDetail>();
    }
}
