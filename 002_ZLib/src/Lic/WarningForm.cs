using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ZLib;

namespace Lic
{
    /// <summary>
    /// This form appears when the license expired, or almost expired.
    /// the user can press Ok to enter a new license, or the box will close
    /// on its own If it is not Okay'ed in a while.
    /// </summary>
    public partial class WarningForm : Form
    {
        /// <summary>
        /// Two timed phases, checked by a 500 ms timer: a warning with an OK button, then a blank
        /// black box that hides itself.
        /// </summary>
        DateTime lastShown = DateTime.Now;  // last time hte warnign wasshown
        int warningSeconds = 30;  // seconds to show warning at once, even if box is still visible.
        bool showing = false;  // if the box is visible now
        bool isError = false;  // show is error or just a warning
        DateTime closeStart = DateTime.Now;
        int closeAfterSeconds = 6;  // close after sec

        private event Action<BoxAction, string> actionEvent;
        public event Action<BoxAction, string> ActionEvent
        {
            add { actionEvent += value; }
            remove { actionEvent -= value; }
        }

        /// <summary>
        /// OK hides the box and reports OkClicked; the timer keeps running.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Hide();
            lastShown = DateTime.Now;
            showing = false;
            if (actionEvent != null)
            {
                actionEvent(BoxAction.OkClicked, "");
            }
        }
        public bool ShowingNow
        {
            get { return showing; }
        }
        public WarningForm()
        {
            InitializeComponent();
            lastShown = DateTime.Now;
            closeStart = DateTime.Now;
            timer1.Start();

        }
        
        /// <summary>
        /// This is called by the other thread.
        /// </summary>
        /// <param name="mess"></param>
        public void ShowMessage(string mess)
        {
            // Repeated messages are ignored while the box is visible.
            if (showing)  // busy now
                return;
            lastShown = DateTime.Now;
            label1.Text = mess;
            Show ();
            Refresh();
            showing = true;  // shown
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (!showing)
                return;
            if (!isError)
            {
                TimeSpan elapsed = DateTime.Now - lastShown;
                // After 30 s without OK, the label is cleared, the button is hidden, and the 6 s
                // close countdown starts.
                if (elapsed.TotalSeconds > warningSeconds)
                {
                    label1.Text = "";
                    label1.ForeColor = System.Drawing.Color.LawnGreen;
                    button1.Visible = false;
                    isError = true;
                    closeStart = DateTime.Now;
                    BackColor = System.Drawing.Color.Black ;
                }
            }
            else
            {// get ready to close the box. the timer will remain ticking, because post messages can still arive, even if the session is over. 
                TimeSpan elapsed = DateTime.Now - closeStart;
                // Hides the box and raises Expired about 6 s after the switch, measured only to
                // the 500 ms tick.
                if (elapsed.TotalSeconds > closeAfterSeconds)
                {   // now we exit
                    this.Hide();
                   showing = false;
                    if (actionEvent != null)

                    {  actionEvent(BoxAction.Expired, "");}
                }
            }

        }

    }
}
