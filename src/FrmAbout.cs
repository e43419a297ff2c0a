/*
 * Shows a fixed dialog with the logo, the extension's name and a version line that is filled in
 * when the form loads. The OK button is both the accept and the cancel button, so Enter, Escape
 * and a click all close it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvnoVel
{
    /// <summary>
    /// Shows the add-in's name, its version and the logo.
    /// </summary>
    public class FrmAbout : Form
    {
        private static Logger _logger = new Logger(typeof(FrmAbout));

        public FrmAbout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the version lookup throws, the error is logged and the label is emptied. The dialog
        /// still opens, with no version line instead of the designer's placeholder text.
        /// </summary>
        private void FrmAbout_Load(object sender, EventArgs e)
        {
            try
            {
                lblVersion.Text = "Version " + AIFOManager.GetVersion();
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
                lblVersion.Text = string.Empty;
            }
        }

        private void CmdOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code

        private IContainer components;
        private PictureBox pictureLogo;
        private Label lblName;
        private Label lblVersion;
        private Button cmdOK;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pictureLogo = new PictureBox();
            this.lblName = new Label();
            this.lblVersion = new Label();
            this.cmdOK = new Button();
            ((ISupportInitialize)(this.pictureLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureLogo
            // 
            this.pictureLogo.Image = Properties.Resources.aifoat;
            this.pictureLogo.Location = new Point(12, 12);
            this.pictureLogo.Name = "pictureLogo";
            this.pictureLogo.Size = new Size(96, 96);
            this.pictureLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureLogo.TabIndex = 0;
            this.pictureLogo.TabStop = false;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblName.Location = new Point(124, 30);
            this.lblName.Name = "lblName";
            this.lblName.Size = new Size(168, 16);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "MS Outlook Extension";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new Point(125, 58);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(42, 13);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "Version";
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = SystemColors.ButtonFace;
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Location = new Point(232, 120);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(76, 25);
            this.cmdOK.TabIndex = 0;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.CmdOK_Click);
            // 
            // FrmAbout
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.cmdOK;
            this.ClientSize = new Size(320, 157);
            this.Controls.Add(this.pictureLogo);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAbout";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About MS Outlook Extension";
            this.Load += new EventHandler(this.FrmAbout_Load);
            ((ISupportInitialize)(this.pictureLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
