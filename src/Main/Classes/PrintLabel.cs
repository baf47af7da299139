/*
 * Reads label rows through the Label_Search stored procedure and turns a single row into a
 * DataMatrix PNG image. GetBarCode reads the CPN, FPN, QTY, DateCode, PlantCode and BoxNo columns,
 * which are the aliases Label_Search returns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using FALCO.Shared;

namespace LabelPrinter.Main.Classes
{
    public class PrintLabel
    {
        public static DataTable Search(Dictionary<string, string> dctData)
        {
            DataTable dtbData = new DataTable();

            // Dictionary keys must match these names exactly, '@' included; a parameter whose key
            // is absent is left without a Value.
            SqlParameter[] arrParams = {new SqlParameter("@vchShipmentWH", System.Data.SqlDbType.VarChar, 3),
                                           new SqlParameter("@numShipmentNo", System.Data.SqlDbType.Decimal, 8),
                                           new SqlParameter("@vchPalletWH", System.Data.SqlDbType.VarChar, 3),
                                           new SqlParameter("@numPalletNo", System.Data.SqlDbType.Decimal, 8),
                                           new SqlParameter("@vchPlantCode", System.Data.SqlDbType.VarChar, 3),
                                           new SqlParameter("@numBoxNo", System.Data.SqlDbType.Decimal, 8)
            };

            for (int i = 0; i < arrParams.Length; i++)
            {
                if (dctData != null && dctData.ContainsKey(arrParams[i].ParameterName)) arrParams[i].Value = dctData[arrParams[i].ParameterName];
            }

            try
            {
                dtbData = DataManager.ExecuteDataset(CommandType.StoredProcedure, "Label_Search", arrParams).Tables[0];
            }
            catch (Exception ex)
            {
                // The error is shown to the user, and the empty DataTable with no columns is
                // returned.
                MessageBox.Show(ex.Message);
            }

            return dtbData;
        }

        public static byte[] GetBarCode(DataRow drwLabel)
        {
            Neodynamic.WinControls.BarcodeProfessional.BarcodeProfessional objBarCode = new Neodynamic.WinControls.BarcodeProfessional.BarcodeProfessional();
            byte[] bytBarCode = null; 
            string strCode = "";
            
            objBarCode.Symbology = Neodynamic.WinControls.BarcodeProfessional.Symbology.DataMatrix;
            objBarCode.TopMargin = 0.0;
            objBarCode.QuietZoneWidth = 0.0;
            objBarCode.DisplayCode = true;
            
            // Fields are joined with '|', each after its own prefix. PlantCode and BoxNo run
            // together after 1T, DateCode appears twice, and the last field is the fixed text
            // D991231. For example, CPN A1, FPN F9 and QTY 10 start the text as PA1|1PF9|Q10|9D.
            strCode = "P" + drwLabel["CPN"].ToString() + "|1P" + drwLabel["FPN"].ToString() + "|Q" + drwLabel["QTY"].ToString() + "|9D" + drwLabel["DateCode"].ToString() + "|1T" + drwLabel["PlantCode"].ToString() + drwLabel["BoxNo"].ToString() + "|D" + drwLabel["DateCode"].ToString() + "|D991231";

            objBarCode.Code = strCode;
            bytBarCode = objBarCode.GetBarcodeImage(System.Drawing.Imaging.ImageFormat.Png);

            return bytBarCode;

        }

    }
}
