using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvnoVel
{
    /// <summary>
    /// The window behind ATProgressBar: a label and a progress bar, with a Cancel button that
    /// stops the run. ATProgressBar calls it from a System.Timers thread, so every method that
    /// touches a control posts the change to the thread that made this form.
    /// </summary>
    public class FrmProgressBar : Form
    {
        private static Logger _logger = new Logger(typeof(FrmProgressBar));

        /// <summary>
        /// The bar's value, kept here as well so GetValue answers at once from any thread. Step
        /// and Reset change it on the calling thread, before the control catches up.
        /// </summary>
        private volatile int _value;
        private volatile int _maximum = 100;

        public FrmProgressBar()
        {
            InitializeComponent();

            // The handle is made now, on the constructing thread, so that InvokeRequired tells
            // the timer thread apart from it and BeginInvoke has a window to post to. Nothing is
            // logged here: this runs inside AIFOManager's static initializer.
            CreateHandle();
        }

        /// <summary>
        /// Moves the bar one step and shows the given text.
        /// </summary>
        public void Step(string text)
        {
            if (_value < _maximum)
            {
                _value++;
            }
            int value = _value;

            RunOnFormThread(() =>
            {
                progressBar1.Value = Math.Min(value, progressBar1.Maximum);
                lblText.Text = text;
            });
        }

        public int GetValue()
        {
            return _value;
        }

        public void SetVisible(bool visible)
        {
            RunOnFormThread(() =>
            {
                if (visible)
                {
                    Show();
                    BringToFront();
                }
                else
                {
                    Hide();
                }
            });
        }

        /// <summary>
        /// Empties the bar and sets its maximum; the text is left as it is.
        /// </summary>
        public void Reset(int max)
        {
            if (max < 0)
            {
                max = 0;
            }
            _maximum = max;
            _value = 0;

            RunOnFormThread(() =>
            {
                progressBar1.Value = 0;
                progressBar1.Maximum = max;
            });
        }

        public void ShowCancel(bool show)
        {
            RunOnFormThread(() =>
            {
                cmdCancel.Visible = show;
            });
        }

        /// <summary>
        /// Runs the action at once on the form's own thread, or posts it there from any other.
        /// BeginInvoke never waits, so a busy or loop-less form thread cannot block the timer, and
        /// a form without a handle (disposed) is skipped instead of throwing.
        /// </summary>
        private void RunOnFormThread(Action action)
        {
            try
            {
                if (IsDisposed || Disposing)
                {
                    return;
                }

                if (InvokeRequired)
                {
                    if (IsHandleCreated)
                    {
                        BeginInvoke(action);
                    }
                    return;
                }

                action();
            }
            catch (Exception ex)
            {
                // The form may be disposed between the check and the post.
                _logger.ErrorLog(ex);
            }
        }

        private void CmdCancel_Click(object sender, EventArgs e)
        {
            try
            {
                _logger.ExtendLog("Progress cancelled by the user.");
                AIFOManager.ProgressRun.Stop();
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
            }
            finally
            {
                // Stop hides only while ThisAddIn.ManualGetItem is set, so the form hides itself.
                Hide();
            }
        }

        private void FrmProgressBar_FormClosing(object sender, FormClosingEventArgs e)
        {
            // One form serves every run, so closing it by hand only hides it, as Cancel does.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                CmdCancel_Click(sender, EventArgs.Empty);
            }
        }

        #region Windows Form Designer generated code

        private IContainer components;
        private Label lblText;
        private ProgressBar progressBar1;
        private Button cmdCancel;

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
            this.lblText = new Label();
            this.progressBar1 = new ProgressBar();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.AutoEllipsis = true;
            this.lblText.Location = new Point(12, 12);
            this.lblText.Name = "lblText";
            this.lblText.Size = new Size(336, 16);
            this.lblText.TabIndex = 0;
            this.lblText.Text = "Connecting to Norroro…";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(12, 34);
            this.progressBar1.Maximum = 100;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(336, 20);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 1;
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = SystemColors.ButtonFace;
            this.cmdCancel.Location = new Point(272, 64);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(76, 25);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.CmdCancel_Click);
            // 
            // FrmProgressBar
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(360, 100);
            this.ControlBox = false;
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmProgressBar";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MS Outlook Extension";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.FrmProgressBar_FormClosing);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
