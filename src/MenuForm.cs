/*
 * A small always-on-top menu that acts on the main window's current form. It can save a copy of
 * the form's source, show the source in Notepad through a temporary file, add the form's address
 * to a list, empty the shared image buffer, and save the configuration. GetInstance keeps one form
 * at a time; closing the form clears it, so the next call builds a fresh one. Copying reads either
 * a web address or a local path through CopyFileEx.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace XmlWin
{
    public partial class MenuForm : Form
    {
        /// <summary>
        /// Set by GetInstance and reset to null in MenuForm_FormClosed.
        /// </summary>
        private static MenuForm uniq = null;
        /// <summary>
        /// The constructor replaces this with the same name prefixed by the application directory.
        /// </summary>
        private string sTempFileName = Program.TempFileName;
        private MenuForm()
        {
            InitializeComponent();
            sTempFileName = Program.AppDir + Program.TempFileName;

            btnSaveAs.Text = "Uložit jako";
            btnViewSource.Text = "Zobrazit zdrojový kód";
            btnAddToList.Text = "Přidat do seznamu";
            btnResetImageBuffer.Text = "Vyprázdnit mezipaměť";
            btnSetDefault.Text = "Nastavit jako výchozí";
        }

        public static MenuForm GetInstance()
        {
            if (uniq == null) uniq = new MenuForm();
            return uniq;
        }

        public static bool HasInstance()
        {
            return (uniq != null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void CopyFileEx(string sSource, string sTarget)
        {
            if (sSource.Length >= 8 && sSource.Substring(0, 8).ToUpper() == "FILE:///")
                sSource = sSource.Substring(8);

            if (Tools.IsWebAddress(sSource))
            {
                WebRequest req = System.Net.WebRequest.Create(sSource);
                WebResponse rsp = req.GetResponse();
                Stream strm = null;
                BinaryWriter bw = null;
                try
                {
                    strm = rsp.GetResponseStream();
                    bw = new BinaryWriter(new FileStream(sTarget, FileMode.Create));
                    byte[] b = new byte[4096];
                    int rd;
                    // Read returns 0 at the end of the stream, which ends the loop.
                    while ((rd = strm.Read(b, 0, 4096)) > 0)
                    {
                        bw.Write(b, 0, rd);
                    }
                }
                finally
                {
                    // Closing the writer also closes the FileStream beneath it.
                    if (bw != null) bw.Close();
                    if (strm != null) strm.Close();
                    rsp.Close();
                }
            }
            else
            {
                File.Copy(sSource, sTarget, true);
            }
        }
        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            XmlForm frm = Program.frmMain.CurrentForm;
            if (frm == null) return;
            string sTarget;
            string sSource = frm.FormFileName;
            sTarget = sSource;
            int i = sTarget.LastIndexOf('/');
            if (i >= 0) sTarget = sTarget.Substring(i + 1);
            i = sTarget.LastIndexOf('\\');
            if (i >= 0) sTarget = sTarget.Substring(i + 1);

            saveFileDialog1.FileName = sTarget;
            saveFileDialog1.OverwritePrompt = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                sTarget = saveFileDialog1.FileName;
                try
                {
                    sSource = frm.FormFileName;
                    CopyFileEx(sSource, sTarget);
                }
                catch(Exception exc)
                {
                    MessageBox.Show(exc.ToString(), "Chyba",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The temporary file is deleted after Notepad exits or after 2 seconds, whichever comes
        /// first. Any failure, including the copy, is shown in one message box.
        /// </summary>
        private void btnViewSource_Click(object sender, EventArgs e)
        {
            XmlForm frm = Program.frmMain.CurrentForm;
            if (frm == null) return;
            try
            {
                string sSource = frm.FormFileName;

                CopyFileEx(sSource, sTempFileName);

                System.Diagnostics.Process p = null;
                try
                {
                    p = System.Diagnostics.Process.Start("notepad.exe", sTempFileName);
                    p.WaitForExit(2000);
                }
                finally
                {
                    File.Delete(sTempFileName);
                    if (p != null) p.Dispose();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Chyba",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void MenuForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            uniq = null;
        }

        private void btnAddToList_Click(object sender, EventArgs e)
        {
            if (Program.frmMain.CurrentForm == null) return;
            string url = Program.frmMain.CurrentForm.FormFileName;
            Program.frmMain.AddUrl(url);
        }

        private void btnResetImageBuffer_Click(object sender, EventArgs e)
        {
            Program.DefImageBuffer.ResetBuffer();
        }

        private void btnSetDefault_Click(object sender, EventArgs e)
        {
            // SaveCfg reports failure through the shared log. The log is cleared after display, so
            // a later failure shows only its own messages.
            if (!Program.frmMain.SaveCfg())
            {
                MessageBox.Show(Program.DefLog.Error,
                    "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Program.DefLog.ClearError();
            }
        }
    }
}
