/*
 * Shows a license warning box when diagnostics run. The text depends on the state the base monitor
 * reports, and it may show no box at all.
 */
using System.Windows.Forms;
namespace LicenseNotice
{
    class LicenseMessage:Common.ReminderMonitor
    {
        public LicenseMessage(string licPath):base(licPath) { }

        public override void ShowDiagnostics()
        {
            // The different-computer notice comes first. The expired notice shows only when
            // IsConfigLoaded is true and IsAltModeEnabled is true. In every other case nothing is
            // shown.
            if (!IsConfigLoaded())
                MessageBox.Show("The current license belongs to a different computer. The program will exit when the currently running session ends ...",
                    "License important message !",MessageBoxButtons.OK ,MessageBoxIcon.Asterisk);
            else
            {
                if (IsAltModeEnabled())
                    MessageBox.Show("The current license expired ! It will expire after the currently running session. Please obtain a new license.",
                    "License important message !", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            }
        }
    }
}
