/*
 * Runs as a Windows service that repeatedly reads a line-ordered settings file and passes its
 * values to MMDProcessor.Processor for one pass over pending documents. The constructor sets the
 * service name from app configuration and a one-second starting interval. OnStart hooks
 * OnElapsedTime to the timer and enables it. Each tick stops the timer, runs Initialize and the
 * processor synchronously, and restarts the timer only if OnStop has not set the stopped flag, so
 * passes never overlap. The stopped flag and the timer state are shared between the tick thread
 * and OnStop under a lock on the timer object.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using MMDProcessor;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Timers;
using System.Configuration;
namespace AutoPrintMMDService
{
    class AutoMMDService : ServiceBase
    {
        /// <summary>
        /// Elapsed is raised on a thread-pool thread; because OnElapsedTime stops the timer and
        /// starts it again around each pass, the interval is measured from the end of one pass to
        /// the next tick.
        /// </summary>
        private System.Timers.Timer t1 = new System.Timers.Timer();
        public string folderpath;
        public int timerinterval;

        /// <summary>
        /// Filled by Initialize from the first five lines of MMDSettings.ini, in the order declared
        /// here.
        /// </summary>
        public string strserver, strusername, strpassword, strdatabase, strfdrpath;
        public bool strstatus;

        /// <summary>
        /// Lines six to twelve of the settings file; cmsdup, on line six, is also parsed as the
        /// polling interval in seconds.
        /// </summary>
        public string cmsserver, cmsusername, cmspassword, cmsauthen, cmsdup, cmslogopath, cmspapersize;
        /// <summary>
        /// cmspapersz is parsed from cmspapersize and falls back to 9; cmsflag is parsed from the
        /// thirteenth line and chooses the report service used in MMDProcessor (1 or 2).
        /// </summary>
        public int cmspapersz, cmsflag;
        private System.ComponentModel.Container components = null;
        public string cmsedflag, cmswebservurl, str_customer, str_user, str_reportlogo, str_hostname;
        public string str_netuser, str_netpwd;

        public StreamReader streamread;
        /// <summary>
        /// Set by OnStop under the timer lock and read by OnElapsedTime under the same lock, so a
        /// pass still running when the service stops does not re-arm the timer.
        /// </summary>
        private bool stopped;
        public AutoMMDService()
        {
            string ErrFunction = "AutoMMDService";
            try
            {
                this.InitializeComponent();
                // MMDSettings.ini is opened from this folder on every tick.
                this.folderpath = System.Windows.Forms.Application.StartupPath;
                // This value is used only until the first tick's Initialize replaces it with the
                // configured interval.
                this.timerinterval = 1000;
                this.t1.Interval = this.timerinterval;
            }
            catch (Exception exc)
            {
                EventWriter(exc.Message, ErrFunction);
            }
        }
        private void InitializeComponent()
        {
            this.ServiceName = System.Configuration.ConfigurationManager.AppSettings.Get("ServiceName");
        }
        /// <summary>
        /// The event source is registered before the service runs because every EventWriter call
        /// writes under this source name.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                if (!EventLog.SourceExists("MMD AutoPrint Tool Error"))
                {
                    EventLog.CreateEventSource("MMD AutoPrint Tool Error", "Application");
                }
                ServiceBase.Run(new AutoMMDService());
            }
            catch (Exception exc)
            {
                EventLog myEventLog = new EventLog();
                myEventLog.Source = "MMD AutoPrint Tool Error";
                myEventLog.WriteEntry(exc.Message, EventLogEntryType.Error);
                myEventLog.Dispose();
            }
        }
        /// <summary>
        /// Reads MMDSettings.ini strictly by position: twenty lines, each trimmed, in the order of
        /// the assignments below. A missing line makes ReadLine return null, and the Trim call then
        /// throws into the outer catch. In that case the remaining fields keep their values from
        /// the previous tick, and the timer interval is not updated.
        /// </summary>
        public void Initialize()
        {
            string ErrFunction = "Initialize";

            try
            {
                this.streamread = new StreamReader(this.folderpath + "\\MMDSettings.ini");

                //Db Details
                this.strserver = this.streamread.ReadLine().Trim();
                this.strusername = this.streamread.ReadLine().Trim();
                this.strpassword = this.streamread.ReadLine().Trim();
                this.strdatabase = this.streamread.ReadLine().Trim();
                this.strfdrpath = this.streamread.ReadLine().Trim();

                //CMS Details
                this.cmsdup = this.streamread.ReadLine().Trim();
                this.cmsserver = this.streamread.ReadLine().Trim();
                this.cmsusername = this.streamread.ReadLine().Trim();
                this.cmspassword = this.streamread.ReadLine().Trim();
                this.cmsauthen = this.streamread.ReadLine().Trim();
                this.cmslogopath = this.streamread.ReadLine().Trim();
                this.cmspapersize = this.streamread.ReadLine().Trim();
                this.cmsedflag = this.streamread.ReadLine().Trim();
                // Unlike the paper size and the interval below, a non-numeric flag is not caught
                // locally; it ends Initialize through the outer catch.
                this.cmsflag = Convert.ToInt32(this.cmsedflag);
                this.cmswebservurl = this.streamread.ReadLine().Trim();

                //Report service parameters
                this.str_customer = this.streamread.ReadLine().Trim();
                this.str_user = this.streamread.ReadLine().Trim();
                this.str_reportlogo = this.streamread.ReadLine().Trim();
                this.str_hostname = this.streamread.ReadLine().Trim();
                this.str_netuser = this.streamread.ReadLine().Trim();
                this.str_netpwd = this.streamread.ReadLine().Trim();

                try
                {
                    this.cmspapersz = Convert.ToInt32(this.cmspapersize);
                }
                catch
                {
                    // A non-integer paper size line falls back to 9 rather than stopping the read.
                    this.cmspapersz = 9;
                }
                try
                {
                    // The sixth line is read as seconds: 30 gives 30 * 1000 = 30000 ms. A bad
                    // value is logged and the interval resets to one second.
                    this.timerinterval = Convert.ToInt32(this.cmsdup);
                    this.timerinterval *= 1000;
                }
                catch (Exception exc)
                {
                    EventWriter(exc.Message, ErrFunction);
                    this.timerinterval = 1000;
                }
                this.streamread.Close();
                this.streamread.Dispose();
                // Set here so the new interval takes effect when OnElapsedTime restarts the timer
                // after the current pass.
                this.t1.Interval = this.timerinterval;
            }
            catch (Exception exc)
            {
                if (this.streamread != null) this.streamread.Close();
                EventWriter(exc.Message, ErrFunction);
            }
        }
        protected override void OnStart(string[] args)
        {
            try
            {
                // Each OnStart adds the handler again, and the stopped flag is cleared before the
                // timer is enabled.
                t1.Elapsed += new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
                this.stopped = false;
                t1.Enabled = true;
            }
            catch (Exception exc)
            {
                EventWriter(exc.Message, "onstart");
            }
        }
        protected override void OnStop()
        {
            try
            {
                // Pairs with the lock in OnElapsedTime, so the timer cannot be restarted between
                // setting the flag and disabling it.
                lock (this.t1)
                {
                    this.stopped = true;
                    t1.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                EventWriter(exc.Message, "onstop");
            }
        }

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
        /// <summary>
        /// Stops the timer first so that no second Elapsed event fires while a pass runs. Because
        /// Initialize runs on every tick, edits to the settings file apply on the next pass without
        /// restarting the service. A fresh processor is created for each pass.
        /// </summary>
        public void OnElapsedTime(Object source, System.Timers.ElapsedEventArgs e)
        {
            this.t1.Stop();
            Initialize();
            MMDProcessor.MMDProcessor MMD = new MMDProcessor.MMDProcessor();
            strstatus = MMD.Processor(this.strserver, this.strusername, this.strpassword, this.strdatabase, this.strfdrpath, this.cmsserver, this.cmsusername, this.cmspassword, this.cmsauthen, this.cmslogopath, this.cmspapersz, this.cmsflag, this.cmswebservurl, this.str_customer, this.str_user, this.str_reportlogo, this.str_hostname, this.str_netuser, this.str_netpwd);

            MMD = null;
            lock (this.t1)
            {
                // The timer is restarted only if the service has not been stopped while the pass
                // ran.
                if (!this.stopped) this.t1.Start();
            }
        }
        /// <summary>
        /// Joins the message and the function name with a colon and writes them as an Error entry
        /// under the source registered in Main.
        /// </summary>
        public void EventWriter(string Errmessage, string ErrFunction)
        {
            EventLog myEventLog = new EventLog();
            myEventLog.Source = "MMD AutoPrint Tool Error";
            myEventLog.WriteEntry(Errmessage + ":" + ErrFunction, EventLogEntryType.Error);
            myEventLog.Close();
            myEventLog.Dispose();
        }
    }
}
