/*
 * Main MDI window with an address bar. An address comes from Enter in the combo box, from the file
 * dialog or from a toolbar double-click. OpenUrl completes the address and OpenXml loads it into a
 * new XmlForm child. After a successful Enter or file-dialog open, AddUrl puts the address into a
 * history list of at most 20 entries, newest first. LoadCfg reads the history and last URL from
 * the ini file during construction, and SaveCfg writes them back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using static XmlWin.Tools;

namespace XmlWin
{
	/// <summary>
	/// Main MDI window with the address bar.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set in MainForm_Load and cleared in MainForm_FormClosed, so it is null before load and
		/// after close.
		/// </summary>
		public static MainForm Instance = null;

		const int ciMaxUrlsRemember = 20;

		/// <summary>
		/// Lets MainForm_Activated focus the address bar on the first activation only.
		/// </summary>
		bool _first = true;
		private XmlForm _currentForm = null;

		public XmlForm CurrentForm
		{
			get { return _currentForm; }
			set { _currentForm = value; }
		}
		public void SetURL(string s)
		{
			this.tstURL.Text = s;
		}
		public void UndoCurrentForm(XmlForm form)
		{
			// Only clears when the given form is the current one, so another form cannot drop the
			// current reference.
			if (_currentForm == form) _currentForm = null;
		}

		private System.Windows.Forms.ToolStrip toolStrip1;

		private System.Windows.Forms.ToolStripLabel tslURL;
		private System.Windows.Forms.ToolStripButton tsbFile;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			tstURL.Text = "http://www.formviewer.example/samples/start_cz.form.xml";
			tsbFile.Text = "&Soubor";
			this.Text = Program.AppVer;
			// Size comes from the first screen in AllScreens, less 64 px of height; SizeUrl then
			// fits the combo to that width.
			Screen s = Screen.AllScreens[0];
			Width = s.Bounds.Width;
			Height = s.Bounds.Height - 64;
			SizeUrl();
			// A URL= line in the ini file replaces the default address set above.
			LoadCfg();
		}

		public XmlForm OpenXml(string s)
		{
			Program.DefLog.ClearError();
			this.Cursor = Cursors.WaitCursor;
			XmlForm newForm = new XmlForm();
			if (newForm.LoadXml(s))
			{
				if (newForm.Error != "") MessageBox.Show(
					newForm.Error, "Upozornění",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// The location LoadXml gave the form is saved before it is parented and shown,
				// then written back; -1 in either coordinate keeps the position from Show.
				int x = newForm.Location.X;
				int y = newForm.Location.Y;
				newForm.MdiParent = Program.frmMain;
				newForm.Show();
				if (x != -1 && y != -1) newForm.Location = new Point(x, y);
				newForm.DoOnLoad();
			}
			else
			{
				// On failure the form is disposed and null returned; callers use null to skip
				// AddUrl.
				MessageBox.Show(newForm.Error, "Chyba",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				newForm.Dispose();
				newForm = null;
			}
			this.Cursor = Cursors.Default;
			return newForm;
		}

		private XmlForm OpenUrl(string url, bool setTstUrl)
		{
			if (url == "") return null;
			string s = url;
			if (s.Length < 8 || !IsWebAddress(s)
				&& s.Substring(0, 7).ToUpper() != "FILE://" && s[1] != ':')
			{
				s = "http://" + s;
			}
			if (setTstUrl)
			{
				if (tstURL.Text != s) tstURL.Text = s;
			}
			return OpenXml(s);
		}

		public void AddUrl(string sUrl)
		{
			// A duplicate is removed first so the address moves to the top; with 20 entries the
			// last one, index 19, is dropped before inserting at 0.
			for (int i = 0; i < tstURL.Items.Count; i++)
			{
				if ((tstURL.Items[i] as ComboBoxItemEx).Name == sUrl)
				{
					tstURL.Items.RemoveAt(i);
					break;
				}
			}
			if (tstURL.Items.Count >= ciMaxUrlsRemember)
				tstURL.Items.RemoveAt(ciMaxUrlsRemember - 1);
			tstURL.Items.Insert(0, new ComboBoxItemEx(sUrl, null));
			if (tstURL.Text != sUrl) tstURL.Text = sUrl;
		}

		public bool LoadCfg()
		{
			bool result = false;
			Program.DefLog.ClearError();
			try
			{
				StreamReader sr = new StreamReader(Program.AppDir + Program.IniFileName);
				string line = "";
				string firstUrl = null;
				while (!sr.EndOfStream)
				{
					line = sr.ReadLine();
					if (line.Length >= 4 && line.Substring(0,4) == "URL=")
					{
						// The URL= value is applied only after the loop, because each AddUrl call
						// also overwrites the text; the last URL= line wins.
						firstUrl = line.Substring(4);
					}
					// Since each I= line is inserted at the top, the last line in the file ends up
					// first; a bare "I=" is skipped.
					if (line.Length > 2 && line.Substring(0, 2) == "I=")
					{
						AddUrl(line.Substring(2));
						continue;
					}
				}
				if (firstUrl != null)
					tstURL.Text = firstUrl;
				sr.Close();
				result = true;
			}
			catch(Exception ex)
			{
				Program.DefLog.LogError(ex.ToString());
				result = false;
			}
			return result;
		}

		public bool SaveCfg()
		{
			bool result = false;
			Program.DefLog.ClearError();
			try
			{
				StreamWriter sw = new StreamWriter(Program.AppDir + Program.IniFileName);
				sw.WriteLine("URL=" + tstURL.Text);
				// Oldest first, because LoadCfg puts each I= line at the top of the list.
				for (int i = tstURL.Items.Count - 1; i >= 0; i--)
				{
					sw.WriteLine("I=" + (tstURL.Items[i] as ComboBoxItemEx).Name);
				}
				sw.Close();
				result = true;
			}
			catch(Exception ex)
			{
				Program.DefLog.LogError(ex.ToString());
				result = false;
			}
			return result;
		}

		private void tstURL_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				// Only addresses that open successfully go into the history.
				if (OpenUrl(tstURL.Text, true) != null) AddUrl(tstURL.Text);
			}
		}


		private void tsbFile_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.FileName = "*.form.xml";
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string url = "file:///" + openFileDialog1.FileName;
				if (OpenUrl(url, true) != null) AddUrl(url);
			}
		}

		private void SizeUrl()
		{
			// With the designer sizes 27, 37 and 30, a 1024 px form gives 1024-27-37-30-56 = 874
			// px.
			tstURL.Width = Width - tsbFile.Width - tsbEdit.Width - tslURL.Width - 56;
		}

		private void toolStrip1_DoubleClick(object sender, System.EventArgs e)
		{
			// Reopens the current address without touching the history.
			OpenUrl(tstURL.Text, true);
		}

		private void MainForm_Resize(object sender, System.EventArgs e)
		{
			SizeUrl();
		}

		private void MainForm_Activated(object sender, System.EventArgs e)
		{
			if (_first)
			{
				_first = false;
				tstURL.Focus();
				// Puts the caret after the last character so typing extends the address.
				tstURL.Select(tstURL.Text.Length, 0);
			}
		}


		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton tsbEdit;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripComboBox tstURL;

		private void tsbEdit_Click(object sender, System.EventArgs e)
		{
			MenuForm form = MenuForm.GetInstance();
			form.MdiParent = this;
			form.Show();
			// The menu form is shown at the top right, 12 px in from the right edge.
			form.Location =
				new Point(this.Size.Width - form.Size.Width - 12, 0);
			form.BringToFront();
		}


		private void MainForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			Instance = null;
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			Instance = this;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.tsbFile = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tslURL = new System.Windows.Forms.ToolStripLabel();
			this.tsbEdit = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tstURL = new System.Windows.Forms.ToolStripComboBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbFile,
            this.toolStripSeparator1,
            this.tslURL,
            this.tsbEdit,
            this.toolStripSeparator2,
            this.tstURL});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(632, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.DoubleClick += new System.EventHandler(this.toolStrip1_DoubleClick);
			// 
			// tsbFile
			// 
			this.tsbFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsbFile.Image = ((System.Drawing.Image)(resources.GetObject("tsbFile.Image")));
			this.tsbFile.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbFile.Name = "tsbFile";
			this.tsbFile.Size = new System.Drawing.Size(27, 22);
			this.tsbFile.Text = "&File";
			this.tsbFile.Click += new System.EventHandler(this.tsbFile_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// tslURL
			// 
			this.tslURL.Name = "tslURL";
			this.tslURL.Size = new System.Drawing.Size(30, 22);
			this.tslURL.Text = "&URL:";
			// 
			// tsbEdit
			// 
			this.tsbEdit.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.tsbEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.tsbEdit.Image = ((System.Drawing.Image)(resources.GetObject("tsbEdit.Image")));
			this.tsbEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbEdit.Name = "tsbEdit";
			this.tsbEdit.Size = new System.Drawing.Size(37, 22);
			this.tsbEdit.Text = "&Menu";
			this.tsbEdit.Click += new System.EventHandler(this.tsbEdit_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// tstURL
			// 
			this.tstURL.AutoSize = false;
			this.tstURL.Name = "tstURL";
			this.tstURL.Size = new System.Drawing.Size(121, 21);
			this.tstURL.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tstURL_KeyPress);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(632, 426);
			this.Controls.Add(this.toolStrip1);
			this.IsMdiContainer = true;
			this.MinimumSize = new System.Drawing.Size(200, 100);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Activated += new System.EventHandler(this.MainForm_Activated);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
