/*
 * Wraps a FrmProgressBar form so callers can step it themselves, or let Run drive it from a 200 ms
 * timer until Stop is called. Step, Show, Hide and Reset do nothing unless ThisAddIn.ManualGetItem
 * is true; ShowCancel, HideCancel and IsRunning ignore that flag. displayText is a format string
 * that receives the next value and maxValue.
 */
using System;
using System.Windows.Forms;

namespace EvnoVel
{
    public class ATProgressBar
    {
        /// <summary>
        /// The prgress bar used for generations
        /// </summary>
        private FrmProgressBar progressBar;

        /// <summary>
        /// Maximum value of the progress bar
        /// </summary>
        private int maxValue;

        /// <summary>
        /// Text that is displayed in the progress bar
        /// </summary>
        private string displayText = string.Empty;

        public ATProgressBar()
        {
            this.progressBar = new FrmProgressBar();
            // The width is saved before hiding and restored afterwards, so the form keeps its
            // designed size when it is shown later.
            int tempSize = this.progressBar.Width;
            this.progressBar.Width = 0;
            this.progressBar.Hide();
            this.progressBar.Width = tempSize;
        }

        /// <summary>
        /// If the progress bar is running or not
        /// </summary>
        public bool IsRunning { get; private set; }

        public void Initialize(string text)
        {
            this.displayText = text;
        }

        public void Step()
        {
            if (!ThisAddIn.ManualGetItem)
                return;

            // Example: with displayText "{0} of {1}", a current value of 4 and maxValue 10, the
            // text becomes "5 of 10".
            this.progressBar.Step(String.Format(this.displayText, this.progressBar.GetValue() + 1, this.maxValue));
        }

        public void Show()
        {
            if (!ThisAddIn.ManualGetItem)
                return;

            this.progressBar.SetVisible(true);
        }

        public void Hide()
        {
            if (!ThisAddIn.ManualGetItem)
                return;

            this.progressBar.SetVisible(false);
        }

        public void Reset(int max, string text)
        {
            if (!ThisAddIn.ManualGetItem)
                return;

            this.progressBar.Reset(max);
            this.maxValue = max;
            this.displayText = text;
        }

        public void ShowCancel()
        {
            this.progressBar.ShowCancel(true);
        }

        public void HideCancel()
        {
            this.progressBar.ShowCancel(false);
        }

        public void Run(int max)
        {
            this.IsRunning = true;
            this.Reset(max, this.displayText);
            this.Show();
            // This is set again because Reset returns before storing max when ManualGetItem is
            // false.
            this.maxValue = max;
            // The timer starts in its own constructor and is not kept here. The callback stops it
            // on the first tick after IsRunning goes false.
            new ATTimer(200, this.UpdateProgressBar);
        }

        public void Stop()
        {
            this.Hide();
            this.IsRunning = false;
        }

        private void UpdateProgressBar(ATTimer timer)
        {
            if (!this.IsRunning)
            {
                timer.Stop();
                return;
            }

            // At the maximum the bar is reset instead of stepped, so a long run cycles repeatedly.
            if (this.maxValue == this.progressBar.GetValue())
            {
                this.Reset(this.maxValue, this.displayText);
                return;
            }

            this.Step();
        }
    }
}
