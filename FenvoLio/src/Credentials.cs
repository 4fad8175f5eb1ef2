/*
 * Credentials holds one management group's address, user name and password, together with two
 * flags. StoreCredentials is set by every setter of a stored value and marks the entry for the
 * next save; TestedCredentials is the second flag. The binding properties sit between a view and
 * the real values and pass edits through to UserName and Password. The cache uses CopyFrom and
 * Clear to copy and empty entries.
 */
#region auto uses
#endregion

namespace FenvoLio
{
    public class Credentials : NotifyPropertyChanged
    {
        private string mManagementGroup = "";
        private string mIpAddress = "";
        private string m_userName = "";
        private string m_passWord = "";
        private string mUsernameBinding = "";
        private string mPasswordBinding = "";
        private bool m_storeCredentials = false; // Should these credentials be stored since the last save?
        private bool m_testedCredentials = false;

        #region Properties
        /// <summary>
        /// Each setter of a stored value sets the store flag even when the value is unchanged, so
        /// any assignment marks the entry for saving.
        /// </summary>
        public string UserName {
            get {
                return m_userName;
            }
            set {
                m_userName = value;
                m_storeCredentials = true;
            }
        }
        public string Password {
            get {
                return m_passWord;
            }
            set {
                m_passWord = value;
                m_storeCredentials = true;
            }
        }
        public string ManagementGroup {
            get {
                return mManagementGroup;
            }
            set {
                mManagementGroup = value;
                m_storeCredentials = true;
                // ManagementGroup and IpAddress raise change notifications; UserName and Password
                // do not.
                OnPropertyChanged("ManagementGroup");
            }
        }
        public string IpAddress {
            get {
                return mIpAddress;
            }
            set {
                mIpAddress = value;
                m_storeCredentials = true;
                OnPropertyChanged("IpAddress");
            }
        }
        public string UsernameBinding
        {
            get
            {
                return mUsernameBinding;
            }
            set
            {
                // Writing through UserName also sets the store flag.
                UserName = value;
                mUsernameBinding = value;
                OnPropertyChanged("UsernameBinding");
            }
        }
        public string PasswordBinding
        {
            get
            {
                return mPasswordBinding;
            }
            set
            {
                // An empty value or the five-asterisk text updates only the binding field and
                // leaves Password as it was; any other text becomes the password and marks the
                // entry for storing.
                if (!string.IsNullOrEmpty(value) && value != "*****")
                {
                    Password = value;
                }
                mPasswordBinding = value;
            }
        }

        public bool StoreCredentials {
            get {
                return m_storeCredentials;
            }
            set {
                m_storeCredentials = value;
                OnPropertyChanged("StoreCredentials");
            }
        }
        public bool TestedCredentials {
            get {
                return m_testedCredentials;
            }
            set {
                m_testedCredentials = value;
            }
        }
        #endregion

        /// <summary>
        /// The UserName and Password setters set the store flag, so resetting m_storeCredentials
        /// afterwards is what leaves a cleared entry unflagged; fields set directly raise no change
        /// notifications.
        /// </summary>
        public void Clear()
        {
            mIpAddress = "";
            mManagementGroup = "";
            UserName = "";
            Password = "";
            mPasswordBinding = "";
            mUsernameBinding = "";
            m_storeCredentials = false;
            m_testedCredentials = false;
        }
        /// <summary>
        /// An entry counts as empty when its group name is null or empty, whatever its other fields
        /// hold.
        /// </summary>
        public bool IsEmpty()
        {
            if (string.IsNullOrEmpty(mManagementGroup))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies group, address, user name, password and tested flag but not the binding fields,
        /// and always marks the target for storing; a null source returns false and leaves the
        /// target unchanged.
        /// </summary>
        public bool CopyFrom(Credentials pCreds)
        {
            if (pCreds == null)
            {
                return false;
            }
            ManagementGroup = pCreds.ManagementGroup;
            IpAddress = pCreds.IpAddress;
            UserName = pCreds.UserName;
            Password = pCreds.Password;
            m_storeCredentials = true;
            m_testedCredentials = pCreds.m_testedCredentials;
            return true;
        }

    }
}
