/*
 * Holds a session's key, checksum, header, footer and data byte arrays and an active flag as plain
 * mutable state, with no logic.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
namespace App.Session
{
    internal class SessionState
    {
        private bool isActive = false;
        public byte[] Key, Checksum, Header, Footer, Data = null;
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }
    }
}
