namespace TaldeToAugustaKBSpeed
{
  partial class AugustaSpeedMain
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AugustaSpeedMain));
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.lblProgramTitle = new System.Windows.Forms.Label();
            this.pnlTitle = new System.Windows.Forms.Panel();
            this.lblProgramVersion = new System.Windows.Forms.Label();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.pnlSwish = new System.Windows.Forms.Panel();
            this.btnExit = new System.Windows.Forms.PictureBox();
            this.lblMessage = new System.Windows.Forms.Label();
            this.tabAugustaSpeed = new System.Windows.Forms.TableLayoutPanel();
            this.btnAugustaSpeed5 = new System.Windows.Forms.Button();
            this.btnAugustaSpeed4 = new System.Windows.Forms.Button();
            this.btnAugustaSpeed3 = new System.Windows.Forms.Button();
            this.btnAugustaSpeed2 = new System.Windows.Forms.Button();
            this.lblAugustaSpeedHelp = new System.Windows.Forms.Label();
            this.lblAugustaSpeedFastest = new System.Windows.Forms.Label();
            this.lblAugustaSpeedSlowest = new System.Windows.Forms.Label();
            this.btnAugustaSpeed1 = new System.Windows.Forms.Button();
            this.lblAugustaSpeed = new System.Windows.Forms.Label();
            this.pnlMenu = new System.Windows.Forms.Panel();
            this.btnExit2 = new System.Windows.Forms.Button();
            this.btnReload = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.pnlTitle.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            this.pnlSwish.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnExit)).BeginInit();
            this.tabAugustaSpeed.SuspendLayout();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.picIcon.ErrorImage = ((System.Drawing.Image)(resources.GetObject("picIcon.ErrorImage")));
            this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject("picIcon.Image")));
            this.picIcon.Location = new System.Drawing.Point(0, 0);
            this.picIcon.Margin = new System.Windows.Forms.Padding(4);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(90, 83);
            this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picIcon.TabIndex = 5;
            this.picIcon.TabStop = false;
            // 
            // lblProgramTitle
            // 
            this.lblProgramTitle.AutoSize = true;
            this.lblProgramTitle.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgramTitle.Location = new System.Drawing.Point(94, 4);
            this.lblProgramTitle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProgramTitle.Name = "lblProgramTitle";
            this.lblProgramTitle.Size = new System.Drawing.Size(159, 30);
            this.lblProgramTitle.TabIndex = 7;
            this.lblProgramTitle.Text = "Augusta Speed";
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.White;
            this.pnlTitle.Controls.Add(this.lblProgramVersion);
            this.pnlTitle.Controls.Add(this.lblProgramTitle);
            this.pnlTitle.Controls.Add(this.pnlHeader);
            this.pnlTitle.Controls.Add(this.pnlSwish);
            this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTitle.Location = new System.Drawing.Point(0, 0);
            this.pnlTitle.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTitle.Name = "pnlTitle";
            this.pnlTitle.Size = new System.Drawing.Size(800, 83);
            this.pnlTitle.TabIndex = 2;
            // 
            // lblProgramVersion
            // 
            this.lblProgramVersion.AutoSize = true;
            this.lblProgramVersion.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.lblProgramVersion.Location = new System.Drawing.Point(100, 48);
            this.lblProgramVersion.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProgramVersion.Name = "lblProgramVersion";
            this.lblProgramVersion.Size = new System.Drawing.Size(64, 13);
            this.lblProgramVersion.TabIndex = 8;
            this.lblProgramVersion.Text = "Version 1.0";
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = System.Drawing.Color.Transparent;
            this.pnlHeader.Controls.Add(this.picIcon);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Margin = new System.Windows.Forms.Padding(4);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(92, 83);
            this.pnlHeader.TabIndex = 6;
            // 
            // pnlSwish
            // 
            this.pnlSwish.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlSwish.Controls.Add(this.btnExit);
            this.pnlSwish.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlSwish.Location = new System.Drawing.Point(290, 0);
            this.pnlSwish.Margin = new System.Windows.Forms.Padding(0);
            this.pnlSwish.Name = "pnlSwish";
            this.pnlSwish.Size = new System.Drawing.Size(510, 83);
            this.pnlSwish.TabIndex = 5;
            // 
            // btnExit
            // 
            this.btnExit.BackColor = System.Drawing.Color.Transparent;
            this.btnExit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnExit.Image = ((System.Drawing.Image)(resources.GetObject("btnExit.Image")));
            this.btnExit.Location = new System.Drawing.Point(477, 0);
            this.btnExit.Margin = new System.Windows.Forms.Padding(4);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(33, 30);
            this.btnExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.btnExit.TabIndex = 5;
            this.btnExit.TabStop = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lblMessage.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.lblMessage.Location = new System.Drawing.Point(15, 120);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(771, 31);
            this.lblMessage.TabIndex = 124;
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tabAugustaSpeed
            // 
            this.tabAugustaSpeed.AutoSize = true;
            this.tabAugustaSpeed.ColumnCount = 9;
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tabAugustaSpeed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tabAugustaSpeed.Controls.Add(this.btnAugustaSpeed5, 6, 0);
            this.tabAugustaSpeed.Controls.Add(this.btnAugustaSpeed4, 5, 0);
            this.tabAugustaSpeed.Controls.Add(this.btnAugustaSpeed3, 4, 0);
            this.tabAugustaSpeed.Controls.Add(this.btnAugustaSpeed2, 3, 0);
            this.tabAugustaSpeed.Controls.Add(this.lblAugustaSpeedHelp, 1, 1);
            this.tabAugustaSpeed.Controls.Add(this.lblAugustaSpeedFastest, 1, 0);
            this.tabAugustaSpeed.Controls.Add(this.lblAugustaSpeedSlowest, 7, 0);
            this.tabAugustaSpeed.Controls.Add(this.btnAugustaSpeed1, 2, 0);
            this.tabAugustaSpeed.Location = new System.Drawing.Point(153, 156);
            this.tabAugustaSpeed.Name = "tabAugustaSpeed";
            this.tabAugustaSpeed.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.tabAugustaSpeed.RowCount = 2;
            this.tabAugustaSpeed.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tabAugustaSpeed.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tabAugustaSpeed.Size = new System.Drawing.Size(633, 74);
            this.tabAugustaSpeed.TabIndex = 125;
            // 
            // btnAugustaSpeed5
            // 
            this.btnAugustaSpeed5.AutoSize = true;
            this.btnAugustaSpeed5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAugustaSpeed5.Location = new System.Drawing.Point(247, 8);
            this.btnAugustaSpeed5.Name = "btnAugustaSpeed5";
            this.btnAugustaSpeed5.Padding = new System.Windows.Forms.Padding(5);
            this.btnAugustaSpeed5.Size = new System.Drawing.Size(38, 40);
            this.btnAugustaSpeed5.TabIndex = 4;
            this.btnAugustaSpeed5.Text = "5";
            this.btnAugustaSpeed5.UseVisualStyleBackColor = true;
            this.btnAugustaSpeed5.Click += new System.EventHandler(this.btnAugustaSpeed5_Click);
            // 
            // btnAugustaSpeed4
            // 
            this.btnAugustaSpeed4.AutoSize = true;
            this.btnAugustaSpeed4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAugustaSpeed4.Location = new System.Drawing.Point(203, 8);
            this.btnAugustaSpeed4.Name = "btnAugustaSpeed4";
            this.btnAugustaSpeed4.Padding = new System.Windows.Forms.Padding(5);
            this.btnAugustaSpeed4.Size = new System.Drawing.Size(38, 40);
            this.btnAugustaSpeed4.TabIndex = 3;
            this.btnAugustaSpeed4.Text = "4";
            this.btnAugustaSpeed4.UseVisualStyleBackColor = true;
            this.btnAugustaSpeed4.Click += new System.EventHandler(this.btnAugustaSpeed4_Click);
            // 
            // btnAugustaSpeed3
            // 
            this.btnAugustaSpeed3.AutoSize = true;
            this.btnAugustaSpeed3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAugustaSpeed3.Location = new System.Drawing.Point(159, 8);
            this.btnAugustaSpeed3.Name = "btnAugustaSpeed3";
            this.btnAugustaSpeed3.Padding = new System.Windows.Forms.Padding(5);
            this.btnAugustaSpeed3.Size = new System.Drawing.Size(38, 40);
            this.btnAugustaSpeed3.TabIndex = 2;
            this.btnAugustaSpeed3.Text = "3";
            this.btnAugustaSpeed3.UseVisualStyleBackColor = true;
            this.btnAugustaSpeed3.Click += new System.EventHandler(this.btnAugustaSpeed3_Click);
            // 
            // btnAugustaSpeed2
            // 
            this.btnAugustaSpeed2.AutoSize = true;
            this.btnAugustaSpeed2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAugustaSpeed2.Location = new System.Drawing.Point(115, 8);
            this.btnAugustaSpeed2.Name = "btnAugustaSpeed2";
            this.btnAugustaSpeed2.Padding = new System.Windows.Forms.Padding(5);
            this.btnAugustaSpeed2.Size = new System.Drawing.Size(38, 40);
            this.btnAugustaSpeed2.TabIndex = 1;
            this.btnAugustaSpeed2.Text = "2";
            this.btnAugustaSpeed2.UseVisualStyleBackColor = true;
            this.btnAugustaSpeed2.Click += new System.EventHandler(this.btnAugustaSpeed2_Click);
            // 
            // lblAugustaSpeedHelp
            // 
            this.lblAugustaSpeedHelp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblAugustaSpeedHelp.AutoSize = true;
            this.tabAugustaSpeed.SetColumnSpan(this.lblAugustaSpeedHelp, 7);
            this.lblAugustaSpeedHelp.Location = new System.Drawing.Point(8, 51);
            this.lblAugustaSpeedHelp.Name = "lblAugustaSpeedHelp";
            this.lblAugustaSpeedHelp.Size = new System.Drawing.Size(416, 18);
            this.lblAugustaSpeedHelp.TabIndex = 0;
            this.lblAugustaSpeedHelp.Text = "If inserting cards causes processing errors, try a slower speed";
            // 
            // lblAugustaSpeedFastest
            // 
            this.lblAugustaSpeedFastest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblAugustaSpeedFastest.AutoSize = true;
            this.lblAugustaSpeedFastest.Location = new System.Drawing.Point(8, 19);
            this.lblAugustaSpeedFastest.Name = "lblAugustaSpeedFastest";
            this.lblAugustaSpeedFastest.Size = new System.Drawing.Size(57, 18);
            this.lblAugustaSpeedFastest.TabIndex = 1;
            this.lblAugustaSpeedFastest.Text = "Fastest";
            // 
            // lblAugustaSpeedSlowest
            // 
            this.lblAugustaSpeedSlowest.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblAugustaSpeedSlowest.AutoSize = true;
            this.lblAugustaSpeedSlowest.Location = new System.Drawing.Point(291, 19);
            this.lblAugustaSpeedSlowest.Name = "lblAugustaSpeedSlowest";
            this.lblAugustaSpeedSlowest.Size = new System.Drawing.Size(61, 18);
            this.lblAugustaSpeedSlowest.TabIndex = 7;
            this.lblAugustaSpeedSlowest.Text = "Slowest";
            // 
            // btnAugustaSpeed1
            // 
            this.btnAugustaSpeed1.AutoSize = true;
            this.btnAugustaSpeed1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAugustaSpeed1.Location = new System.Drawing.Point(71, 8);
            this.btnAugustaSpeed1.Name = "btnAugustaSpeed1";
            this.btnAugustaSpeed1.Padding = new System.Windows.Forms.Padding(5);
            this.btnAugustaSpeed1.Size = new System.Drawing.Size(38, 40);
            this.btnAugustaSpeed1.TabIndex = 0;
            this.btnAugustaSpeed1.Text = "1";
            this.btnAugustaSpeed1.UseVisualStyleBackColor = true;
            this.btnAugustaSpeed1.Click += new System.EventHandler(this.btnAugustaSpeed1_Click);
            // 
            // lblAugustaSpeed
            // 
            this.lblAugustaSpeed.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblAugustaSpeed.AutoSize = true;
            this.lblAugustaSpeed.BackColor = System.Drawing.Color.Transparent;
            this.lblAugustaSpeed.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAugustaSpeed.Location = new System.Drawing.Point(15, 177);
            this.lblAugustaSpeed.Margin = new System.Windows.Forms.Padding(3);
            this.lblAugustaSpeed.Name = "lblAugustaSpeed";
            this.lblAugustaSpeed.Size = new System.Drawing.Size(123, 17);
            this.lblAugustaSpeed.TabIndex = 126;
            this.lblAugustaSpeed.Text = "Interface Speed";
            this.lblAugustaSpeed.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // pnlMenu
            // 
            this.pnlMenu.BackColor = System.Drawing.Color.Gainsboro;
            this.pnlMenu.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlMenu.Location = new System.Drawing.Point(0, 83);
            this.pnlMenu.Name = "pnlMenu";
            this.pnlMenu.Size = new System.Drawing.Size(800, 34);
            this.pnlMenu.TabIndex = 127;
            // 
            // btnExit2
            // 
            this.btnExit2.AutoSize = true;
            this.btnExit2.Location = new System.Drawing.Point(687, 456);
            this.btnExit2.Name = "btnExit2";
            this.btnExit2.Padding = new System.Windows.Forms.Padding(5);
            this.btnExit2.Size = new System.Drawing.Size(100, 38);
            this.btnExit2.TabIndex = 1;
            this.btnExit2.Text = "Exit";
            this.btnExit2.UseVisualStyleBackColor = true;
            this.btnExit2.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnReload
            // 
            this.btnReload.AutoSize = true;
            this.btnReload.Location = new System.Drawing.Point(12, 456);
            this.btnReload.Name = "btnReload";
            this.btnReload.Padding = new System.Windows.Forms.Padding(5);
            this.btnReload.Size = new System.Drawing.Size(185, 38);
            this.btnReload.TabIndex = 0;
            this.btnReload.Text = "Reload Current Setting";
            this.btnReload.UseVisualStyleBackColor = true;
            this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
            // 
            // AugustaSpeedMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(800, 506);
            this.Controls.Add(this.btnReload);
            this.Controls.Add(this.btnExit2);
            this.Controls.Add(this.pnlMenu);
            this.Controls.Add(this.lblAugustaSpeed);
            this.Controls.Add(this.tabAugustaSpeed);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pnlTitle);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AugustaSpeedMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Augusta Speed";
            this.Shown += new System.EventHandler(this.AugustaSpeedMain_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AugustaSpeedMain_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.pnlHeader.ResumeLayout(false);
            this.pnlSwish.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnExit)).EndInit();
            this.tabAugustaSpeed.ResumeLayout(false);
            this.tabAugustaSpeed.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion
  }
}
