/*
 * Checks the menu window opened by the edit toolbar button. Its buttons act on the current form:
 * adding it to the history, emptying the image cache, saving it as the default address and showing
 * its source in notepad.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class MenuTests : ProgramTest
    {
        /// <summary>
        /// The menu form is one shared instance, and its buttons are found by their control names.
        /// </summary>
        static void Click(string button)
        {
            ((Button)MenuForm.GetInstance().Controls[button]).PerformClick();
        }

        [Fact]
        public void MenuButtonsWorkOnTheCurrentForm()
        {
            MainForm main = ShowMain();
            XmlForm form = Open("m.form.xml", "<form text='M'/>");
            Assert.Same(form, main.CurrentForm);
            ((ToolStrip)main.Controls["toolStrip1"]).Items["tsbEdit"].PerformClick();

            Click("btnAddToList");
            Assert.Equal(form.FormFileName, ((ToolStripComboBox)((ToolStrip)main.Controls["toolStrip1"]).Items["tstURL"]).Items[0].ToString());

            Program.DefImageBuffer.AddToBuffer("x.png", new Bitmap(1, 1));
            Click("btnResetImageBuffer");
            Assert.Null(Program.DefImageBuffer.GetFromBuffer("x.png"));

            Click("btnSetDefault");
            // Set default writes both the start address and a one-item history to the ini file.
            Assert.Equal(new[] { "URL=" + form.FormFileName, "I=" + form.FormFileName },
                File.ReadAllLines(Path.Combine(Dir, "dingo.ini")));
        }

        [Fact]
        public void ViewSourceHandsACopyOfTheSourceToNotepad()
        {
            string seen = Path.Combine(Dir, "seen.xml");
            // A shell script named notepad.exe, put first on PATH, copies the file it is given to
            // seen.xml so the test can read what the program handed over.
            Write("notepad.exe", "#!/bin/sh\ncp \"$*\" '" + seen + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(Dir, "notepad.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Dir + ":" + path);
            try
            {
                ShowMain();
                Open("v.form.xml", "<form text='V'/>");
                ((ToolStrip)Program.frmMain.Controls["toolStrip1"]).Items["tsbEdit"].PerformClick();
                Click("btnViewSource");
            }
            finally
            {
                // PATH is restored even if opening the menu throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.Equal("<form text='V'/>", File.ReadAllText(seen));
            // No temp.form.xml is left behind in the app folder after the source is viewed.
            Assert.False(File.Exists(Path.Combine(Dir, "temp.form.xml")));
        }
    }
}
