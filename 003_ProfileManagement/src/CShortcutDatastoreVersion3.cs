/*
 * Gives callers one lazily created instance that hands shortcut profile calls to the shortcut
 * persistence manager's single instance. Import accepts either a version 3 shortcut user or a
 * version 2 quick-login user and commits it, and export reads a version 3 user by name and domain.
 * Results come back unchanged.
 */
using System;

namespace ProfileManagement
{
    public class CShortcutDatastoreVersion3 : IShortcutDatastoreVersion3
    {
        private static CShortcutDatastoreVersion3 m_objDSInstance;

        protected CShortcutDatastoreVersion3()
        {
        }

        public static CShortcutDatastoreVersion3 GetInstance()
        {
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CShortcutDatastoreVersion3();
            }
            return m_objDSInstance;
        }

        public Int32 ImportProfile(SDSUserVersion3 objUser)
        {
            return CSDSPersistenceManagerVersion3.GetInstance().Commit(objUser);
        }

        public Int32 ImportProfile(QLDSUserVersion2 objUser)
        {
            return CSDSPersistenceManagerVersion3.GetInstance().Commit(objUser);
        }

        public Int32 ExportProfile(String strUserName, String strDomainName, out SDSUserVersion3 objUser_export)
        {
            return CSDSPersistenceManagerVersion3.GetInstance().GetUser(strUserName, strDomainName, out objUser_export);
        }
    }
}
