// Stand-in for BarcodeLib (not served here): the Code128 bar pattern comes from ZXing.Net and is
// drawn with System.Drawing, with the encoded text under the bars when IncludeLabel is set.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing.OneD;

namespace BarcodeLib
{
    public enum TYPE { CODE128 }

    public enum SaveTypes { JPG, PNG, BMP }

    public class Barcode
    {
        private bool[] bars;
        private string text;
        private Color foreColor;
        private Color backColor;
        private int width;
        private int height;

        public bool IncludeLabel { get; set; }

        public Image Encode(TYPE type, string stringToEncode, Color foreColor, Color backColor, int width, int height)
        {
            this.text = stringToEncode;
            this.bars = new Code128Writer().encode(stringToEncode);
            this.foreColor = foreColor;
            this.backColor = backColor;
            this.width = width;
            this.height = height;
            return Draw();
        }

        public void SaveImage(Stream stream, SaveTypes fileType)
        {
            using (Image image = Draw())
            using (MemoryStream ms = new MemoryStream())
            {
                ImageFormat format = fileType == SaveTypes.PNG ? ImageFormat.Png : fileType == SaveTypes.BMP ? ImageFormat.Bmp : ImageFormat.Jpeg;
                image.Save(ms, format);
                byte[] data = ms.ToArray();
                // libgdiplus writes the JFIF header without a density (units 0), which reads back as
                // 0 dpi; GDI+ writes 96 dpi, and callers size the picture from it.
                if (format == ImageFormat.Jpeg && data.Length > 17 && data[6] == 'J' && data[13] == 0)
                {
                    data[13] = 1; data[14] = 0; data[15] = 96; data[16] = 0; data[17] = 96;
                }
                stream.Write(data, 0, data.Length);
            }
        }

        private Image Draw()
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Brush fore = new SolidBrush(foreColor))
            using (Font font = new Font(FontFamily.GenericMonospace, Math.Max(6, height / 6)))
            {
                g.Clear(backColor);
                int labelHeight = IncludeLabel ? font.Height : 0;
                float module = (float)width / bars.Length;
                for (int i = 0; i < bars.Length; i++)
                    if (bars[i])
                        g.FillRectangle(fore, i * module, 0, module, height - labelHeight);
                if (IncludeLabel)
                {
                    SizeF size = g.MeasureString(text, font);
                    g.DrawString(text, font, fore, (width - size.Width) / 2, height - labelHeight);
                }
            }
            return bitmap;
        }
    }
}
