/*
 * Checks XMLToSQL and DBObject.GenerateSQL by exact strings. A file of two records gives one
 * DBObject per child of the root, in document order; with true, GenerateSQL yields an IF COUNT
 * check with INSERT or else UPDATE, keyed on the fields named in the pk attribute, and with false
 * a plain INSERT. The second test builds a DBObject by hand to pin how each value is written
 * according to its field type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LabelPrinter.Main.Classes;
using Xunit;

namespace LabelPrinter.Tests
{
    public class XMLToSQLTests
    {
        [Fact]
        public void XmlFileGivesUpsertAndInsertStatements()
        {
            string strFile = Path.GetTempFileName();
            File.WriteAllText(strFile,
                "<Labels>" +
                "<Label pk=\"PlantCode,BoxNo\"><PlantCode type=\"System.String\">AB1</PlantCode><BoxNo type=\"System.Decimal\">123</BoxNo><Qty type=\"System.Decimal\">50</Qty></Label>" +
                "<ShipTo pk=\"CustomerCode\"><CustomerCode type=\"System.String\">C1</CustomerCode><Name type=\"System.String\">Acme</Name></ShipTo>" +
                "</Labels>");
            XMLToSQL objXML = new XMLToSQL(strFile);

            // Two is the count of the root's children, Label and ShipTo, not of their fields.
            Assert.Equal(2, objXML.GetGrandTotalElementsToParse());
            List<DBObject> lstObjects = objXML.GetXMLListToDBObject();

            Assert.Equal(new[] { "Label", "ShipTo" }, lstObjects.ConvertAll(o => o.Table));
            // PlantCode is System.String, so AB1 is quoted, while BoxNo and Qty are System.Decimal
            // and go bare; only the pk fields PlantCode and BoxNo enter the WHERE clause, while
            // SET lists all three.
            Assert.Equal("IF (SELECT COUNT(*) FROM Label WHERE 1=1 AND PlantCode='AB1' AND BoxNo=123)=0 INSERT INTO Label(PlantCode,BoxNo,Qty) VALUES ('AB1',123,50)" +
                " ELSE UPDATE Label SET PlantCode='AB1',BoxNo=123,Qty=50 WHERE 1=1 AND PlantCode='AB1' AND BoxNo=123", lstObjects[0].GenerateSQL(true));
            Assert.Equal("INSERT INTO ShipTo(CustomerCode,Name) VALUES ('C1','Acme')", lstObjects[1].GenerateSQL(false));
        }

        [Fact]
        public void ValuesFollowTheirFieldTypes()
        {
            // Fields maps each column to its type name and Values the same column to its text.
            DBObject objRecord = new DBObject
            {
                Table = "Label",
                PrimaryKey = "",
                Fields = new Dictionary<string, string> { { "FPN", "System.String" }, { "Weight", "System.Decimal" } },
                Values = new Dictionary<string, string> { { "FPN", "O'Neil" }, { "Weight", " " } }
            };

            // An empty key compares every field; an empty number is NULL; a quote is doubled
            Assert.Equal("IF (SELECT COUNT(*) FROM Label WHERE 1=1 AND FPN='O''Neil' AND Weight IS NULL)=0 INSERT INTO Label(FPN,Weight) VALUES ('O''Neil',NULL)" +
                " ELSE UPDATE Label SET FPN='O''Neil',Weight=NULL WHERE 1=1 AND FPN='O''Neil' AND Weight IS NULL", objRecord.GenerateSQL(true));

            objRecord.Values["Weight"] = "1;DROP TABLE Label";
            // A System.Decimal value that does not parse as a number throws FormatException
            // instead of ending up in the statement.
            Assert.Throws<FormatException>(() => objRecord.GenerateSQL(false));

            // A number of another type is written bare, a boolean or any other type quoted
            objRecord.Fields = new Dictionary<string, string> { { "Qty", "System.Int64" }, { "Sel", "System.Boolean" } };
            // PrimaryKey is still empty, so both new fields go into the WHERE clause.
            objRecord.Values = new Dictionary<string, string> { { "Qty", "50" }, { "Sel", "true" } };
            Assert.Equal("IF (SELECT COUNT(*) FROM Label WHERE 1=1 AND Qty=50 AND Sel='true')=0 INSERT INTO Label(Qty,Sel) VALUES (50,'true')" +
                " ELSE UPDATE Label SET Qty=50,Sel='true' WHERE 1=1 AND Qty=50 AND Sel='true'", objRecord.GenerateSQL(true));
        }
    }
}
