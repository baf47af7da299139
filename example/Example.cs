using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using LabelPrinter.Main.Classes;

class Example
{
    static void Main()
    {
        // XML file to SQL: the first attribute of a table holds its key, of a field its type
        File.WriteAllText("labels.xml", "<Labels><Label pk=\"PlantCode,BoxNo\"><PlantCode type=\"System.String\">AB1</PlantCode>" +
            "<BoxNo type=\"System.Decimal\">123</BoxNo><Qty type=\"System.Decimal\">50</Qty></Label></Labels>");
        foreach (DBObject objRecord in new XMLToSQL("labels.xml").GetXMLListToDBObject())
            Console.WriteLine(objRecord.GenerateSQL(true));

        // DataMatrix barcode of a label row, as a PNG file
        DataTable dtbLabel = new DataTable();
        foreach (string strColumn in new[] { "CPN", "FPN", "QTY", "DateCode", "PlantCode", "BoxNo" })
            dtbLabel.Columns.Add(strColumn);
        File.WriteAllBytes("label.png", PrintLabel.GetBarCode(dtbLabel.Rows.Add("C-100", "F-200", "50", "2612", "AB1", "123")));
        Console.WriteLine("label.png written");

        // Label search through the stored procedure Label_Search; on an error its message is shown
        // and the table is empty
        DataTable dtbLabels = PrintLabel.Search(new Dictionary<string, string> { { "@vchPlantCode", "AB1" }, { "@numBoxNo", "123" } });
        Console.WriteLine(dtbLabels.Rows.Count + " labels found");
    }
}
