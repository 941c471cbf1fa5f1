/*
 * Entry point. It builds the shared log, runner and image buffer in static fields, then shows an
 * information box; Cancel ends the program before the main window is created. The runner receives
 * the application name as the variable ApVer.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace XmlWin
{
    static class Program
    {
        public static int Mode = 0;
        public static MainForm frmMain = null;
        public static Logger DefLog = null;
        public static Runner DefRunner = null;
        public static ImageBuffer DefImageBuffer = null;
        public const string AppVer = "Dingo Browser 1.1";
        public const string IniFileName = "dingo.ini";
        public const string TempFileName = "temp.form.xml";
        public static string AppDir = "";

        /// <summary>
        /// Hlavní vstupní bod aplikace.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Taken from the current working directory, with a trailing separator so file names
            // can be appended directly.
            AppDir = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
            DefLog = new Logger();
            DefRunner = new Runner();
            DefRunner.SetVar("ApVer",AppVer);
            DefImageBuffer = new ImageBuffer();
            // Cancel returns from Main, so frmMain stays null and no window runs.
            if (MessageBox.Show("Copyright(c) 2008 Jan Novák\r\nFreeWare\r\n\r\nOdhalené chyby nebo návrhy posílejte prosím na info@xmlviewer.example\r\nDalší informace na www.xmlviewer.example",
                AppVer,MessageBoxButtons.OKCancel,MessageBoxIcon.Information)==DialogResult.Cancel) return;
            frmMain = new MainForm();
            Application.Run(frmMain);
        }
    }
}
