/*
 * A top-most fixed dialog with no control box that shows a message and then moves through two
 * timed phases, checked by a 500 ms timer. ShowMessage displays the text and records the time.
 * After Every seconds, a tick replaces the text with a fixed free-functions notice, hides OK and
 * turns the background black. After MessageTipEvery more seconds, the form hides itself. Showing
 * is shared by ShowMessage, the OK button and the timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
namespace Lic
{
    public class WarningForm : Form
    {
        /// <summary>
        /// Raised with BoxAction.OkClicked from the OK button or BoxAction.Expired from the timer,
        /// always with an empty string. Both raisers are WinForms event handlers, so handlers run
        /// on the UI thread.
        /// </summary>
        public event Action<BoxAction, string> ActionEvent;

        /// <summary>
        /// LastDate and MessageTipStart are the start times the two phases measure from, and Every
        /// and MessageTipEvery are the lengths of those phases in seconds.
        /// </summary>
        DateTime LastDate;
        int Every; bool Showing;
        bool IsMessageTip;
        DateTime MessageTipStart; int MessageTipEvery;
        private IContainer components = null;

        private Button CloseButton;
        private PictureBox picture;
        private Panel panel1;
        private Label MessageLabel;
        private System.Windows.Forms.Timer timer;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public WarningForm()
        {
            LastDate = DateTime.Now;
            Every = 10;
            Showing = false;

            MessageTipStart = DateTime.Now;
            MessageTipEvery = 6;

            components = null;

            InitializeComponent();
            // The timer runs from construction onward, and each tick while the form is hidden
            // returns at once.
            timer.Start();
        }

        public bool ShowingNow
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return Showing;
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void CloseButton_Click(object sender, EventArgs e)
        {
            this.Hide();
            LastDate = DateTime.Now;
            Showing = false;
            if(ActionEvent != null)
                ActionEvent(BoxAction.OkClicked, "");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public void ShowMessage(string mess)
        {
            // A call while the form is already showing is ignored, so the current text stays and
            // its phase timing is not restarted.
            if(Showing)
                return;
                
            LastDate = DateTime.Now;           
            MessageLabel.Text = mess;
            this.Show();
            this.Refresh();
            Showing = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void Timer_Tick(object sender, EventArgs e)
        {
            if(!Showing)
                return;

            if(!IsMessageTip)
            {
                TimeSpan ts = DateTime.Now - LastDate;
                // With Every at 10, the notice replaces the message on the first tick after more
                // than 10 seconds, which is within about 10.5 seconds given the 500 ms interval.
                if(ts.TotalSeconds > Every)
                {                
                    MessageLabel.Text = "You are using only the free functions, while licensed user can use the full version.";
                    MessageLabel.ForeColor = Color.LawnGreen;
                    CloseButton.Visible = false;
                    IsMessageTip = true;
                    MessageTipStart = DateTime.Now;
                    this.BackColor = Color.Black;
                }
            }
            else
            {
                TimeSpan ts = DateTime.Now - MessageTipStart;
                if(ts.TotalSeconds > MessageTipEvery)
                {
                    this.Hide();
                    // Clearing Showing here, as the OK button also does, lets a later ShowMessage
                    // bring the form back.
                    Showing = false;
                    if(ActionEvent != null)
                        ActionEvent(BoxAction.Expired, "");
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.CloseButton = new System.Windows.Forms.Button();
            this.picture = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(279, 11);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 0;
            this.CloseButton.Text = "OK";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // picture
            // 
            this.picture.Image = global::CommonObjects.Properties.Resources._3;
            this.picture.Location = new System.Drawing.Point(12, 10);
            this.picture.Name = "picture";
            this.picture.Size = new System.Drawing.Size(57, 51);
            this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picture.TabIndex = 1;
            this.picture.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.CloseButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 74);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(378, 44);
            this.panel1.TabIndex = 2;
            // 
            // MessageLabel
            // 
            this.MessageLabel.AutoSize = true;
            this.MessageLabel.Location = new System.Drawing.Point(94, 30);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(35, 13);
            this.MessageLabel.TabIndex = 3;
            this.MessageLabel.Text = "label1";
            // 
            // timer
            // 
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.Timer_Tick);
            // 
            // WarningForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(378, 118);
            this.ControlBox = false;
            this.Controls.Add(this.MessageLabel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.picture);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WarningForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Warning";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
