/*
 * Tests the private adapter against a live library: an identity property written through a
 * TAP_Identity wrapper is read back and deleted, and a TrueSync session is analyzed, synchronized
 * and freed. The sync callback refuses the email object on the first pass and accepts everything
 * on the second.
 */
using System.Collections.Generic;
using TrueAPIAdapter;
using TrueAPIPrivateAdapter;
using TrueAPIPrivateAdapter.TrueSync;
using Xunit;

[Collection("TA-SharedLib")]
public class TrueAPIPrivateAdapterTests
{
    [Fact]
    public void IdentityPropertiesSetReadDelete()
    {
        using (TAP_TrueAPI api = new TAP_TrueAPI())
        {
            // The wrapper and CurrentIdentity share one identity, so a value set through one can
            // be read through the other.
            TAP_Identity id = new TAP_Identity(api.CurrentIdentity);
            id.SetProperty(TA_Identity_Property.TA_Id_Email, "jürgen@example.org");
            Assert.Equal("jürgen@example.org", api.CurrentIdentity.GetProperty(TA_Identity_Property.TA_Id_Email));
            id.DeleteProperty(TA_Identity_Property.TA_Id_Email);
            // Deleting a property that is already gone throws NoEntry.
            TA_Exception ex = Assert.Throws<TA_Exception>(() => id.DeleteProperty(TA_Identity_Property.TA_Id_Email));
            Assert.Equal((short)TA_ErrorKinds.TA_Err_NoEntry, ex.Error.Code);
        }
    }

    [Fact]
    public unsafe void SyncSessionSynchronizesAndFrees()
    {
        using (TAP_TrueAPI api = new TAP_TrueAPI())
        {
            TAP_Identity id = api.CreateIdentity("sync-user");
            try
            {
                id.SetProperty(TA_Identity_Property.TA_Id_FullName, "Ana");
                id.SetProperty(TA_Identity_Property.TA_Id_Email, "ana@example.org");
                bool refuseEmail = true;
                List<TAP_SyncObj> seen = new List<TAP_SyncObj>();
                // Callbacks that are not object callbacks are accepted; each object is wrapped
                // from Param and recorded, and the email object is refused while refuseEmail is
                // set.
                TAP_SyncSession session = new TAP_TrueSync(id).Open((sender, e) =>
                {
                    if (e.Type != TAP_SyncCallback.TA_SyncCallback_Object) return true;
                    TAP_SyncObj o = new TAP_SyncObj((NativeAPI.TA_SyncObj*)e.Param);
                    seen.Add(o);
                    return !(refuseEmail && o.Id == (int)TA_Identity_Property.TA_Id_Email);
                });

                TAP_SyncObjArray objects = session.Analyze(TAP_SyncClass.TA_SyncClass_All);
                // One refused object makes Synchronize return false; both properties were offered,
                // and the refused one is flagged NeedsResolve.
                Assert.False(session.Synchronize(objects));
                Assert.Equal(2, seen.Count);
                Assert.True(seen.Find(o => o.Id == (int)TA_Identity_Property.TA_Id_Email).NeedsResolve);

                refuseEmail = false;
                objects = session.Analyze(TAP_SyncClass.TA_SyncClass_All);
                Assert.True(session.Synchronize(objects));
                // An empty object array is rejected with an exception.
                Assert.Throws<TA_Exception>(() => session.Synchronize(new TAP_SyncObjArray()));

                // Key is read before Free, because after Free the session can no longer be found
                // by it; Free also clears the caller's array reference, and a second Dispose does
                // not throw.
                System.IntPtr key = session.Key;
                session.Free(ref objects);
                Assert.Null(objects);
                Assert.Null(TAP_SyncSession.Find(key));
                session.Dispose();
                session.Dispose();
            }
            finally { id.Delete(); }
        }
    }
}
