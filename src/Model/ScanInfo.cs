using System.Collections.Generic;

namespace AppWebService.Model
{
    public class ScanInfo
    {
        public string BarCode { get; set; }             //  Y条码编号
        /// <summary>
        /// Num is the only numeric field. The paging fields and the GCodeInfo quantity are strings
        /// and must be parsed before use.
        /// </summary>
        public int Num { get; set; }                      //  Y  数量
        public string ModuleType { get; set; }        //  N  模式编号
        public string StoID { get; set; }           //  N 门店
        public string RangeID { get; set; }           //  N 供应商
        public string SheetType { get; set; }           //  N 单据类型
        public string Remark { get; set; }           //  N 备注
        public string PageIndex { get; set; }           //  N 第几页
        public string PageSize { get; set; }           //  N 每页大小
        /// <summary>
        /// The lists are null unless they are sent, since they have no initializer.
        /// </summary>
        public List<RangeInfo> RangeData { get; set; }     //  N  所有多个供应商的数组
        public List<GCodeInfo> GCodeData { get; set; }     //  N  所有多款式的数组
    }
    public class RangeInfo
    {
        public string TypeID { get; set; }        //  Y
    }
    public class GCodeInfo
    {
        public string GCodeID { get; set; }        //  Y 款式编号
        /// <summary>
        /// The quantity is a string here, while ScanInfo.Num is an int.
        /// </summary>
        public string Num { get; set; }        //  Y 款式数量
    }
}
