/*
 * Plain classes that carry the app's sheet lists and function menus, with no data-contract
 * attributes and no logic. ResSheetList holds ResSheet groups of SRData entries. ResMoreFunc pairs
 * a TopFuncList list with FuncDetail groups, which reuse TopFuncList's name and id and add
 * FuncInfo entries. All list properties start as null.
 */
using System.Collections.Generic;

namespace AppWebService.Model
{
    public class ResSheetList
    {
        public List<ResSheet> Sheet { get; set; }

    }
    public class ResSheet
    {
        public string FuncName { get; set; }
        public int FuncID { get; set; }
        public List<SRData> Data { get; set; }
    }
    public class SRData
    {
        public string FuncCode { get; set; }
        public string FuncName { get; set; }
        public string Img { get; set; }
        public string TypeCode { get; set; }
    }
    public class ResMoreFunc
    {
        public List<TopFuncList> TopFuncList { get; set; }
        public List<FuncDetail> FuncDetail { get; set; }
    }
    public class TopFuncList
    {
        public string FuncName { get; set; }
        public int FuncID { get; set; }
    }
    public class FuncDetail : TopFuncList
    {
        public List<FuncInfo> FuncInfo { get; set; }
    }
    public class FuncInfo
    {
        public int FuncID { get; set; }
        public string FuncName { get; set; }
        public string FuncCode { get; set; }
        public bool Quick_Entry { get; set; }
        public bool Common { get; set; }
        public string Img { get; set; }
        public string SheetOrReport { get; set; }
    }
    /// <summary>
    /// Carries the same FuncID, two flags and SheetOrReport as FuncInfo, without its name, code or
    /// image.
    /// </summary>
    public class setCommonOrQuick
    {
        public int FuncID { get; set; }
        public bool Quick_Entry { get; set; }
        public bool Common { get; set; }
        public string SheetOrReport { get; set; }
    }
}
