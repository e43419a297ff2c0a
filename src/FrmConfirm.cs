/*
 * Shows an always-on-top notice that the mail was sent; its single OK button is also the form's
 * Enter and Escape button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvnoVel
{
    /// <summary>
    /// Tells the user that the mail was sent to Norroro. Shown after Send to Norroro when the
    /// confirmation setting is on.
    /// </summary>
    public class FrmConfirm : Form
    {
        public FrmConfirm()
        {
            InitializeComponent();
        }

        private void CmdOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code

        private IContainer components;
        private Label lblMessage;
        private Button cmdOK;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Because cmdOK carries DialogResult OK and is both AcceptButton and CancelButton, Enter
        /// and Escape make ShowDialog return OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.cmdOK = new Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new Point(12, 20);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(296, 32);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "The e-mail has been sent to Norroro.";
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = SystemColors.ButtonFace;
            this.cmdOK.DialogResult = DialogResult.OK;
            this.cmdOK.Location = new Point(122, 66);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(76, 25);
            this.cmdOK.TabIndex = 0;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.CmdOK_Click);
            // 
            // FrmConfirm
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.cmdOK;
            this.ClientSize = new Size(320, 103);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConfirm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MS Outlook Extension";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
