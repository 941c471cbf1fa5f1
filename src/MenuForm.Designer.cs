namespace XmlWin
{
    partial class MenuForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.btnViewSource = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.btnAddToList = new System.Windows.Forms.Button();
            this.btnResetImageBuffer = new System.Windows.Forms.Button();
            this.btnSetDefault = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveAs.BackColor = System.Drawing.Color.Moccasin;
            this.btnSaveAs.Location = new System.Drawing.Point(12, 12);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(151, 23);
            this.btnSaveAs.TabIndex = 0;
            this.btnSaveAs.UseVisualStyleBackColor = false;
            this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // btnViewSource
            // 
            this.btnViewSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnViewSource.BackColor = System.Drawing.Color.PaleGreen;
            this.btnViewSource.Location = new System.Drawing.Point(12, 41);
            this.btnViewSource.Name = "btnViewSource";
            this.btnViewSource.Size = new System.Drawing.Size(151, 23);
            this.btnViewSource.TabIndex = 1;
            this.btnViewSource.UseVisualStyleBackColor = false;
            this.btnViewSource.Click += new System.EventHandler(this.btnViewSource_Click);
            // 
            // btnAddToList
            // 
            this.btnAddToList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddToList.BackColor = System.Drawing.Color.PaleTurquoise;
            this.btnAddToList.Location = new System.Drawing.Point(12, 70);
            this.btnAddToList.Name = "btnAddToList";
            this.btnAddToList.Size = new System.Drawing.Size(151, 23);
            this.btnAddToList.TabIndex = 2;
            this.btnAddToList.UseVisualStyleBackColor = false;
            this.btnAddToList.Click += new System.EventHandler(this.btnAddToList_Click);
            // 
            // btnResetImageBuffer
            // 
            this.btnResetImageBuffer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnResetImageBuffer.BackColor = System.Drawing.Color.LightPink;
            this.btnResetImageBuffer.Location = new System.Drawing.Point(12, 128);
            this.btnResetImageBuffer.Name = "btnResetImageBuffer";
            this.btnResetImageBuffer.Size = new System.Drawing.Size(151, 23);
            this.btnResetImageBuffer.TabIndex = 3;
            this.btnResetImageBuffer.UseVisualStyleBackColor = false;
            this.btnResetImageBuffer.Click += new System.EventHandler(this.btnResetImageBuffer_Click);
            // 
            // btnSetDefault
            // 
            this.btnSetDefault.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetDefault.BackColor = System.Drawing.Color.FromArgb(255, 255, 128);
            this.btnSetDefault.Location = new System.Drawing.Point(12, 99);
            this.btnSetDefault.Name = "btnSetDefault";
            this.btnSetDefault.Size = new System.Drawing.Size(151, 23);
            this.btnSetDefault.TabIndex = 4;
            this.btnSetDefault.UseVisualStyleBackColor = false;
            this.btnSetDefault.Click += new System.EventHandler(this.btnSetDefault_Click);
            // 
            // MenuForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(175, 163);
            this.Controls.Add(this.btnSetDefault);
            this.Controls.Add(this.btnResetImageBuffer);
            this.Controls.Add(this.btnAddToList);
            this.Controls.Add(this.btnViewSource);
            this.Controls.Add(this.btnSaveAs);
            this.Name = "MenuForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Menu";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MenuForm_FormClosed);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnSaveAs;
        private System.Windows.Forms.Button btnViewSource;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button btnAddToList;
        private System.Windows.Forms.Button btnResetImageBuffer;
        private System.Windows.Forms.Button btnSetDefault;
    }
}
