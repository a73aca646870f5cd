namespace AppWebService.Comm
{
    /// <summary>
    /// 版本公告（AppUser 库 VersionNotice 表）
    /// </summary>
    public class VersionNotice
    {
        public int id { get; set; }
        public int versionID { get; set; }
        public string notice { get; set; }
        public bool isUsing { get; set; }
    }
}
