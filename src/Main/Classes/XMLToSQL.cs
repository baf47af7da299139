/*
 * Loads XML files named by path and turns each child of a document's root into a DBObject. The
 * element name gives the table and its first attribute gives the comma-separated key list. Each of
 * its child elements is a field, whose first attribute holds the type name and whose text holds
 * the value. GetXMLListToDBObject runs the parse and caches the result in SQLList. The counting
 * methods reload the files on their own for progress totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LabelPrinter.Main.Classes
{
    public class XMLToSQL
    {
        private List<string> _XMLList;
        private List<DBObject> _SQLList;

        public List<string> XMLList
        {
            get { return _XMLList; }
            set { _XMLList = value; }
        }

        public List<DBObject> SQLList
        {
            get { return _SQLList; }
            private set { _SQLList = value; }
        }

        public XMLToSQL()
        {
            XMLList = new List<string>();
        }

        public XMLToSQL(string pXML) : this() { XMLList.Add(pXML); }
        /// <summary>
        /// Keeps the caller's list instance, so later changes, including FlushList, affect that
        /// list too.
        /// </summary>
        public XMLToSQL(List<string> pXMLList) { XMLList = pXMLList; }

        /// <summary>
        /// Output order follows the file order, then element order within each file; a file that
        /// fails to load throws and stops the whole parse.
        /// </summary>
        private List<DBObject> ParseXMLList()
        {
            XDocument parent;
            List<DBObject> result = new List<DBObject>();
            List<DBObject> dbOlist;

            //each item is the path of an xml file
            foreach (string item in XMLList)
	        {
                parent = XDocument.Load(item);
                // Each row element needs at least one attribute, or FirstAttribute is null and the
                // read throws.
                dbOlist = (from el in parent.Root.Elements()
                             select new DBObject()
                             {
                                 Table = el.Name.ToString(),
                                 PrimaryKey = el.FirstAttribute.Value, //meto la pk de la tabla en el primer atributo
                                 Fields = GetFieldDataType(el),
                                 Values = GetFieldValues(el)
                             }).ToList();

			    foreach (DBObject dbO in dbOlist)
			    {
				    result.Add(dbO);
			    }	                
	        }

            return result;
        }

        /// <summary>
        /// Each field element must carry a type-name attribute, and field names must be unique
        /// within a row, or Dictionary.Add throws ArgumentException.
        /// </summary>
        private Dictionary<string, string> GetFieldDataType(XElement parent)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (XElement el in parent.Elements())
            {
                result.Add(el.Name.ToString(), el.FirstAttribute.Value);
            }

            return result;
        }

        /// <summary>
        /// Uses XElement.Value, which joins all descendant text, so a field is expected to hold
        /// only text.
        /// </summary>
        private Dictionary<string, string> GetFieldValues(XElement parent)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (XElement el in parent.Elements())
            {
                result.Add(el.Name.ToString(), el.Value);
            }

            return result;
        }

        /// <summary>
        /// Replaces SQLList on each call, so the result reflects the current XMLList.
        /// </summary>
        public List<DBObject> GetXMLListToDBObject()
        {
            SQLList = ParseXMLList();

            return SQLList;
        }

        /// <summary>
        /// Counts only the direct children of the root, which is the number of DBObjects that file
        /// yields.
        /// </summary>
        public int GetTotalElementsToParsePerListItem(string strItem)
        {
            int result = 0;
            XDocument parent;

            parent = XDocument.Load(strItem);

            result = parent.Root.Elements().Count<XElement>();

            return result;
        }

        public int GetGrandTotalElementsToParse()
        {
            int result = 0;

            for (int i = 0; i < XMLList.Count; i++)
            {
                result += GetTotalElementsToParsePerListItem(XMLList[i]);
            }

            return result;
        }

        /// <summary>
        /// Clears only the path list; the last parse result in SQLList is kept.
        /// </summary>
        public void FlushList()
        {
            this.XMLList.Clear();
        }
    }
}
