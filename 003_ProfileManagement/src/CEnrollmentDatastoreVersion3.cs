/*
 * Gives callers one lazily created instance that hands every enrollment profile call to the
 * persistence manager's own single instance. Import commits a user with the caller's flags, the
 * sync-ID lookup reads by user object, and export reads by user name and domain. No input is
 * checked here, and each method returns the manager's Int32 result unchanged.
 */
using System;


using BioLayerAdapter;

namespace ProfileManagement
{
    public class CEnrollmentDatastoreVersion3 : IEnrollmentDatastoreVersion3
    {
        private static CEnrollmentDatastoreVersion3 m_objDSInstance;

        protected CEnrollmentDatastoreVersion3()
        {
        }

        public static CEnrollmentDatastoreVersion3 GetInstance()
        {
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CEnrollmentDatastoreVersion3();
            }
            return m_objDSInstance;
        }

        public Int32 ImportProfile(EDSUserVersion3 objUser, Int32 iflags)
        {
            return CEDSPersistenceManagerVersion3.GetInstance().Commit(objUser,iflags);
        }

        public Int32 GetSyncID(EDSUserVersion3 objUser, out SyncID objSyncID)
        {
            return CEDSPersistenceManagerVersion3.GetInstance().GetSyncID(objUser, out objSyncID);
        }

        public Int32 ExportProfile(String strUserName, String strDomainName, out EDSUserVersion3 objUser_export)
        {
            return CEDSPersistenceManagerVersion3.GetInstance().GetUser(strUserName, strDomainName, out objUser_export);
        }
    }
}
