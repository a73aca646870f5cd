/*
 * Renders text as a QR code or a Code 128 barcode with ZXing's BarcodeWriter and returns the image
 * as PNG bytes. Both public methods share Generate and differ only in the format they pass.
 */
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace AppWebService.Comm
{
    public class QRCodeGenerator
    {
        /// <summary>
        /// 二维码 PNG
        /// </summary>
        public static byte[] GenerateQRBytes(string data, int width, int height)
        {
            return Generate(BarcodeFormat.QR_CODE, data, width, height);
        }

        /// <summary>
        /// Code128 条形码 PNG
        /// </summary>
        public static byte[] GenerateCode128Bytes(string data, int width, int height)
        {
            return Generate(BarcodeFormat.CODE_128, data, width, height);
        }

        private static byte[] Generate(BarcodeFormat format, string data, int width, int height)
        {
            var writer = new BarcodeWriter
            {
                Format = format,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 1 }
            };
            // The bitmap and the stream are disposed once ToArray has copied the PNG bytes out.
            using (var bitmap = writer.Write(data))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
