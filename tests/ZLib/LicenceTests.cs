using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZLib;

namespace Tests
{
    /// <summary>
    /// Runs licence scenarios in an AppDomain of their own, since the licence state of Server is
    /// static: an expiry there does not reach the other tests.
    /// </summary>
    public class LicenceScenario : MarshalByRefObject
    {
        /// <summary>
        /// Calls show on this thread and returns the text of the message box it opens, which a
        /// WinForms timer on the same thread reads and closes.
        /// </summary>
        public static string TextOfMessageBoxShownBy(Action show)
        {
            string text = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal);
                if (box == null) return;
                timer.Stop();
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            show();
            return text;
        }

        public string ShowLicenseAfterLoadingBadFiles(string badFile)
        {
            Server.LoadLicense(new byte[] { 1, 2, 3, 4, 5 });
            string thrown = null;
            try { Server.LoadLicense(badFile); }
            catch (CryptographicException e) { thrown = e.GetType().Name; }
            return thrown + "|" + TextOfMessageBoxShownBy(Server.ShowLicense);
        }

        /// <summary>
        /// Lets the reminder come after one second instead of 1500, leaves the warning unanswered
        /// and reports what the server then does with an old and a new client.
        /// </summary>
        public string LeaveTheReminderUnanswered()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            server.DataRx += (id, o, rr) => "reply:" + o;
            server.Start();
            object licence = typeof(Server).GetField("license", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            licence.GetType().GetMethod("SetReminderInterval").Invoke(licence, new object[] { 1 });
            Func<bool> expired = () => (bool)licence.GetType().GetMethod("HasExpired").Invoke(licence, null);
            var early = Net.Connect(port);

            var end = DateTime.Now.AddSeconds(60);
            while (!expired() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            var late = new Client(Net.Host, port);
            late.ConnectionTimeout = 2000;
            return "expired " + expired() + ", new client " + late.ConnectSync() + ", old client " + early.SendSync(1);
        }
    }

    public class LicenceTests
    {
        static T InOwnDomain<T>(Func<LicenceScenario, T> run)
        {
            var domain = AppDomain.CreateDomain("licence", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var scenario = (LicenceScenario)domain.CreateInstanceAndUnwrap(typeof(LicenceScenario).Assembly.FullName, typeof(LicenceScenario).FullName);
                return run(scenario);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void BadLicenceFilesLoadNothingAndShowLicenseSaysSo()
        {
            string bad = Path.GetTempFileName();
            File.WriteAllBytes(bad, Enumerable.Range(0, 64).Select(i => (byte)i).ToArray());
            try
            {
                string result = InOwnDomain(s => s.ShowLicenseAfterLoadingBadFiles(bad));
                Assert.Equal("CryptographicException|The current license belongs to a different computer. The program will exit when the currently running session ends ...", result);
            }
            finally
            {
                File.Delete(bad);
            }
        }

        [Fact]
        public void UnansweredReminderExpiresTheServerForNewClients()
        {
            Assert.Equal("expired True, new client False, old client reply:1", InOwnDomain(s => s.LeaveTheReminderUnanswered()));
        }

        [Fact]
        public void WarningFormOkHidesItAndReportsOkClicked()
        {
            using (var form = new Lic.WarningForm())
            {
                Lic.BoxAction? action = null;
                form.ActionEvent += (a, text) => action = a;
                form.ShowMessage("reminder");
                Assert.True(form.ShowingNow);
                Assert.True(form.Visible);
                form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single().PerformClick();
                Assert.Equal(Lic.BoxAction.OkClicked, action);
                Assert.False(form.ShowingNow);
                Assert.False(form.Visible);
            }
        }
    }
}
