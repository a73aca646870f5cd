/*
 * Defines plain data carriers and a menu data-contract hierarchy, with no behaviour beyond storing
 * values. The carriers cover cash-account sheets and their detail rows, scan parameters, a
 * parameter set of codes and snake_case ids, and report-call parameters. Every property reads and
 * writes its own backing field or auto-property, so values pass through unchanged. The menu types
 * nest: ResAPP holds ResAppModel groups, and each group holds Resdata entries that may be any of
 * five subclasses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AppWebService.Model
{
    /// <summary>
    /// 现金账模型
    /// </summary>
    public class CashAccSheet
    {
        /// <summary>
        /// Ids start at 0, so a freshly constructed sheet has SheetID 0, and nothing in the class
        /// tells an unset id from a real zero.
        /// </summary>
        private int sheetID = 0;
        public int SheetID
        {
            get { return sheetID; }
            set { sheetID = value; }
        }
        private int showOrder = 0;
        public int ShowOrder
        {
            get { return showOrder; }
            set { showOrder = value; }
        }
        private decimal oKAmount = 0m;
        public decimal OKAmount
        {
            get { return oKAmount; }
            set { oKAmount = value; }
        }
        private decimal accAmount = 0m;
        public decimal AccAmount
        {
            get { return accAmount; }
            set { accAmount = value; }
        }
        /// <summary>
        /// DiffAmount is stored, not computed, so setting OKAmount or AccAmount never updates it,
        /// and a caller that changes either amount must set the difference itself.
        /// </summary>
        private decimal diffAmount = 0m;
        public decimal DiffAmount
        {
            get { return diffAmount; }
            set { diffAmount = value; }
        }
        /// <summary>
        /// IsSaveAmount is an int flag starting at 0, while IsAcc below is a string starting at
        /// "0", so a caller comparing the two must convert one side.
        /// </summary>
        private int isSaveAmount = 0;
        public int IsSaveAmount
        {
            get { return isSaveAmount; }
            set { isSaveAmount = value; }
        }
        private int teamID = 0;
        public int TeamID
        {
            get { return teamID; }
            set { teamID = value; }
        }
        private string isAcc = "0";
        public string IsAcc
        {
            get { return isAcc; }
            set { isAcc = value; }
        }
        /// <summary>
        /// The default is taken when the object is constructed, from local time, formatted with the
        /// current culture's calendar. It is therefore a ten-character year-month-day string only
        /// where that calendar is Gregorian.
        /// </summary>
        private string sheetDate = DateTime.Now.ToString("yyyy-MM-dd");
        public string SheetDate
        {
            get { return sheetDate; }
            set { sheetDate = value; }
        }
    }
    /// <summary>
    /// Shares the SheetID field name with CashAccSheet, but nothing in either class links a detail
    /// to a sheet. As with the sheet, DiffAmount here is not derived from OKAmount and AccAmount.
    /// </summary>
    public class CashAccDetail
    {
        private int sheetID = 0;
        public int SheetID
        {
            get { return sheetID; }
            set { sheetID = value; }
        }
        private int detailID = 0;
        public int DetailID
        {
            get { return detailID; }
            set { detailID = value; }
        }
        private int paymentID = 0;
        public int PaymentID
        {
            get { return paymentID; }
            set { paymentID = value; }
        }
        private decimal oKAmount = 0m;
        public decimal OKAmount
        {
            get { return oKAmount; }
            set { oKAmount = value; }
        }
        private decimal accAmount = 0m;
        public decimal AccAmount
        {
            get { return accAmount; }
            set { accAmount = value; }
        }
        private decimal diffAmount = 0m;
        public decimal DiffAmount
        {
            get { return diffAmount; }
            set { diffAmount = value; }
        }
        private int showOrder = 0;
        public int ShowOrder
        {
            get { return showOrder; }
            set { showOrder = value; }
        }
    }
    /// <summary>
    /// Every field is a string, including the id-like ones, so any text is accepted. Empty string
    /// is the default for all but CardID and PriceType.
    /// </summary>
    public class ScanParas
    {
        private string moduleType = "";
        public string ModuleType
        {
            get { return moduleType; }
            set { moduleType = value; }
        }
        private string barCode = "";
        public string BarCode
        {
            get { return barCode; }
            set { barCode = value; }
        }
        private string stoID = "";
        public string StoID
        {
            get { return stoID; }
            set { stoID = value; }
        }
        private string relID = "";
        public string RelID
        {
            get { return relID; }
            set { relID = value; }
        }
        private string cardID = "0";
        public string CardID
        {
            get { return cardID; }
            set { cardID = value; }
        }
        /// <summary>
        /// Starts as the literal "PresetPrice1" rather than empty, so an unset object already names
        /// a price type.
        /// </summary>
        private string priceType = "PresetPrice1";
        public string PriceType
        {
            get { return priceType; }
            set { priceType = value; }
        }
    }

    public class DouyinParam
    {
        /// <summary>
        /// All five fields default to empty strings, so a new instance never returns null until a
        /// caller assigns one.
        /// </summary>
        private string quanCode = "";
        public string QuanCode
        {
            get { return quanCode; }
            set { quanCode = value; }
        }
        private string accountID = "";
        public string AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }
        /// <summary>
        /// The last three properties keep lower-case snake_case names, while QuanCode and AccountID
        /// are PascalCase. A name-based serializer writes each name exactly as declared.
        /// </summary>
        private string _poi_id = "";
        public string poi_id
        {
            get { return _poi_id; }
            set { _poi_id = value; }
        }
        private string _certificate_id = "";
        public string certificate_id
        {
            get { return _certificate_id; }
            set { _certificate_id = value; }
        }
        private string _verify_id = "";
        public string verify_id
        {
            get { return _verify_id; }
            set { _verify_id = value; }
        }
    }

    /// <summary>
    /// All three properties default to null. The two arrays are separate, and nothing checks that
    /// ParName and ParValue have the same length or matching order.
    /// </summary>
    public class ReportParam
    {
        
        public string ProcName { get; set; }
        public string[] ParName { get; set; }
        public string[] ParValue { get; set; }
    }
    #region APPMenuJosn 
    /// <summary>
    /// With the DataContract attribute, only members marked DataMember take part in serialization.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ResAPP
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<ResAppModel> Data { get; set; }
    }
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ResAppModel
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeID { get; set; }
        /// <summary>
        /// Slots typed as Resdata can hold any subclass listed in Resdata's KnownType attributes.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Resdata[] Data { get; set; }


    }
    /// <summary>
    /// The KnownType attributes let a data-contract serializer write and read ResQuick, ResCommon,
    /// ResTopNav, Custom_Module and ResBottom_nav objects where a Resdata is declared. A new
    /// subclass needs its own attribute here, or it is rejected in those slots.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    [KnownType(typeof(ResQuick))]
    [KnownType(typeof(ResCommon))]
    [KnownType(typeof(ResTopNav))]
    [KnownType(typeof(Custom_Module))]
    [KnownType(typeof(ResBottom_nav))]
    public class Resdata
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FuncName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeCode { get; set; }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class ResQuick : Resdata

    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Img { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FuncCode { get; set; }
    }
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ResCommon : Resdata
    {
        /// <summary>
        /// This TypeID hides the inherited Resdata.TypeID, so code holding the object as Resdata
        /// reads a different property from code holding it as ResCommon.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FuncCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ShowOrder { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Enabled { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Img { get; set; }
    }
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ResTopNav : Resdata
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Img { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FuncCode { get; set; }
    }
    [System.Runtime.Serialization.DataContractAttribute()]
    public class Custom_Module : Resdata
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FuncCode { get; set; }
    }
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ResBottom_nav : Resdata
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FuncCode { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Img { get; set; }

        /// <summary>
        /// Only ResBottom_nav carries this second image field beside Img.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Img_After { get; set; }

    }

    #endregion
}
