// Replacement for the barcode control Neodynamic.WinControls.BarcodeProfessional, which no registry
// serves: only what PrintLabel.GetBarCode calls. The symbol is encoded by the NuGet package ZXing.Net.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace Neodynamic.WinControls.BarcodeProfessional
{
    public enum Symbology
    {
        DataMatrix
    }

    public class BarcodeProfessional
    {
        // Pixels of one module of the symbol, and of one inch of margin
        private const int MODULE_SIZE = 4;
        private const int DPI = 96;

        public Symbology Symbology { get; set; }

        /// <summary>Inches above the symbol.</summary>
        public double TopMargin { get; set; }

        /// <summary>Inches on each side of the symbol and under the code's text.</summary>
        public double QuietZoneWidth { get; set; }

        /// <summary>Draws Code as text under the symbol.</summary>
        public bool DisplayCode { get; set; }

        public string Code { get; set; }

        public byte[] GetBarcodeImage(ImageFormat imgFormat)
        {
            BarcodeWriter objWriter = new BarcodeWriter();
            objWriter.Format = BarcodeFormat.DATA_MATRIX;
            objWriter.Options = new EncodingOptions { Margin = 0 };
            BitMatrix objMatrix = objWriter.Encode(Code);

            int intTop = (int)Math.Round(TopMargin * DPI);
            int intQuietZone = (int)Math.Round(QuietZoneWidth * DPI);
            int intWidth = objMatrix.Width * MODULE_SIZE;
            int intHeight = objMatrix.Height * MODULE_SIZE;

            using (Font fntCode = new Font(FontFamily.GenericSansSerif, 8))
            using (Bitmap bmpMeasure = new Bitmap(1, 1))
            using (Graphics grpMeasure = Graphics.FromImage(bmpMeasure))
            {
                SizeF szeText = DisplayCode ? grpMeasure.MeasureString(Code, fntCode) : SizeF.Empty;
                int intImageWidth = Math.Max(intWidth, (int)Math.Ceiling(szeText.Width)) + 2 * intQuietZone;
                int intImageHeight = intTop + intHeight + (int)Math.Ceiling(szeText.Height) + intQuietZone;
                int intLeft = (intImageWidth - intWidth) / 2;

                using (Bitmap bmpBarcode = new Bitmap(intImageWidth, intImageHeight))
                using (Graphics grpBarcode = Graphics.FromImage(bmpBarcode))
                using (MemoryStream stmImage = new MemoryStream())
                {
                    grpBarcode.Clear(Color.White);

                    for (int y = 0; y < objMatrix.Height; y++)
                        for (int x = 0; x < objMatrix.Width; x++)
                            if (objMatrix[x, y])
                                grpBarcode.FillRectangle(Brushes.Black, intLeft + x * MODULE_SIZE, intTop + y * MODULE_SIZE, MODULE_SIZE, MODULE_SIZE);

                    if (DisplayCode)
                        grpBarcode.DrawString(Code, fntCode, Brushes.Black, (intImageWidth - szeText.Width) / 2, intTop + intHeight);

                    bmpBarcode.Save(stmImage, imgFormat);
                    return stmImage.ToArray();
                }
            }
        }
    }
}
