/*
 * Starts the Windows Forms message loop on a single-threaded apartment thread and runs frmMain
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace TorbeLia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
