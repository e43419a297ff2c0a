using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvnoVel
{
    /// <summary>
    /// The single sign-on window: a WebBrowser the identity provider's pages run in.
    /// NorroRoHelper polls Url and reads Document from a timer thread, so both are read on the
    /// form's own thread through Invoke.
    /// </summary>
    public class FrmBrowser : Form
    {
        private static Logger _logger = new Logger(typeof(FrmBrowser));

        public FrmBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The browser's current location, or null when it has none yet (or the window is gone).
        /// </summary>
        public string Url
        {
            get
            {
                try
                {
                    if (InvokeRequired)
                    {
                        return (string)Invoke(new Func<string>(() => this.Url));
                    }

                    if (webBrowser1 == null || webBrowser1.IsDisposed || webBrowser1.Url == null)
                    {
                        return null;
                    }
                    return webBrowser1.Url.ToString();
                }
                catch (Exception ex)
                {
                    // The user may close the window between the caller's check and this read.
                    _logger.ErrorLog(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// The page loaded in the browser, or null when there is none.
        /// </summary>
        public HtmlDocument Document
        {
            get
            {
                try
                {
                    if (InvokeRequired)
                    {
                        return (HtmlDocument)Invoke(new Func<HtmlDocument>(() => this.Document));
                    }

                    if (webBrowser1 == null || webBrowser1.IsDisposed)
                    {
                        return null;
                    }
                    return webBrowser1.Document;
                }
                catch (Exception ex)
                {
                    _logger.ErrorLog(ex);
                    return null;
                }
            }
        }

        public void Navigate(string url)
        {
            if (webBrowser1 == null)
            {
                _logger.BasicLog("No web browser to open " + url);
                return;
            }

            try
            {
                webBrowser1.Navigate(url);
            }
            catch (Exception ex)
            {
                _logger.ErrorLog(ex);
            }
        }

        #region Windows Form Designer generated code

        private IContainer components;
        private WebBrowser webBrowser1;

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
            try
            {
                this.webBrowser1 = new WebBrowser();
            }
            catch (Exception ex)
            {
                // Without a browser engine the window still opens, empty.
                _logger.ErrorLog(ex);
                this.webBrowser1 = null;
            }
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            if (this.webBrowser1 != null)
            {
                this.webBrowser1.Dock = DockStyle.Fill;
                this.webBrowser1.Location = new Point(0, 0);
                this.webBrowser1.MinimumSize = new Size(20, 20);
                this.webBrowser1.Name = "webBrowser1";
                this.webBrowser1.ScriptErrorsSuppressed = true;
                this.webBrowser1.Size = new Size(784, 561);
                this.webBrowser1.TabIndex = 0;
                this.Controls.Add(this.webBrowser1);
            }
            // 
            // FrmBrowser
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 561);
            this.Name = "FrmBrowser";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MS Outlook Extension - Sign In";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
