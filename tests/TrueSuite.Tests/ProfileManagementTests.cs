/*
 * Tests of CPMPersistentManager save and load, of CProfileManagement import, export, sync-ID read
 * and upgrade, and of ShortcutItemList. xUnit builds a new instance of the class for each test, so
 * the constructor gives every test its own temp folder and store file, and Dispose removes them.
 * The BioLayerStore collection stops these tests from running in parallel while they share the
 * static BioLayer.DataFile and the TBA_HOME registry value. The Website and Collection helpers
 * build a version-3 user with fixed sample data, and SaveFile writes it with the shared pass
 * phrase; each test then loads or imports that file and checks what comes back.
 */
using System;
using System.Collections;
using System.IO;
using BioLayerAdapter;
using Microsoft.Win32;
using ProfileManagement;
using Xunit;

namespace TrueSuite.Tests
{
    /// <summary>
    /// Profile export/import, sync-ID read, upgrade and the shortcut-icon list of 003 ProfileManagement.
    /// The install folder (TBA_HOME) is the test output folder, where the build puts the shipped data
    /// files; the BioLayer store is a file of this test class.
    /// </summary>
    [Collection("BioLayerStore")]
    public class ProfileManagementTests : IDisposable
    {
        private const string Pass = "correct horse";
        /// <summary>
        /// Per-test temp folder that holds both the saved profile file and the BioLayer store file.
        /// </summary>
        private readonly string m_strDir;

        public ProfileManagementTests()
        {
            // The "N" format gives 32 hex digits with no hyphens, so folders from different tests
            // and runs get distinct names.
            m_strDir = Path.Combine(Path.GetTempPath(), "pmtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_strDir);
            // Static setting: every BioLayer created from here on uses this file until Dispose
            // sets it back to null.
            BioLayer.DataFile = Path.Combine(m_strDir, "BioLayerStore.dat");
            string strHome = AppDomain.CurrentDomain.BaseDirectory;
            // Makes the stored value always end in a separator, so C:\out becomes C:\out\ while
            // C:\out\ stays as it is.
            if (!strHome.EndsWith(Path.DirectorySeparatorChar.ToString()))
                strHome += Path.DirectorySeparatorChar;
            // CreateSubKey opens the key or creates it if it is missing; writing under HKLM
            // usually needs administrator rights, so the test run needs them too.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Renvinia\\TrueSuite"))
            {
                key.SetValue("TBA_HOME", strHome);
            }
        }

        public void Dispose()
        {
            BioLayer.DataFile = null;
            // Only IOException is swallowed, so a file still held open leaves the folder behind
            // without failing the test; other errors still propagate.
            try { Directory.Delete(m_strDir, true); } catch (IOException) { }
        }

        private static WDSWebsiteVersion3 Website(string strDomain, string strSOAccount, params string[] accounts)
        {
            WDSWebsiteVersion3 site = new WDSWebsiteVersion3();
            site.Domain = strDomain;
            foreach (string strAccount in accounts)
            {
                WDSProfileVersion3 profile = new WDSProfileVersion3();
                profile.Account = strAccount;
                profile.Password = strAccount + "-pw";
                profile.FullAddr = "https://" + strDomain + "/login";
                site.AddProfile(profile);
            }
            site.SOAccount = strSOAccount;
            return site;
        }

        /// <summary>
        /// Builds one user with the given minor version, the given sites, one shown shortcut, and
        /// EDS data with an active, logged-on sync ID; the tests later read back the email, the
        /// shortcut count of 1 and the sync account.
        /// </summary>
        private static UserProfileCollection Collection(uint minorVersion, params WDSWebsiteVersion3[] sites)
        {
            UserProfileVersion3 user = new UserProfileVersion3();
            user.MinorVersion = minorVersion;
            foreach (WDSWebsiteVersion3 site in sites)
                user.WDSUser.AddWebsite(site);

            SDSWebShortcutVersion3 shortcut = new SDSWebShortcutVersion3();
            shortcut.Url = "https://www.example.com/";
            shortcut.FullAddr = "https://www.example.com/login";
            shortcut.Tip = "Example";
            shortcut.IsShowed = 1;
            user.SDSUser.AddWebShortcut(shortcut);

            user.EDSUser.Nickname = "kim";
            user.EDSUser.Email = "kim@example.com";
            user.EDSUser.SyncIDAccount = "kim@example.com";
            user.EDSUser.SyncIDPassword = "sync-pw";
            user.EDSUser.SyncIDIsActive = 1;
            user.EDSUser.SyncIDIsLogoned = 1;

            UserProfileCollection collection = new UserProfileCollection();
            collection.UserProfiles.Add(user);
            return collection;
        }

        private string SaveFile(UserProfileCollection collection)
        {
            string strFile = Path.Combine(m_strDir, "profile");
            // Save is given the path without an extension, while this helper returns the path with
            // ".tsd" added and the first test asserts that file exists, so Save is expected to add
            // that extension.
            Assert.Equal(UserProfileStatus.Success, CPMPersistentManager.GetInstance().Save(collection, Pass, strFile));
            return strFile + ".tsd";
        }

        private static WDSWebsiteVersion3 LoadedWebsite(UserProfileCollection collection, string strDomain)
        {
            WDSWebsiteVersion3 site;
            // GetWebsite is expected to return 1 when the domain is found and to hand the site
            // back through the out parameter.
            Assert.Equal(1, ((UserProfileVersion3)collection.UserProfiles[0]).WDSUser.GetWebsite(strDomain, out site));
            return site;
        }

        [Fact]
        public void SavedProfileLoadsBackAndRejectsWrongPassPhraseAndChangedBytes()
        {
            // Minor version 6 is the version the upgrade test expects after a load.
            UserProfileCollection original = Collection(6, Website("example.co.uk", "bob", "ann", "bob"));
            string strFile = SaveFile(original);
            Assert.True(File.Exists(strFile));

            UserProfileCollection loaded;
            Assert.Equal(UserProfileStatus.Success, CPMPersistentManager.GetInstance().Load(Pass, strFile, out loaded));
            // The loaded user is a different object, so matching hash codes pass only if the
            // profile type computes its hash from its contents.
            Assert.Equal(original.UserProfiles[0].GetHashCode(), loaded.UserProfiles[0].GetHashCode());
            UserProfileVersion3 user = (UserProfileVersion3)loaded.UserProfiles[0];
            Assert.Equal("bob", LoadedWebsite(loaded, "example.co.uk").SOAccount);
            Assert.Equal(1, user.SDSUser.WebShortcutsCount);
            Assert.Equal("kim@example.com", user.EDSUser.Email);

            // A wrong pass phrase must give its own status, different from the CRC error checked
            // below.
            Assert.Equal(UserProfileStatus.ImportPasswordError, CPMPersistentManager.GetInstance().Load("wrong", strFile, out loaded));

            byte[] bytes = File.ReadAllBytes(strFile);
            // Flips bits in the middle byte; for a 1000-byte file that is byte 500. Loading with
            // the right pass phrase must then report ImportCRCCheckError, which shows the load
            // checks the content as well as the key.
            bytes[bytes.Length / 2] ^= 0x5A;
            File.WriteAllBytes(strFile, bytes);
            Assert.Equal(UserProfileStatus.ImportCRCCheckError, CPMPersistentManager.GetInstance().Load(Pass, strFile, out loaded));
        }

        [Fact]
        public void ImportAndExportRefuseAUserWithoutWindowsSidWhileTheSyncIdIsReadFromTheFile()
        {
            string strFile = SaveFile(Collection(6, Website("example.com", "ann", "ann")));

            int effective;
            Assert.Equal(UserProfileStatus.Success,
                CProfileManagement.GetInstance().ImportUserProfile(Pass, strFile, (int)(ImportFlags.ImportUserProfile | ImportFlags.ImportUserShortCuts), out effective));
            // The import reports Success but an effective count of 0.
            Assert.Equal(0, effective);

            // The sync record is read from the file itself, with no account step.
            SyncID syncID;
            Assert.Equal(UserProfileStatus.Success, CProfileManagement.GetInstance().GetSyncIDFromUserProfile(Pass, strFile, out syncID));
            Assert.Equal("kim@example.com", syncID.Account);
            // In the same setup the export returns Error, while the sync-ID read above succeeds.
            Assert.Equal(UserProfileStatus.Error, CProfileManagement.GetInstance().ExportUserProfile(Pass, Path.Combine(m_strDir, "export")));
        }

        [Theory]
        [InlineData(1u)]
        [InlineData(2u)]
        [InlineData(3u)]
        [InlineData(4u)]
        public void UpgradeKeysWebsitesByRegistrableDomainAndKeepsTheirSingleSignOnAccount(uint minorVersion)
        {
            // The site is stored under the subdomain "mail.example.co.uk"; after the load upgrades
            // the file from minor version 1 to 4 up to 6, it must be found under "example.co.uk",
            // still with both profiles and with SOAccount bob.
            string strFile = SaveFile(Collection(minorVersion, Website("mail.example.co.uk", "bob", "ann", "bob")));

            UserProfileCollection loaded;
            Assert.Equal(UserProfileStatus.Success, CPMPersistentManager.GetInstance().Load(Pass, strFile, out loaded));
            UserProfileVersion3 user = (UserProfileVersion3)loaded.UserProfiles[0];
            Assert.Equal(6u, user.MinorVersion);
            WDSWebsiteVersion3 site = LoadedWebsite(loaded, "example.co.uk");
            Assert.Equal("bob", site.SOAccount);
            Assert.Equal(2, site.ProfilesCount);
        }

        [Fact]
        public void UpgradeWithoutVersion2StoresLeavesTheBioLayerStoreAsItWas()
        {
            BioLayer bioLayer = new BioLayer();
            WEBProfile profile = new WEBProfile();
            profile.Account = "ann";
            // Writes one profile and its single-sign-on account into the store file set up by the
            // constructor, so the store is not empty before the upgrade.
            Assert.True(bioLayer.SetProfiles("example.com", new System.Collections.Generic.List<WEBProfile> { profile }, 1));
            Assert.True(bioLayer.SetSOAccount("example.com", ref profile));
            // Snapshot of the store bytes; the byte-for-byte comparison after UpgradeUserProfile
            // shows the store content did not change.
            byte[] before = File.ReadAllBytes(BioLayer.DataFile);

            Assert.True(CProfileManagement.GetInstance().UpgradeUserProfile());

            Assert.Equal(before, File.ReadAllBytes(BioLayer.DataFile));
        }

        [Fact]
        public void ShortcutIconReferenceListLoadsFromTheShippedXml()
        {
            // The xml is read from the test output folder, and thumbnail names are taken relative
            // to the xml's own folder.
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shortcuts", "ShortcutsIconRef.xml");
            ArrayList items;
            Assert.True(new ShortcutItemList().LoadShortcutItemListFromXml(strFile, out items));
            Assert.NotEmpty(items);
            foreach (ShortcutItem item in items)
            {
                // Every item must have an https Uri, a non-empty UniqueID and a thumbnail file
                // that exists beside the xml.
                Assert.StartsWith("https://", item.Uri);
                Assert.False(string.IsNullOrEmpty(item.UniqueID));
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(strFile), item.ThumbnailFileName)));
            }
        }
    }
}
