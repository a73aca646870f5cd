using System;
using System.Web;

namespace AppWebService.Model
{
    /// <summary>
    /// Selects which operation an app request performs. Every member has an explicit number, so the
    /// integer is what identifies an operation; changing or reusing a value makes requests that
    /// send that number run a different operation.
    /// </summary>
    public enum SelectPopupType
    {
        CustomList = 0,
        CustomDetail = 1,
        CustomSave = 2,
        CustomDel = 3,
        UnitSubTypeList = 4,
        UnitSubTypeSave = 5,
        UnitSubTypeDel = 6,
        RelatedUnitList = 7,
        RelatedUnitDetail = 8,
        RelatedUnitSave = 9,
        RelatedUnitDel = 10,
        RelList = 11,
        BrandList = 12,
        BrandSave = 13,
        BrandDel = 14,
        BBTList = 15,
        BBTSave = 16,
        BBTDel = 17,
        BMTList = 18,
        BMTSave = 19,
        BMTDel = 20,
        BSTList = 21,
        BSTSave = 22,
        BSTDel = 23,
        SeriesList = 24,
        SeriesSave = 25,
        SeriesDel = 26,
        FabricList = 27,
        FabricSave = 28,
        FabricDel = 29,
        DecadeList = 30,
        DecadeSave = 31,
        DecadeDel = 32,
        SeasonList = 33,
        SeasonSave = 34,
        SeasonDel = 35,
        StoList = 36,
        StoSave = 37,
        StoDel = 38,
        StoLocList = 39,
        StoLocSave = 40,
        StoLocDel = 41,
        StoUserList = 42,
        StoUserSave = 43,
        StoUserDel = 44,
        PosList = 45,
        PosSave = 46,
        PosDel = 47,
        PosStoList = 48,
        PosStoSave = 49,
        /// <summary>
        /// There is no PosParList or PosParDel; the point-of-sale group breaks the List, Save, Del
        /// pattern here and in PosStoList and PosStoSave.
        /// </summary>
        PosParSave = 50,
        PosTeamList = 51,
        PosTeamSave = 52,
        PosTeamDel = 53,
        PosPaymentList = 54,
        PosPaymentSave = 55,
        PosPaymentDel = 56,
        PosUserGuideList = 57,
        PosUserGuideSave = 58,
        PosUserGuideDel = 59,
        PosRegionList = 60,
        PosRegionSave = 61,
        PosRegionDel = 62,
        CashAccList = 63,
        CashAccDetail = 64,
        CashAccSave = 65,
        GetGroupNamebyCode = 66,
        GoodsGroupPara = 67,
        PosSheetPosList = 68,
        SaleGuideList = 69,
        PosSheetTeamList = 70,
        PosGuideList = 71,
        PosUserPara = 72,
        VipInfoPara = 73,
        VC_ValueInfoPara = 74,
        /// <summary>
        /// These members name a search option, a value kind and a sort field rather than an
        /// operation on one kind of record.
        /// </summary>
        SearchType = 75,
        ValueType = 76,
        OrderByFile = 77,
        /// <summary>
        /// Report queries occupy 78 to 90; they read data and never save it.
        /// </summary>
        AppStockDetailReport = 78,
        AppSaleBalpriceReport = 79,
        AppSaleDetailReport = 80,
        AppPosBalpriceReport = 81,
        AppPosSheetDetailReport = 82,
        AppPayTransferReport = 83,
        AppRecTransferReport = 84,
        RelInfoReport = 85,
        CustomerInfoReport = 86,
        VIPInfoReport = 87,
        VIPDetailReport = 88,
        VCInfoReport = 89,
        VCDetailReport = 90,
        SaleSendSizeList = 91,
        SaleSendSizeDetail = 92,
        SaleReturnSizeList = 93,
        SaleReturnSizeDetail = 94,
        PosSheetList = 95,
        PosSheetDetail = 96,
        BuyReceivesizeList = 97,
        BuyReceivesizeDetail = 98,
        BuyReturnSizeList = 99,
        BuyReturnSizeDetail = 100,
        /// <summary>
        /// The save operations for scanned documents start here, after all list and detail numbers.
        /// New members go after the highest value, not beside related ones, so existing numbers
        /// stay fixed.
        /// </summary>
        SaleSendSizeSave = 101,
        SaleReturnSizeSave = 102,
        PosSheetSave = 103,
        PosWorkSave = 104,
        BuyReceiveSizeSave = 105,
        BuyReturnSizeSave = 106,
        PriceTypeList = 107,
        GoodsGroupList = 108,
        WeatherList = 109,
        PaymentList = 110,
        GoodsGroupDetail = 111,
        PosGoodsGroupDetail = 112,
        GoodsGroupScan = 113,
        SaleGoodsGroupScan = 114,
        RangeList = 115,
        RelAccTypeList = 116,
        GoodsGroupInfoScan = 117,
        BuyGoodsGroupDetail = 118,
    }
}
