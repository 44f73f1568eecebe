/*
 * An always-on-top error window that shows one settable message. Closing it only hides it, so the
 * same instance can be shown again.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace lantavel
{
  public class ErrorForm : Form
  {
    private IContainer components = null;
    private Label messageLabel;

    public ErrorForm()
    {
      components = null;
      InitializeComponent();
    }

    public string message
    {
      // Write-only; the label auto-sizes to fit the text it is given.
      set { messageLabel.Text = value; }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      // A user's close only hides the form; an application exit or a shutdown closes it.
      if (e.CloseReason == CloseReason.UserClosing)
      {
        // Cancel the Closing event from closing the form.
        e.Cancel = true;

        // Call method to hide form.
        this.Hide();
      }
      base.OnFormClosing(e);
    }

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
      this.messageLabel = new Label();
      this.SuspendLayout();
      // 
      // messageLabel
      // 
      this.messageLabel.AutoSize = true;
      this.messageLabel.Location = new Point(37, 30);
      this.messageLabel.Name = "messageLabel";
      this.messageLabel.Size = new Size(14, 13);
      this.messageLabel.TabIndex = 0;
      this.messageLabel.Text = "...";
      // 
      // ErrorForm
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(404, 121);
      this.Controls.Add(this.messageLabel);
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
      this.Name = "ErrorForm";
      this.Text = "Error";  // вывод ошибок
      this.TopMost = true;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
