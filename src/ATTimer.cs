using System;
using System.Timers;
using System.Web;
using EvnoVel.Browsers;
using System.Windows.Forms;

namespace EvnoVel
{
    /// <summary>
    /// Timer class
    /// </summary>
    public class ATTimer
    {
        /// <summary>
        /// timer Event Handler function
        /// </summary>
        /// <param name="t"></param>
        public delegate void TimerEventHandler(ATTimer t);

        /// <summary>
        /// timer event
        /// </summary>
        public event TimerEventHandler OnTimer;

        /// <summary>
        /// private timer
        /// </summary>
        System.Timers.Timer myTimer;

        /// <summary>
        /// The browser
        /// </summary>
        public Browser Browser { get; private set; }

        /// <summary>
        /// The http request
        /// </summary>
        public HttpRequest Request { get; private set; }

        /// <summary>
        /// The page address
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Constructor
        /// al linterval in ms
        /// tiemr will activate specified function at every interval
        /// </summary>
        /// <param name="interval"></param>
        public ATTimer(double interval, TimerEventHandler timerEvent)
        {
            // Request, Browser and Address stay null unless a constructor that takes them is used;
            // callbacks must check before use.
            this.Initialize(interval, timerEvent, null, null, null);
        }

        /// <summary>
        /// Constructor
        /// al linterval in ms
        /// tiemr will activate specified function at every interval
        /// </summary>
        /// <param name="interval"></param>
        public ATTimer(double interval, TimerEventHandler timerEvent, HttpRequest httpRequest)
        {
            this.Initialize(interval, timerEvent, httpRequest, null, null);
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="timerEvent"></param>
        /// <param name="browser"></param>
        public ATTimer(double interval, TimerEventHandler timerEvent, Browser browser)
        {
            this.Initialize(interval, timerEvent, null, browser, null);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="timerEvent"></param>
        /// <param name="browser"></param>
        /// <param name="address"></param>
        public ATTimer(double interval, TimerEventHandler timerEvent, Browser browser, string address)
        {
            this.Initialize(interval, timerEvent, null, browser, address);
        }

        /// <summary>
        /// Stops the current task
        /// </summary>
        public void Stop()
        {
            myTimer.Stop();
        }

        /// <summary>
        /// Starts the current task
        /// </summary>
        public void Start()
        {
            myTimer.Start();
        }

        private void Initialize(double interval, TimerEventHandler timerEvent, HttpRequest httpRequest, Browser browser, string address)
        {
            // Interval is in milliseconds; System.Timers.Timer raises Elapsed on a thread-pool
            // thread, so the callback must not touch Windows Forms controls directly.
            myTimer = new System.Timers.Timer(interval); // Timers.Timer uses ms for interval
            // The timer is started here, before the handler is attached, and every constructor
            // calls this, so a new ATTimer is already running when the constructor returns.
            myTimer.Start();
            myTimer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
            // Wrapping timerEvent.Invoke means a null timerEvent throws here; further handlers can
            // still be added through OnTimer.
            this.OnTimer += new TimerEventHandler(timerEvent.Invoke);
            // AutoReset true makes the callback repeat at every interval until Stop is called.
            myTimer.AutoReset = true;

            // set browser
            this.Browser = browser;
            this.Request = httpRequest;
            this.Address = address; 
        }

        /// <summary>
        /// Execute timer function
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void TimerElapsed(Object o, ElapsedEventArgs e)
        {
            // Each tick passes this instance, so a handler can stop its own timer without keeping
            // a reference to it.
            this.OnTimer(this);   
        }
    }
}
