/*
 * One entry of the credential cache: the name it is cached under (a management group name, or a
 * fixed name such as EVLATRORegistry.m_strVMwareVCenterIntegration_CredentialCacheName) with its
 * user name and password.
 */
namespace NorlaTor
{
    public class EvlatroCredentialRecord
    {
        private string m_strName;
        private string m_strUserName;
        private string m_strPassword;

        internal EvlatroCredentialRecord(string strName, string strUserName, string strPassword)
        {
            m_strName = strName;
            m_strUserName = strUserName;
            m_strPassword = strPassword;
        }

        public string getManagementGroupName() { return m_strName; }

        public string getUserName() { return m_strUserName; }

        public string getPassword() { return m_strPassword; }
    }
}
