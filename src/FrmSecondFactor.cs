/*
 * Collects a verification code in a modal dialog and checks it with the service, together with the
 * address, user name and password given at construction. A wrong code keeps the dialog open for
 * another try. An accepted code sets the flag and closes with OK, while a locked account or a
 * required password change closes with Cancel. The prompt text is chosen once, from whether the
 * code was e-mailed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvnoVel
{
    /// <summary>
    /// Asks for the second-factor code after a login that needs one, and checks it with the
    /// service. The caller reads IsSecondFactorAuthorized once the dialog closes.
    /// </summary>
    public class FrmSecondFactor : Form
    {
        private static Logger _logger = new Logger(typeof(FrmSecondFactor));

        /// <summary>
        /// These are kept from the constructor and sent again with every code attempt, since the
        /// check takes all four values.
        /// </summary>
        private readonly string _address;
        private readonly string _userName;
        private readonly string _password;

        /// <summary>
        /// True only after the service accepted the code; Cancel and closing leave it false.
        /// </summary>
        public bool IsSecondFactorAuthorized { get; private set; }

        public FrmSecondFactor(string address, string userName, string password, bool otpEmailed)
        {
            InitializeComponent();

            _address = address;
            _userName = userName;
            _password = password;

            if (otpEmailed)
            {
                lblPrompt.Text = "A one-time code has been e-mailed to you. Please enter it below.";
            }
            else
            {
                lblPrompt.Text = "Please enter the code shown by your authenticator app.";
            }
        }

        private void CmdOK_Click(object sender, EventArgs e)
        {
            // Surrounding spaces are trimmed, so " 123456 " is sent as "123456"; an empty box is
            // still sent.
            string code = txtCode.Text.Trim();
            LoginInfo.LoginStatus status;
            // The cursor and the button are restored in finally, so a check that throws still
            // re-enables OK for another attempt.
            Cursor oldCursor = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                cmdOK.Enabled = false;
                // CheckloginSecondFactor shows its own message for every answer but Ok.
                status = AIFOManager.CheckloginSecondFactor(_address, _userName, _password, code);
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
                Utils.ShowMessage(MessageResource.ErrorConnect, IconType.Icon_Error);
                // Returning here keeps the unassigned status from being read; the dialog stays
                // open and the flag stays false.
                return;
            }
            finally
            {
                Cursor = oldCursor;
                cmdOK.Enabled = true;
            }

            switch (status)
            {
                case LoginInfo.LoginStatus.Ok:
                    _logger.BasicLog("Second factor accepted.");
                    IsSecondFactorAuthorized = true;
                    // Setting DialogResult ends a modal ShowDialog; Close also ends the form when
                    // it was shown modeless.
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
                case LoginInfo.LoginStatus.AccountLocked:
                case LoginInfo.LoginStatus.PasswordChangeRequired:
                    // Another code cannot help here, so the dialog gives up.
                    _logger.BasicLog("Second factor refused: " + status);
                    DialogResult = DialogResult.Cancel;
                    Close();
                    break;
                default:
                    // A wrong code: the dialog stays open for another try.
                    _logger.BasicLog("Second factor code not valid.");
                    txtCode.SelectAll();
                    txtCode.Focus();
                    break;
            }
        }

        private void CmdCancel_Click(object sender, EventArgs e)
        {
            IsSecondFactorAuthorized = false;
            Close();
        }

        #region Windows Form Designer generated code

        private IContainer components;
        private Label lblPrompt;
        private Label lblCode;
        private TextBox txtCode;
        private Button cmdOK;
        private Button cmdCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cmdOK has no DialogResult, so pressing it or Enter never closes the dialog by itself;
        /// only an accepted code or a final refusal does.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPrompt = new Label();
            this.lblCode = new Label();
            this.txtCode = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            // 
            // lblPrompt
            // 
            this.lblPrompt.Location = new Point(12, 12);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.Size = new Size(296, 32);
            this.lblPrompt.TabIndex = 0;
            this.lblPrompt.Text = "Please enter your verification code.";
            // 
            // lblCode
            // 
            this.lblCode.AutoSize = true;
            this.lblCode.Location = new Point(12, 57);
            this.lblCode.Name = "lblCode";
            this.lblCode.Size = new Size(35, 13);
            this.lblCode.TabIndex = 1;
            this.lblCode.Text = "&Code:";
            // 
            // txtCode
            // 
            this.txtCode.Location = new Point(60, 54);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new Size(168, 20);
            this.txtCode.TabIndex = 2;
            // 
            // cmdOK
            // 
            this.cmdOK.BackColor = SystemColors.ButtonFace;
            this.cmdOK.Location = new Point(150, 90);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(76, 25);
            this.cmdOK.TabIndex = 3;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.CmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = SystemColors.ButtonFace;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new Point(232, 90);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(76, 25);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.CmdCancel_Click);
            // 
            // FrmSecondFactor
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(320, 127);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.lblCode);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSecondFactor";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MS Outlook Extension - Verification Code";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
