using System.Xml.XPath;
using TSLogAdapter;

namespace ProfileManagement
{
    /// <summary>
    /// Forwards import and export to the CFLDSPersistenceManagerVersion3 instance and returns its
    /// result codes unchanged.
    /// </summary>
    public class CFLDSDatastoreVersion3 : IFLDSDatastoreVersion3
    {
        //Static DataStore instance, acting as a singleton.
        private static CFLDSDatastoreVersion3 m_objDSInstance = null;

        /// <summary>
        /// The constructor is protected so that callers go through GetInstance.
        /// </summary>
        protected CFLDSDatastoreVersion3()                       
        {

        }

        //Function to get the WDSDatastoreVersion3 instance.
        public static CFLDSDatastoreVersion3 GetInstance()
        {
            // The instance is created on the first call and reused afterwards.
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CFLDSDatastoreVersion3();
            }

            return m_objDSInstance;
        }

        #region IFLDSDatastoreVersion1 Members

        //Function to commit new data into a FLDS datastore object.
        public int ImportProfile(FLDSUserVersion3 objUser)
        {
            return CFLDSPersistenceManagerVersion3.GetInstance().Commit(objUser);
        }

        public int ExportProfile(
            string strUserName, string strDomainName, out FLDSUserVersion3 objUser_export)
        {
            return CFLDSPersistenceManagerVersion3.GetInstance().GetUser(
                strUserName, strDomainName, out objUser_export);
        }

        #endregion
    }
}
