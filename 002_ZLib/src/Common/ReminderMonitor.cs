/*
 * Shows a warning dialog on a timer for as long as the loaded configuration counts as active, and
 * answers queries about settings read from an encrypted XML configuration. LoadConfigXml or
 * LoadConfigBytes decrypts the configuration into an XmlDocument, and ParseConfig fills
 * nodeElements from one node's attributes and customerInfo from another node's children. The query
 * methods only read those two dictionaries. StartReminders starts the shared timer, and each tick
 * either stops it (when IsActive is false) or shows the form once reminderInterval seconds have
 * passed. The timer and the expired flag are static, so every instance shares them.
 */
using Lic;
using Security.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;    
using System.Xml.XPath;
using lantavel;

namespace Common
{
    /// <summary>
    /// The reminder timer is created only by the first instance, and its Tick handler stays bound
    /// to that instance.
    /// </summary>
    class ReminderMonitor
    {
        private Dictionary<string, string> nodeElements;
        private bool configLoaded;
        private bool showWarnings;
        private bool enabled;
        private string productKey;
        private int reminderInterval;
        private string expectedName;
        /// <summary>
        /// This counter only ever goes from 0 to 1, so it just records whether the shared timer
        /// exists.
        /// </summary>
        private static int instanceCount;
        private static Timer reminderTimer;
        private static bool expired;
        private DateTime lastReminder;
        private Dictionary<string, string> customerInfo;
        private WarningForm warningForm;

        internal event Action Expired;

        public ReminderMonitor() : this(null)
        {
        }

        public ReminderMonitor(string szUsageString)
        {
            nodeElements = new Dictionary<string, string>();
            enabled = true;
            // The interval is in seconds and is compared against elapsed time on each 2-second
            // tick. With the default of 1500, a warning appears about 25 minutes after
            // StartReminders or after the last OK click.
            reminderInterval = 1500;
            lastReminder = DateTime.MinValue;
            customerInfo = new Dictionary<string, string>();
            // expired is static, so building any new instance clears the expired state that all
            // instances share.
            expired = false;
            expectedName = szUsageString;
            try
            {
                warningForm = new WarningForm();
                warningForm.ActionEvent += WarningForm_ActionEvent;
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringLookup.Messages.UIKKu3Vv8(36) + ex.Message + StringLookup.Messages.UIKKu3Vv8(84));
            }
            if (instanceCount == 0)
            {
                reminderTimer = new Timer();
                reminderTimer.Interval = 2000;
                reminderTimer.Tick += ReminderTimer_Tick;
                instanceCount++;
            }
            expired = false;
        }

        /// <summary>
        /// OkClicked restarts the reminder interval from now. Expired stops the shared timer for
        /// every instance and then raises the Expired event.
        /// </summary>
        private void WarningForm_ActionEvent(BoxAction arg1, string arg2)
        {
            switch (arg1)
            {
                case BoxAction.OkClicked:
                    lastReminder = DateTime.Now;
                    break;
                case BoxAction.Expired:
                    expired = true;
                    reminderTimer.Stop();
                    if (Expired != null)
                    {
                        Expired();
                    }
                    break;
            }
        }

        private static bool? isHostProcess;
        /// <summary>
        /// The result is computed from the current process name on the first call and then cached
        /// for the life of the process.
        /// </summary>
        public static Boolean IsHostProcess()
        {
            if (isHostProcess == null)
            {
                Process process = Process.GetCurrentProcess();
                isHostProcess = process.ProcessName == StringLookup.Messages.UIKKu3Vv8(134);
            }
            return isHostProcess.Value;
        }


        /// <summary>
        /// While IsActive is true, a warning is shown at most once per reminderInterval and never
        /// while one is already on screen. The first tick on which IsActive is false stops the
        /// timer.
        /// </summary>
        private void ReminderTimer_Tick(object sender, EventArgs e)
        {
            if (this.IsActive() == false)
            {
                reminderTimer.Stop();
            }
            else
            {   
                if (warningForm.ShowingNow)
                {
                    return;
                }
                TimeSpan timeSpan = DateTime.Now - this.lastReminder;
                if (timeSpan.TotalSeconds < this.reminderInterval)
                {
                    return;
                }
                // The timestamp is taken before the form is shown, so the next interval counts
                // from when the warning appeared.
                this.lastReminder = DateTime.Now;
                warningForm.ShowMessage(this.expectedName + StringLookup.Messages.UIKKu3Vv8(150));
            }
        }


        public void SetReminderInterval(int seconds)
        {
            reminderInterval = seconds;
        }


        /// <summary>
        /// Inside the host process this returns early, so no reminders run and lastReminder is not
        /// reset.
        /// </summary>
        public void StartReminders()
        {
            if (IsHostProcess())
            {
                return;
            }
            if (reminderTimer != null)
            {
                reminderTimer.Start();
            }
            // Resetting here means the first warning waits a full interval after the start instead
            // of firing on the first tick.
            lastReminder = DateTime.Now;
        }


        public bool HasExpired()
        {
            return expired;
        }


        public string ProductKey()
        {
            return productKey;
        }


        public bool IsEnabled()
        {
            return enabled;
        }


        public void SetEnabled(bool value)
        {
            enabled = value;
        }


        public bool ShowWarnings()
        {
            return showWarnings;
        }


        public void SetShowWarnings(bool value)
        {
            showWarnings = value;
        }


        public Boolean IsConfigLoaded()
        {
            return configLoaded;
        }


        /// <summary>
        /// Decrypts from a file path. Unlike LoadConfigBytes, errors thrown while loading or
        /// decrypting reach the caller.
        /// </summary>
        public void LoadConfigXml(String licenseXML)
        {
            XmlDocument doc = new XmlDocument();
            EncryptedXmlStore.LoadEncryptedFromPath(doc, licenseXML);
            ParseConfig(doc);
        }

        public void LoadConfigBytes(byte[] response)
        {
            MemoryStream memoryStream = new MemoryStream(response);
            LoadConfigStream(memoryStream);
        }


        /// <summary>
        /// Any load or decrypt failure is swallowed here, leaving configLoaded and both
        /// dictionaries as they were before.
        /// </summary>
        private void LoadConfigStream(Stream stream)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                EncryptedXmlStore.LoadEncrypted(doc, stream);
                ParseConfig(doc);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// nodeElements is cleared first, so a failure partway through leaves partial settings
        /// behind with configLoaded set to false. The second selected node and the first node's key
        /// attribute must both exist, or the resulting exception marks the configuration as not
        /// loaded.
        /// </summary>
        private void ParseConfig(XmlDocument doc)
        {
            try
            {
                nodeElements.Clear();
                XmlNode xmlNode = doc.SelectSingleNode(StringLookup.Messages.UIKKu3Vv8(220));
                XmlNode xmlNode2 = doc.SelectSingleNode(StringLookup.Messages.UIKKu3Vv8(254));
                XmlAttribute xmlAttribute = xmlNode2.Attributes[StringLookup.Messages.UIKKu3Vv8(294)];
                XmlAttribute xmlAttribute2 = xmlNode.Attributes[StringLookup.Messages.UIKKu3Vv8(306)];
                productKey = (xmlAttribute2.Value);
                // Every attribute of the first node, including the product key, becomes a setting.
                // Duplicates cannot occur because XML attribute names are unique per element.
                foreach (XmlAttribute xlaElement in xmlNode.Attributes)
                {
                    nodeElements.Add(xlaElement.Name, xlaElement.Value);
                }
                customerInfo.Clear();
                XmlNode xmlNode3 =
                    xmlNode.SelectSingleNode(StringLookup.Messages.UIKKu3Vv8(322));
                // The customer-info node is optional. When it is missing, customerInfo stays empty
                // and loading still succeeds.
                if (xmlNode3 != null)
                {
                    foreach (XmlNode xmlNode4 in xmlNode3.ChildNodes)
                    {
                        String key = lantavel.XMLBase.TryRestore<String>(xmlNode4, StringLookup.Messages.UIKKu3Vv8(350));
                        String value = lantavel.XMLBase.TryRestore<String>(xmlNode4, StringLookup.Messages.UIKKu3Vv8(362));
                        // On a repeated key the first occurrence wins and later ones are skipped.
                        if (!customerInfo.ContainsKey(key))
                        {
                            customerInfo.Add(key, value);
                        }
                    }
                }
                configLoaded = true;
            }
            catch (Exception)
            {
                configLoaded = false;
            }
        }


        /// <summary>
        /// Returns null for a key that is not in customerInfo, including before any configuration
        /// has loaded.
        /// </summary>
        public string GetPage(String key)
        {
            if (customerInfo.ContainsKey(key))
            {
                return customerInfo[key];
            }
            return null;
        }


        /// <summary>
        /// With no matching setting, including before loading, the result is true. A value of
        /// "True" gives true. A value of "False" gives true unless expectedName equals the
        /// registered name. Any exception while reading or parsing gives false.
        /// </summary>
        public bool IsActive()
        {
            if (nodeElements.ContainsKey(StringLookup.Messages.UIKKu3Vv8(376)))
            {
                var text = nodeElements[StringLookup.Messages.UIKKu3Vv8(388)];
                try
                {
                    var flag = bool.Parse(text);
                    if (flag)
                    {
                        return true;
                    }
                    if (expectedName != GetRegisteredName())
                    {
                        return true;
                    }
                    return flag;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }


        public String GetRegisteredName()
        {
            if (nodeElements.ContainsKey(StringLookup.Messages.UIKKu3Vv8(400)))
            {
                string name = nodeElements[StringLookup.Messages.UIKKu3Vv8(422)];
                return name;
            }
            return null;
        }


        /// <summary>
        /// Returns false when the setting is absent or is not "True"/"False", as parsed by
        /// bool.Parse.
        /// </summary>
        public Boolean IsAltModeEnabled()
        {
            if (nodeElements.ContainsKey(StringLookup.Messages.UIKKu3Vv8(444)))
            {
                string text = nodeElements[StringLookup.Messages.UIKKu3Vv8(466)];
                try
                {
                    Boolean result = bool.Parse(text);
                    return result;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }


        public Boolean IsLegacyModeEnabled()
        {
            if (nodeElements.ContainsKey(StringLookup.Messages.UIKKu3Vv8(488)))
            {
                string text = nodeElements[StringLookup.Messages.UIKKu3Vv8(518)];
                try
                {
                    Boolean result = bool.Parse(text);
                    return result;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }


        public Boolean IsOfflineAllowed()
        {
            if (nodeElements.ContainsKey(StringLookup.Messages.UIKKu3Vv8(548)))
            {
                string text = nodeElements[StringLookup.Messages.UIKKu3Vv8(586)];
                try
                {
                    Boolean result = bool.Parse(text);
                    return result;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }


        public String GetEmptyValue()
        {
            string text = null;
            return text;
        }


        /// <summary>
        /// Returns -1 when the setting is absent or not an integer. For example, "12" gives 12 and
        /// "abc" gives -1.
        /// </summary>
        public int GetRevision()
        {
            if (nodeElements.ContainsKey(StringLookup.Messages.UIKKu3Vv8(624)))
            {
                string text = nodeElements[StringLookup.Messages.UIKKu3Vv8(650)];
                try
                {
                    int result = int.Parse(text);
                    return result;
                }
                catch
                {
                    return -1;
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns a snapshot array, so later reloads do not change an array already handed out.
        /// </summary>
        public String[] GetSettingKeys()
        {
            return nodeElements.Keys.ToArray<String>();
        }


        /// <summary>
        /// Returns null for a missing key, so callers cannot tell it apart from an absent setting.
        /// </summary>
        public String GetSetting(String key)
        {
            if (nodeElements.ContainsKey(key))
            {
                return nodeElements[key];
            }
            return null;
        }


        /// <summary>
        /// If no configuration is loaded, an information box is shown and nothing else happens.
        /// Otherwise the summary text includes the revision, unless alt mode is on, in which case
        /// fixed text replaces it.
        /// </summary>
        public virtual void ShowDiagnostics()
        {
            if (IsConfigLoaded() == false)
            {
                MessageBox.Show(StringLookup.Messages.UIKKu3Vv8(676), StringLookup.Messages.UIKKu3Vv8(718), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            String summary = StringLookup.Messages.UIKKu3Vv8(730) + GetRevision() + StringLookup.Messages.UIKKu3Vv8(760);
            if (IsAltModeEnabled() == true)
            {
                summary = StringLookup.Messages.UIKKu3Vv8(766);
            }
            // Each flag is rendered with bool.ToString, giving "True" or "False".
            String message =
                StringLookup.Messages.UIKKu3Vv8(818)
                + IsActive().ToString()
                + StringLookup.Messages.UIKKu3Vv8(836)
                + IsAltModeEnabled().ToString()
                + StringLookup.Messages.UIKKu3Vv8(866)
                + summary
                + StringLookup.Messages.UIKKu3Vv8(872)
                + IsLegacyModeEnabled().ToString()
                + StringLookup.Messages.UIKKu3Vv8(910)
                + IsOfflineAllowed().ToString()
                ;

            MessageBox.Show(message, StringLookup.Messages.UIKKu3Vv8(958), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

    }
}
