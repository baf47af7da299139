/*
 * Builds a one-row label table, turns the row into an image through PrintLabel.GetBarCode, and
 * checks that the bytes are a PNG that ZXing reads as a DataMatrix holding the expected text.
 */
using System.Data;
using System.Drawing;
using System.IO;
using LabelPrinter.Main.Classes;
using Xunit;
using ZXing;

namespace LabelPrinter.Tests
{
    public class PrintLabelTests
    {
        [Fact]
        public void BarCodeIsADataMatrixOfTheLabel()
        {
            DataTable dtbLabel = new DataTable();
            foreach (string strColumn in new[] { "CPN", "FPN", "QTY", "DateCode", "PlantCode", "BoxNo" })
                dtbLabel.Columns.Add(strColumn);
            DataRow drwLabel = dtbLabel.Rows.Add("C-100", "F-200", "50", "2612", "AB1", "123");

            byte[] bytBarCode = PrintLabel.GetBarCode(drwLabel);

            // 0x89 followed by the letters PNG are the first four bytes of the PNG file signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { bytBarCode[0], bytBarCode[1], bytBarCode[2], bytBarCode[3] });
            // Read as printed on a white label: the image has no margin of its own (TopMargin and
            // QuietZoneWidth are 0), and a reader needs a white border round the symbol
            using (Bitmap bmpBarCode = new Bitmap(new MemoryStream(bytBarCode)))
            using (Bitmap bmpLabel = new Bitmap(bmpBarCode.Width + 40, bmpBarCode.Height + 40))
            using (Graphics grpLabel = Graphics.FromImage(bmpLabel))
            {
                grpLabel.Clear(Color.White);
                // Drawing at 20, 20 on a bitmap 40 pixels wider and higher leaves a white border
                // of 20 pixels on every side.
                grpLabel.DrawImage(bmpBarCode, 20, 20, bmpBarCode.Width, bmpBarCode.Height);
                Result objResult = new BarcodeReader().Decode(bmpLabel);
                // Each row value appears behind a prefix, with parts split by a bar: C-100 after
                // P, F-200 after 1P, 50 after Q, 2612 after 9D and after D, and AB1 and 123 run
                // together after 1T.
                Assert.Equal("PC-100|1PF-200|Q50|9D2612|1TAB1123|D2612|D991231", objResult.Text);
                Assert.Equal(BarcodeFormat.DATA_MATRIX, objResult.BarcodeFormat);
            }
        }
    }
}
