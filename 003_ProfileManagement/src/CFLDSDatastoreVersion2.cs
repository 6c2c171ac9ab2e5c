/*
 * Single shared access point for version 2 profile data. GetInstance creates the instance lazily
 * on its first call. Both methods forward unchanged to the CFLDSPersistenceManagerVersion2
 * singleton and return its int status and out result.
 */
using System.Xml.XPath;
using TSLogAdapter;

namespace ProfileManagement
{
    public class CFLDSDatastoreVersion2 : IFLDSDatastoreVersion2
    {
        //Static DataStore instance, acting as a singleton.
        private static CFLDSDatastoreVersion2 m_objDSInstance = null;

        /// <summary>
        /// Protected so that callers obtain the shared instance through GetInstance.
        /// </summary>
        protected CFLDSDatastoreVersion2()                      
        {

        }

        //Function to get the WDSDatastoreVersion2 instance.
        public static CFLDSDatastoreVersion2 GetInstance()
        {
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CFLDSDatastoreVersion2();
            }

            return m_objDSInstance;
        }

        #region IFLDSDatastoreVersion1 Members

        public int GetUser(
            string strUserName, string strDomainName, out FLDSUserVersion2 objUser_export)
        {
            return CFLDSPersistenceManagerVersion2.GetInstance().GetUser(
                strUserName, strDomainName, out objUser_export);
        }

        #endregion

        #region IFLDSDatastoreVersion1 Members


        /// <summary>
        /// Converts a version 2 profile to version 3 purely by delegation; this instance holds no
        /// state of its own.
        /// </summary>
        public int ProfileUpgrade(FLDSUserVersion2 ProfileV2, out FLDSUserVersion3 ProfileV3)
        {
            return CFLDSPersistenceManagerVersion2.GetInstance().ProfileUpgrade(ProfileV2, out ProfileV3);
        }

        #endregion
    }
}
