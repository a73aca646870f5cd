/*
 * Holds a business sheet as one header record, detail rows and payment rows, all as string
 * properties with preset defaults. Sheet groups one SheetInfo with DetailInfo and PaymentInfo
 * lists. The classes parse and validate nothing, so numeric-looking fields accept any text, and a
 * caller needing numbers must convert them. Defaults are mostly "0" or empty, with exceptions such
 * as "-1" ids and "100" discounts, so a new object is already populated rather than null.
 */
using System;
using System.Collections.Generic;

namespace AppWebService.Model
{
    /// <summary>
    /// SheetData, DetailData and PaymentData start as null, so a caller must assign them before
    /// reading. ModuleType starts as an empty string.
    /// </summary>
    public class Sheet
    {
        public SheetInfo SheetData { get; set; }
        public List<DetailInfo> DetailData { get; set; }
        public List<PaymentInfo> PaymentData { get; set; }
        public string ModuleType { get; set; } = "";
    }
    public class SheetInfo
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string SheetID { get; set; } = "0";
        public string SheetCode { get; set; } = "";
        /// <summary>
        /// SheetDate and PeriodDate each read DateTime.Now separately. An object built exactly
        /// across local midnight can therefore get two different days.
        /// </summary>
        public string SheetDate { get; set; } = DateTime.Now.ToString("yyyy-MM-dd");
        public string PeriodDate { get; set; } = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// MakerID, AuditorID and CardID default to "-1", unlike the other ids, which default to
        /// "0".
        /// </summary>
        public string MakerID { get; set; } = "-1";
        public string AuditorID { get; set; } = "-1";
        public string PosID { get; set; } = "0";
        public string TeamID { get; set; } = "0";
        public string WeatherID { get; set; } = "0";
        public string CardID { get; set; } = "-1";
        public string SaleModelD { get; set; } = "1";
        public string IsAcc { get; set; } = "0";
        public string DiscAmount { get; set; } = "0";
        public string RemoveCoin { get; set; } = "0";
        public string PayAmount { get; set; } = "0";
        public string ChangeAmount { get; set; } = "0";
        public string NoChangeAmount { get; set; } = "0";
        public string CurrencyAmount { get; set; } = "0";
        public string PointsSum { get; set; } = "0";
        public string PosWorkID { get; set; } = "0";
        public string PrintCount { get; set; } = "0";
        public string SheetLocID { get; set; } = "1";

        /// <summary>
        /// 确认状态
        /// </summary>
        public string StatusID { get; set; } = "0";
        public string LogisticsStatusID { get; set; } = "0";
        public string RelID { get; set; } = "0";
        public string AddressName { get; set; } = "";
        public string ContactName { get; set; } = "";
        public string StoID { get; set; } = "0";
        public string PriceTypeID { get; set; } = "42";
        public string RelAccTypeID { get; set; } = "";
        public string GradeName { get; set; } = "";
        public string SaleTypeID { get; set; } = "2";
        public string BankAccName { get; set; } = "";
        public string ThisRecMoney { get; set; } = "0";
        public string ReduMoney { get; set; } = "0";
        public string OtherCost { get; set; } = "0";
        public string Quantity { get; set; } = "0";
        /// <summary>
        /// Amount is not derived from Quantity or from the detail rows. Each value holds only what
        /// a caller assigns.
        /// </summary>
        public string Amount { get; set; } = "0";
        public string Remark { get; set; } = "";
        public string IsConfirm { get; set; } = "0";
        public string IsComplete { get; set; } = "0";
        public string GuideUserID { get; set; } = "0";
        public string RelTypeID { get; set; } = "1";
    }
    public class DetailInfo
    {
        public string SheetID { get; set; } = "0";
        public string DetailID { get; set; } = "0";
        public string GCodeID { get; set; } = "0";
        public string BusiTypeId { get; set; } = "1";
        public string RefPrice { get; set; } = "0";
        public string RelID { get; set; } = "0";
        /// <summary>
        /// BuyDiscount and Discount start at "100", not "0", so an untouched row carries that value
        /// into any computation that reads it.
        /// </summary>
        public string BuyDiscount { get; set; } = "100";
        public string CostPrice { get; set; } = "0";
        public string Amount { get; set; } = "0";
        public string GuideUserID { get; set; } = "0";
        public string GuideUserName { get; set; } = "";
        public string BalCostPrice { get; set; } = "0";
        public string BalCostQuantity { get; set; } = "0";
        public string BalCostAmount { get; set; } = "0";
        public string GoodsGroupID { get; set; } = "0";
        public string ColorID { get; set; } = "0";
        public string SizeGroupID { get; set; } = "0";
        /// <summary>
        /// Twenty fields, F1 through F20, each default to "0" and are kept as strings like the
        /// rest.
        /// </summary>
        public string F1 { get; set; } = "0";
        public string F2 { get; set; } = "0";
        public string F3 { get; set; } = "0";
        public string F4 { get; set; } = "0";
        public string F5 { get; set; } = "0";
        public string F6 { get; set; } = "0";
        public string F7 { get; set; } = "0";
        public string F8 { get; set; } = "0";
        public string F9 { get; set; } = "0";
        public string F10 { get; set; } = "0";
        public string F11 { get; set; } = "0";
        public string F12 { get; set; } = "0";
        public string F13 { get; set; } = "0";
        public string F14 { get; set; } = "0";
        public string F15 { get; set; } = "0";
        public string F16 { get; set; } = "0";
        public string F17 { get; set; } = "0";
        public string F18 { get; set; } = "0";
        public string F19 { get; set; } = "0";
        public string F20 { get; set; } = "0";
        public string Quantity { get; set; } = "0";
        public string Price { get; set; } = "0";
        public string Discount { get; set; } = "100";
        public string DiscountPrice { get; set; } = "0";
        public string Points { get; set; } = "0";
        public string DiscountAmount { get; set; } = "0";
        /// <summary>
        /// ShowOrder is text, so sorting it as a string puts "10" before "9". Convert it to a
        /// number first if numeric order is needed.
        /// </summary>
        public string ShowOrder { get; set; } = "0";
        public string BalPrice { get; set; } = "0";
        public string BalQuantity { get; set; } = "0";
        public string BuyPrice { get; set; } = "0";
        public string Remark { get; set; } = "";
    }
    /// <summary>
    /// Each payment row carries its own SheetID and DetailID strings, and nothing checks them
    /// against the header or the detail rows.
    /// </summary>
    public class PaymentInfo
    {
        public string SheetID { get; set; } = "0";
        public string DetailID { get; set; } = "0";
        public string PaymentID { get; set; } = "0";
        public string PayAmount { get; set; } = "0";
        public string ChangeAmount { get; set; } = "0";
        public string NoChangeAmount { get; set; } = "0";
        public string CurrencyAmount { get; set; } = "0";
        public string ShowOrder { get; set; } = "0";
        public string PaymentType { get; set; } = "0";
        public string Points { get; set; } = "0";
        /// <summary>
        /// VCSerialNum defaults to empty, while Param1 and Param2 default to "0".
        /// </summary>
        public string VCSerialNum { get; set; } = "";
        public string Param1 { get; set; } = "0";
        public string Param2 { get; set; } = "0";
    }

}
