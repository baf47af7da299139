using System;
using System.Windows.Forms;

using LabelPrinter.Classes;

namespace LabelPrinter
{
    static class Program
    {
        /// <summary>
        /// Builds the database through frmInitializeApplication when it is missing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (!InitApplication.CheckDatabase())
                Application.Run(new frmInitializeApplication());
        }
    }
}
