/*
 * Turns one table row, described by a table name, a field-to-type-name map and a field-to-value
 * map, into T-SQL text. GenerateSQL is the only public entry point. It builds a WHERE condition
 * from the key fields, or from every field when PrimaryKey is empty. It then joins that condition
 * with an INSERT column/value list and, if requested, an UPDATE SET list. Every piece formats
 * values by the same rule: string and DateTime values and unknown types are single-quoted with
 * embedded quotes doubled, and numeric types are checked by NumericLiteral. Fields and Values must
 * share the same keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LabelPrinter.Main.Classes
{
    /// <summary>
    /// Database representation. 
    /// </summary>
    public class DBObject
    {
        private string _Table;
        private string _PrimaryKey;
        private Dictionary<string, string> _Fields;
        private Dictionary<string, string> _Values;
        /// <summary>
        /// Type names matched exactly against the Fields values; a field whose type is listed here
        /// is written unquoted, and an empty value for it becomes NULL.
        /// </summary>
        private static readonly string[] _NumericTypes = { "System.Decimal", "System.Int32", "System.Float", "System.Double", "System.Single", "System.Int16", "System.Int64", "System.Byte" };

        public string Table
        {
            get { return _Table; }
            set { _Table = value; }
        }

        public string PrimaryKey
        {
            get { return _PrimaryKey; }
            set { _PrimaryKey = value; }
        }

        public Dictionary<string, string> Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }

        public Dictionary<string, string> Values
        {
            get { return _Values; }
            set { _Values = value; }
        }

        /// <summary>
        /// Returns the input unchanged if it parses as a decimal, or as a finite double, under the
        /// invariant culture with NumberStyles.Float (sign, decimal point and exponent, no
        /// thousands separators). For example, "1.5e3" and "1e30" pass, while "1,5", "NaN" and
        /// "Infinity" throw FormatException.
        /// </summary>
        private static string NumericLiteral(string value)
        {
            decimal decimalValue;
            double doubleValue;

            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimalValue)
                || (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValue)
                    && !double.IsNaN(doubleValue) && !double.IsInfinity(doubleValue)))
                return value;

            throw new FormatException("Invalid numeric value: " + value);
        }

        /// <summary>
        /// Builds a condition that starts with "1=1" so that every real test can be appended as "
        /// AND ...". For example, PrimaryKey "Id", type System.Int32 and value " 5 " give "1=1 AND
        /// Id=5".
        /// </summary>
        private string GenerateExistenceCondition()
        {
            string strResult = "1=1";
            // PrimaryKey must not be null here; an empty string means the row is matched on all of
            // its fields.
            if (PrimaryKey != "")
            {
                // Names are used exactly as split, so each must equal a Fields key and a Values
                // key with no extra spaces, or the lookup throws KeyNotFoundException.
                List<string> list = PrimaryKey.Split(',').ToList<string>();

                foreach (string fieldName in list)
                {
                    strResult += " AND " + fieldName;

                    if (Fields[fieldName] == "System.String" || Fields[fieldName] == "System.DateTime")
                        strResult += "='" + Values[fieldName].Trim().Replace("'", "''") + "'";
                    else
                    {
                        // A numeric key with an empty value is compared with IS NULL, because
                        // "=NULL" would never match.
                        if (_NumericTypes.Contains(Fields[fieldName]))
                            if (Values[fieldName].Trim() != "")
                                strResult += "=" + NumericLiteral(Values[fieldName].Trim());
                            else
                                strResult += " IS NULL";
                        else
                            strResult += "='" + Values[fieldName].Trim().Replace("'", "''") + "'";
                    }
                }
            }
            else
            {
                // With no key, every field must match, so the condition covers the whole row.
                foreach (KeyValuePair<string, string> kvp in Fields)
                {
                    strResult += " AND ";
                    strResult += kvp.Key.Trim();
                    if (kvp.Value.Trim() == "System.String" || kvp.Value.Trim() == "System.DateTime")
                        strResult += "='" + Values[kvp.Key].Trim().Replace("'", "''") + "'";
                    else
                    {
                        if (_NumericTypes.Contains(kvp.Value.Trim()))
                            if (Values[kvp.Key].Trim() != "")
                                strResult += "=" + NumericLiteral(Values[kvp.Key].Trim());
                            else
                                strResult += " IS NULL";
                        else
                            strResult += "='" + Values[kvp.Key].Trim().Replace("'", "''") + "'";
                    }
                }
            }

            return strResult;
        }

        /// <summary>
        /// Produces "(cols) VALUES (vals)" in Fields enumeration order. For example,
        /// {Id:System.Int32 "5", Name:System.String "O'Neil"} gives "(Id,Name) VALUES
        /// (5,'O''Neil')". An empty numeric value is written as NULL.
        /// </summary>
        private string GenerateFieldsListForInsert()
        {
            string strResult = "";
            string strFields = "";
            string strValues = "";

            foreach (KeyValuePair<string, string> kvp in Fields)
            {
                strFields += kvp.Key.Trim() + ",";
                if (kvp.Value.Trim() == "System.String" || kvp.Value.Trim() == "System.DateTime")
                    strValues += "'" + Values[kvp.Key].Trim().Replace("'", "''") + "'";
                else
                {
                    if (_NumericTypes.Contains(kvp.Value.Trim()))
                        if (Values[kvp.Key].Trim() != "")
                            strValues += NumericLiteral(Values[kvp.Key].Trim());
                        else
                            strValues += "NULL";
                    else
                        strValues += "'" + Values[kvp.Key].Trim().Replace("'", "''") + "'";
                }

                strValues += ",";
            }

            // Drops the trailing comma; Fields needs at least one entry, or Substring gets length
            // -1 and throws ArgumentOutOfRangeException.
            strFields = strFields.Substring(0, strFields.Length - 1);
            strValues = strValues.Substring(0, strValues.Length - 1);

            strResult = "(" + strFields + ") VALUES (" + strValues + ")";

            return strResult;
        }

        /// <summary>
        /// Produces "col=val" pairs for every field, key fields included, with the same value
        /// formatting as the insert list. The same example gives "Id=5,Name='O''Neil'". Fields must
        /// be non-empty for the final Substring.
        /// </summary>
        private string GenerateFieldsListForUpdate()
        {
            string strResult = "";

            foreach (KeyValuePair<string, string> kvp in Fields)
            {
                strResult += kvp.Key.Trim() + "=";
                if (kvp.Value.Trim() == "System.String" || kvp.Value.Trim() == "System.DateTime")
                    strResult += "'" + Values[kvp.Key].Trim().Replace("'", "''") + "'";
                else
                {
                    if (_NumericTypes.Contains(kvp.Value.Trim()))
                        if (Values[kvp.Key].Trim() != "")
                            strResult += NumericLiteral(Values[kvp.Key].Trim());
                        else
                            strResult += "NULL";
                    else
                        strResult += "'" + Values[kvp.Key].Trim().Replace("'", "''") + "'";
                }

                strResult += ",";
            }

            strResult = strResult.Substring(0, strResult.Length - 1);

            return strResult;
        }

        /// <summary>
        /// The existence condition is built before the branch, so a bad numeric or a missing key
        /// field throws even when only an INSERT is wanted.
        /// </summary>
        public string GenerateSQL(bool blnCheckExistence)
        {
            string strResult = "";
            string strConditionToExist = "";
            
            //generate sql sentence to check if the record exists
            strConditionToExist = GenerateExistenceCondition();

            if (blnCheckExistence) //we want to check database record existence
            {
                // With the example row this gives "IF (SELECT COUNT(*) FROM T WHERE 1=1 AND
                // Id=5)=0 INSERT INTO T(Id,Name) VALUES (...) ELSE UPDATE T SET ... WHERE 1=1 AND
                // Id=5". The insert list follows the table name with no space between them.
                strResult = "IF (SELECT COUNT(*) FROM " + Table + " WHERE " + strConditionToExist + ")=0 ";

                //if the database record doesnt exist, so generate an insert
                strResult += "INSERT INTO " + Table + GenerateFieldsListForInsert() +
                //else, generate an update
                " ELSE " +
                "UPDATE " + Table + " SET " + GenerateFieldsListForUpdate() + " WHERE " + strConditionToExist;
            }
            else //just an insert
                strResult += "INSERT INTO " + Table + GenerateFieldsListForInsert();

            return strResult;
        }
    }
}
