/*
 * Shows a message in an OK-only information box titled with the application's product name.
 */
using System;
using System.Windows.Forms;

namespace FALCO.Shared
{
    public class UserMsgBox
    {
        public static void ShowMsgInfo(string strMessage)
        {
            MessageBox.Show(strMessage, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
