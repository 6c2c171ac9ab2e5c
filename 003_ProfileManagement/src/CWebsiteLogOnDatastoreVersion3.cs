/*
 * Gives callers one lazily created instance, reachable only through GetInstance because the
 * constructor is private, that passes website logon calls to the version 3 persistence manager.
 * Import commits a user and passes the caller's overwrite value through as is. Export reads a user
 * by name and domain.
 */
using System;


using BioLayerAdapter;

namespace ProfileManagement
{
    public class CWebsiteLogOnDatastoreVersion3 : IWebsiteLogOnDatastoreVersion3
    {
        private static CWebsiteLogOnDatastoreVersion3 m_objDSInstance;

        private CWebsiteLogOnDatastoreVersion3()
        {
        }

        public static CWebsiteLogOnDatastoreVersion3 GetInstance()
        {
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CWebsiteLogOnDatastoreVersion3();
            }
            return m_objDSInstance;
        }

        public Int32 ImportProfile(WDSUserVersion3 objUser, Int32 iIsOverWrite)
        {
            return CWDSPersistenceManagerVersion3.GetInstance().Commit(objUser, iIsOverWrite);
        }
        public Int32 ExportProfile(String strUserName, String strDomainName, out WDSUserVersion3 objUser_export)
        {
            return CWDSPersistenceManagerVersion3.GetInstance().GetUser(strUserName, strDomainName, out objUser_export);
        }
    }
}
