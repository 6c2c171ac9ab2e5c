/*
 * Gives callers one lazily created instance, reachable only through GetInstance because the
 * constructor is private, that passes website logon calls to the version 2 persistence manager.
 * GetUser reads a version 2 profile by name and domain. ProfileUpgrade has the same manager turn a
 * version 2 profile into a version 3 one and returns its result unchanged.
 */
using System;


using BioLayerAdapter;

namespace ProfileManagement
{
    public class CWebsiteLogOnDatastoreVersion2 : IWebsiteLogOnDatastoreVersion2
    {
        private static CWebsiteLogOnDatastoreVersion2 m_objDSInstance;

        private CWebsiteLogOnDatastoreVersion2()
        {
        }

        public static CWebsiteLogOnDatastoreVersion2 GetInstance()
        {
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CWebsiteLogOnDatastoreVersion2();
            }
            return m_objDSInstance;
        }

        public Int32 GetUser(String strUserName, String strDomainName, out WDSUserVersion2 objUser_export)
        {
            return CWDSPersistenceManagerVersion2.GetInstance().GetUser(strUserName, strDomainName, out objUser_export);
        }
        public Int32 ProfileUpgrade(WDSUserVersion2 ProfileV2, out WDSUserVersion3 ProfileV3)
        {
            return CWDSPersistenceManagerVersion2.GetInstance().ProfileUpgrade(ProfileV2, out ProfileV3);
        }

    }
}
