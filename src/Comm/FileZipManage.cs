/*
 * Extracts a zip archive with SharpZipLib's FastZip into the archive's own folder; the null filter
 * takes every entry.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace AppWebService.Comm
{
    public class FileZipManage
    {
        /// <summary>
        /// 解压到压缩文件所在目录
        /// </summary>
        public static void UnZipFile(string zipFile)
        {
            new FastZip().ExtractZip(zipFile, Path.GetDirectoryName(zipFile), null);
        }
    }
}
