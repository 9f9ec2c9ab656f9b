/*
 * Starts the configuration form after checking the command line. An install or remove argument, in
 * any letter case, marks the form for automatic installation or removal before it runs.
 */
using System;
using System.Windows.Forms;

namespace OBVAZA.QProject.Configuration
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            frmMain objfrmMain = new frmMain();
            if (args != null)
            {
                // Only the first argument is read, and any other value sets neither flag.
                if (args.Length > 0)
                {
                    if (args[0].ToLower() == "install")
                    {
                        objfrmMain.isAutoInstall = true;
                    }
                    else if (args[0].ToLower() == "remove")
                    {
                        objfrmMain.isAutoUninstall = true;
                    }
                }
            }
            Application.Run(objfrmMain);
        }
    }
}
