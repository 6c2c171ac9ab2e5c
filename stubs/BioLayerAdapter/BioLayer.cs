// Stand-in for the native BioLayer data and sensor layer (BioLayerAdapter.BioLayer). It keeps, for the current
// user, website logons per domain with their single-sign-on account, application logons, the touch and
// application settings, the vCard, the sync records, the shortcuts, the quick launches per finger, the FV lists
// and the database credentials in one data file under the local application data folder, so that what one
// caller stores a later caller reads. The sensor side is not part of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Script.Serialization;
using System.Xml;
using Microsoft.Win32;

namespace BioLayerAdapter
{
    public class BioLayer
    {
        private const string InstallKey = "SOFTWARE\\Renvinia\\TrueSuite";
        private static readonly object s_lock = new object();
        private static string s_dataFile;

        // Second-level labels under which registrations are made (a small list of the common ones).
        private static readonly HashSet<string> s_publicSuffixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "co.uk", "org.uk", "ac.uk", "gov.uk", "me.uk", "ltd.uk", "plc.uk", "net.uk", "sch.uk", "nhs.uk",
            "com.au", "net.au", "org.au", "edu.au", "gov.au", "id.au", "asn.au",
            "co.nz", "org.nz", "net.nz", "ac.nz", "govt.nz", "geek.nz",
            "co.jp", "ne.jp", "or.jp", "ac.jp", "go.jp", "ad.jp", "ed.jp", "gr.jp", "lg.jp",
            "com.cn", "net.cn", "org.cn", "gov.cn", "edu.cn", "ac.cn",
            "com.tw", "net.tw", "org.tw", "edu.tw", "gov.tw", "idv.tw",
            "com.hk", "net.hk", "org.hk", "edu.hk", "gov.hk",
            "co.kr", "or.kr", "ne.kr", "ac.kr", "go.kr",
            "com.sg", "net.sg", "org.sg", "edu.sg", "gov.sg",
            "com.my", "net.my", "org.my", "com.ph", "com.vn", "co.th", "in.th", "co.id", "or.id", "ac.id",
            "co.in", "net.in", "org.in", "firm.in", "gen.in", "ind.in", "ac.in", "gov.in",
            "com.br", "net.br", "org.br", "gov.br", "com.mx", "org.mx", "gob.mx", "com.ar", "gob.ar",
            "com.co", "com.pe", "com.ve", "com.uy", "com.ec", "cl.cl",
            "co.za", "org.za", "gov.za", "ac.za", "co.il", "org.il", "ac.il", "gov.il",
            "com.tr", "net.tr", "org.tr", "gov.tr", "com.ua", "net.ua", "org.ua", "com.pl", "net.pl", "org.pl",
            "com.ru", "net.ru", "org.ru", "com.sa", "com.eg", "com.pk", "com.ng", "co.ke"
        };

        private List<string> m_lstOTPWhiteList = new List<string>();

        public BioLayer()
        {
        }

        /// <summary>
        /// The data file: BioLayer\BioLayerStore.dat under the local application data folder unless set
        /// elsewhere (tests keep their own store).
        /// </summary>
        public static string DataFile
        {
            get
            {
                if (!string.IsNullOrEmpty(s_dataFile))
                    return s_dataFile;
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BioLayer"), "BioLayerStore.dat");
            }
            set { s_dataFile = value; }
        }

        #region Store

        /// <summary>The logons kept for one website or application, with its single-sign-on account.</summary>
        [Serializable]
        private abstract class Logons
        {
            public string Domain = "";
            public string SOAccount = "";
        }

        [Serializable]
        private class Logons<T> : Logons where T : ILogonProfile
        {
            public List<T> Profiles = new List<T>();
        }

        [Serializable]
        private class WebSite : Logons<WEBProfile>
        {
            public uint LoginType;
            public uint ScreenType;
            public AuthenticationDisplayType Display = AuthenticationDisplayType.AUTH_DISPLAY_TYPE_ALL;
        }

        [Serializable]
        private class Application : Logons<APPProfile>
        {
        }

        [Serializable]
        private class Store
        {
            public List<WebSite> WebSites = new List<WebSite>();
            public List<Application> Applications = new List<Application>();
            public TouchControlSetting Touch = new TouchControlSetting();
            public APPControlSetting App = new APPControlSetting();
            public vCard Card = new vCard();
            // The layer always holds the user's own sync record, empty until the user signs in to sync.
            public List<SyncID> SyncIDs = new List<SyncID> { new SyncID() };
            public List<WEBShortcut> Shortcuts = new List<WEBShortcut>();
            public Dictionary<FingerType, List<WEBQL>> QuickLaunches = new Dictionary<FingerType, List<WEBQL>>();
            public Dictionary<FVType, List<string>> FV = new Dictionary<FVType, List<string>>();
            public Dictionary<CERTType, Cert> Certs = new Dictionary<CERTType, Cert>();
            public int ProfileVersion2State;
            public long ShortcutXmlTime;

            public WebSite FindWebSite(string strDomain)
            {
                return Find(WebSites, strDomain);
            }
        }

        private static TLogons Find<TLogons>(List<TLogons> list, string strDomain) where TLogons : Logons
        {
            return list.FirstOrDefault(l => string.Equals(l.Domain, strDomain, StringComparison.OrdinalIgnoreCase));
        }

        private static Store Load()
        {
            string strFile = DataFile;
            if (File.Exists(strFile))
            {
                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (fs.Length > 0)
                        return (Store)new BinaryFormatter().Deserialize(fs);
                }
            }
            return new Store();
        }

        private static void Save(Store store)
        {
            string strFile = DataFile;
            string strDir = Path.GetDirectoryName(strFile);
            if (!string.IsNullOrEmpty(strDir))
                Directory.CreateDirectory(strDir);
            string strTemp = strFile + ".tmp";
            using (FileStream fs = new FileStream(strTemp, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(fs, store);
            }
            if (File.Exists(strFile))
                File.Delete(strFile);
            File.Move(strTemp, strFile);
        }

        /// <summary>Reads the store and hands it to the action; a failure reads as false.</summary>
        private static bool Read(Func<Store, bool> action)
        {
            try
            {
                lock (s_lock)
                {
                    return action(Load());
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Reads the store, lets the action change it and writes it back when the action succeeds.</summary>
        private static bool Write(Func<Store, bool> action)
        {
            try
            {
                lock (s_lock)
                {
                    Store store = Load();
                    if (!action(store))
                        return false;
                    Save(store);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void Fill<T>(ref List<T> list, IEnumerable<T> items)
        {
            if (list == null)
                list = new List<T>();
            list.Clear();
            list.AddRange(items);
        }

        #endregion

        #region Credentials, settings, vCard, sync records

        /// <summary>
        /// The key material of one version-2 database, as the layer holds it; false when it holds none
        /// (nothing in this stand-in stores keys of those older databases).
        /// </summary>
        public bool GetCredential(CERTType type, ref Cert objCert)
        {
            Cert result = null;
            if (!Read(store => store.Certs.TryGetValue(type, out result)))
                return false;
            objCert = result;
            return true;
        }

        public bool GetSyncID(ref List<SyncID> listSyncID)
        {
            List<SyncID> items = null;
            if (!Read(store => { items = store.SyncIDs; return true; }))
                return false;
            Fill(ref listSyncID, items);
            return true;
        }

        public bool GetSetting(ref TouchControlSetting objSetting)
        {
            TouchControlSetting item = null;
            if (!Read(store => { item = store.Touch; return true; }))
                return false;
            objSetting = item;
            return true;
        }

        public bool GetSetting(ref APPControlSetting objSetting)
        {
            APPControlSetting item = null;
            if (!Read(store => { item = store.App; return true; }))
                return false;
            objSetting = item;
            return true;
        }

        public bool GetvCard(ref vCard objvCard)
        {
            vCard item = null;
            if (!Read(store => { item = store.Card; return true; }))
                return false;
            objvCard = item;
            return true;
        }

        public bool SetvCard(vCard objvCard)
        {
            if (objvCard == null)
                return false;
            return Write(store => { store.Card = objvCard; return true; });
        }

        public bool SetProfileVersion2State(int iState)
        {
            return Write(store => { store.ProfileVersion2State = iState; return true; });
        }

        #endregion

        #region FV lists

        public bool GetFV(FVType type, ref List<string> lstValues)
        {
            List<string> items = null;
            if (!Read(store => { store.FV.TryGetValue(type, out items); return true; }))
                return false;
            Fill(ref lstValues, items ?? new List<string>());
            return true;
        }

        public bool SetFV(FVType type, List<string> lstValues)
        {
            if (lstValues == null)
                return false;
            return Write(store => { store.FV[type] = new List<string>(lstValues); return true; });
        }

        #endregion

        #region Domains

        /// <summary>
        /// The registrable domain of a host name or address: "mail.example.co.uk" gives "example.co.uk",
        /// "www.example.com" gives "example.com". An IP address or a single label is its own domain.
        /// </summary>
        public bool GetTLDFromHostName(string strHostName, ref string strTLD)
        {
            string strHost = HostOf(strHostName);
            if (string.IsNullOrEmpty(strHost))
                return false;

            IPAddress address;
            string[] labels = strHost.Split('.');
            if (IPAddress.TryParse(strHost, out address) || labels.Length < 2 || labels.Any(l => l.Length == 0))
            {
                strTLD = strHost;
                return true;
            }

            int iKeep = 2;
            if (labels.Length >= 3 && s_publicSuffixes.Contains(labels[labels.Length - 2] + "." + labels[labels.Length - 1]))
                iKeep = 3;
            if (labels.Length < iKeep)
                iKeep = labels.Length;
            strTLD = string.Join(".", labels, labels.Length - iKeep, iKeep);
            return true;
        }

        /// <summary>The registrable domain of the host of a web address.</summary>
        public bool GetTLD(string strUrl, ref string strTLD)
        {
            return GetTLDFromHostName(strUrl, ref strTLD);
        }

        private static string HostOf(string strAddress)
        {
            if (string.IsNullOrEmpty(strAddress))
                return "";
            string strHost = strAddress.Trim().Replace('\\', '/');
            int iScheme = strHost.IndexOf("://", StringComparison.Ordinal);
            if (iScheme >= 0)
                strHost = strHost.Substring(iScheme + 3);
            int iEnd = strHost.IndexOfAny(new[] { '/', '?', '#' });
            if (iEnd >= 0)
                strHost = strHost.Substring(0, iEnd);
            int iAt = strHost.LastIndexOf('@');
            if (iAt >= 0)
                strHost = strHost.Substring(iAt + 1);
            if (!strHost.StartsWith("[", StringComparison.Ordinal))
            {
                int iPort = strHost.IndexOf(':');
                if (iPort >= 0)
                    strHost = strHost.Substring(0, iPort);
            }
            return strHost.TrimEnd('.').ToLowerInvariant();
        }

        /// <summary>The domains that hold website logons.</summary>
        public bool GetDomain(ProfileType type, ref List<string> lstDomains)
        {
            List<string> items = null;
            if (!Read(store => { items = store.WebSites.Select(w => w.Domain).ToList(); return true; }))
                return false;
            Fill(ref lstDomains, items);
            return true;
        }

        #endregion

        #region Logons

        public bool GetProfile(string strDomain, ref List<WEBProfile> lstProfiles)
        {
            List<WEBProfile> items = null;
            if (!Read(store =>
            {
                WebSite site = store.FindWebSite(strDomain);
                if (site == null)
                    return false;
                items = site.Profiles.Select(p => p.Copy()).ToList();
                return true;
            }))
                return false;
            Fill(ref lstProfiles, items);
            return true;
        }

        /// <summary>
        /// Stores the logons of a website. With iOverWrite non-zero they replace the stored ones; otherwise
        /// only accounts not yet stored are added.
        /// </summary>
        public bool SetProfiles(string strDomain, List<WEBProfile> lstProfiles, int iOverWrite)
        {
            return SetProfiles(strDomain, lstProfiles, iOverWrite, store => store.WebSites);
        }

        public bool SetProfiles(string strDomain, List<APPProfile> lstProfiles, int iOverWrite)
        {
            return SetProfiles(strDomain, lstProfiles, iOverWrite, store => store.Applications);
        }

        private bool SetProfiles<TLogons, T>(string strDomain, List<T> lstProfiles, int iOverWrite, Func<Store, List<TLogons>> list)
            where TLogons : Logons<T>, new() where T : ILogonProfile
        {
            if (string.IsNullOrEmpty(strDomain) || lstProfiles == null)
                return false;
            return Write(store =>
            {
                TLogons logons = Find(list(store), strDomain);
                if (logons == null)
                {
                    logons = new TLogons { Domain = strDomain };
                    list(store).Add(logons);
                }
                if (iOverWrite != 0)
                    logons.Profiles.Clear();
                foreach (T profile in lstProfiles)
                {
                    if (!logons.Profiles.Any(p => SameAccount(p.Account, profile.Account)))
                        logons.Profiles.Add((T)profile.Copy());
                }
                if (!logons.Profiles.Any(p => SameAccount(p.Account, logons.SOAccount)))
                    logons.SOAccount = "";
                return true;
            });
        }

        /// <summary>
        /// Stores logons of a website as they come from a browser: an account already stored gets the new
        /// password, form and address; a new account is added. The login and screen type and the
        /// authentication display are kept with the website.
        /// </summary>
        public bool SetProfile(string strDomain, List<WEBProfile> lstProfiles, uint iLoginType, uint iScreenType,
                               AuthenticationDisplayType displayType)
        {
            if (string.IsNullOrEmpty(strDomain) || lstProfiles == null)
                return false;
            return Write(store =>
            {
                WebSite site = store.FindWebSite(strDomain);
                if (site == null)
                {
                    site = new WebSite { Domain = strDomain };
                    store.WebSites.Add(site);
                }
                foreach (WEBProfile profile in lstProfiles)
                {
                    int index = site.Profiles.FindIndex(p => SameAccount(p.Account, profile.Account));
                    if (index >= 0)
                        site.Profiles[index] = profile.Copy();
                    else
                        site.Profiles.Add(profile.Copy());
                }
                site.LoginType = iLoginType;
                site.ScreenType = iScreenType;
                site.Display = displayType;
                return true;
            });
        }

        /// <summary>The single-sign-on logon of a website; false when it has none.</summary>
        public bool GetSOAccount(string strDomain, ref WEBProfile objProfile)
        {
            return GetSOAccount(strDomain, ref objProfile, store => store.WebSites);
        }

        public bool GetSOAccount(string strDomain, ref APPProfile objProfile)
        {
            return GetSOAccount(strDomain, ref objProfile, store => store.Applications);
        }

        private bool GetSOAccount<TLogons, T>(string strDomain, ref T objProfile, Func<Store, List<TLogons>> list)
            where TLogons : Logons<T> where T : ILogonProfile, new()
        {
            T result = default(T);
            if (!Read(store =>
            {
                TLogons logons = Find(list(store), strDomain);
                if (logons == null || string.IsNullOrEmpty(logons.SOAccount))
                    return false;
                T profile = logons.Profiles.FirstOrDefault(p => SameAccount(p.Account, logons.SOAccount));
                result = (profile != null) ? (T)profile.Copy() : new T { Account = logons.SOAccount };
                return true;
            }))
                return false;
            objProfile = result;
            return true;
        }

        /// <summary>Makes the given account the single-sign-on logon of a stored website.</summary>
        public bool SetSOAccount(string strDomain, ref WEBProfile objProfile)
        {
            return SetSOAccount(strDomain, objProfile, store => store.WebSites);
        }

        public bool SetSOAccount(string strDomain, ref APPProfile objProfile)
        {
            return SetSOAccount(strDomain, objProfile, store => store.Applications);
        }

        private bool SetSOAccount<TLogons, T>(string strDomain, T objProfile, Func<Store, List<TLogons>> list)
            where TLogons : Logons<T> where T : ILogonProfile
        {
            if (objProfile == null)
                return false;
            string strAccount = objProfile.Account ?? "";
            return Write(store =>
            {
                TLogons logons = Find(list(store), strDomain);
                if (logons == null)
                    return false;
                logons.SOAccount = strAccount;
                return true;
            });
        }

        /// <summary>The login type kept with a stored website; false when the website is not stored.</summary>
        public bool GetLoginType(string strDomain, ref uint iLoginType)
        {
            uint value = 0;
            if (!Read(store =>
            {
                WebSite site = store.FindWebSite(strDomain);
                if (site == null)
                    return false;
                value = site.LoginType;
                return true;
            }))
                return false;
            iLoginType = value;
            return true;
        }

        /// <summary>Keeps a login type with a stored website.</summary>
        public bool SetLoginType(string strDomain, uint iLoginType)
        {
            return Write(store =>
            {
                WebSite site = store.FindWebSite(strDomain);
                if (site == null)
                    return false;
                site.LoginType = iLoginType;
                return true;
            });
        }

        public bool SetAuthenticationDisplay(ProfileType type, string strDomain, AuthenticationDisplayType displayType)
        {
            return Write(store =>
            {
                WebSite site = store.FindWebSite(strDomain);
                if (site == null)
                    return false;
                site.Display = displayType;
                return true;
            });
        }

        private static bool SameAccount(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region One-time passwords

        /// <summary>
        /// The kind of one-time password the installation offers: the DWORD OTPType in the install key,
        /// beside TBA_HOME (absent: 0).
        /// </summary>
        public bool GetOTPType(ref uint iOTPType)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallKey))
                {
                    object value = (key != null) ? key.GetValue("OTPType") : null;
                    iOTPType = (value is int) ? (uint)(int)value : 0;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the white list of sites that take one-time passwords: a JSON object whose "WhiteList"
        /// array holds site addresses (strings, or objects with a "URL" member).
        /// </summary>
        public bool OTPReadJsonFile(string strFile)
        {
            try
            {
                if (!File.Exists(strFile))
                    return false;
                object root = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(strFile));
                IDictionary<string, object> dict = root as IDictionary<string, object>;
                object list = null;
                if (dict != null)
                {
                    foreach (KeyValuePair<string, object> pair in dict)
                    {
                        if (string.Equals(pair.Key, "WhiteList", StringComparison.OrdinalIgnoreCase))
                            list = pair.Value;
                    }
                }
                else
                {
                    list = root;
                }
                object[] entries = list as object[];
                if (entries == null)
                    return false;

                List<string> sites = new List<string>();
                foreach (object entry in entries)
                {
                    string strSite = entry as string;
                    IDictionary<string, object> item = entry as IDictionary<string, object>;
                    if (item != null)
                    {
                        foreach (KeyValuePair<string, object> pair in item)
                        {
                            if (string.Equals(pair.Key, "URL", StringComparison.OrdinalIgnoreCase))
                                strSite = pair.Value as string;
                        }
                    }
                    string strTLD = "";
                    if (GetTLDFromHostName(strSite, ref strTLD))
                        sites.Add(strTLD);
                }
                m_lstOTPWhiteList = sites;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Whether the site of an address or domain is on the white list read last.</summary>
        public bool OTPSearchURL(string strUrl)
        {
            string strTLD = "";
            if (!GetTLDFromHostName(strUrl, ref strTLD))
                return false;
            return m_lstOTPWhiteList.Any(s => string.Equals(s, strTLD, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Shortcuts and quick launches

        public bool GetShortcut(ref List<WEBShortcut> lstShortcuts)
        {
            List<WEBShortcut> items = null;
            if (!Read(store => { items = store.Shortcuts.Select(s => s.Copy()).ToList(); return true; }))
                return false;
            Fill(ref lstShortcuts, items);
            return true;
        }

        /// <summary>Replaces the stored shortcuts.</summary>
        public bool SetShortcuts(List<WEBShortcut> lstShortcuts)
        {
            if (lstShortcuts == null)
                return false;
            return Write(store => { store.Shortcuts = lstShortcuts.Select(s => s.Copy()).ToList(); return true; });
        }

        /// <summary>Replaces the quick launches of one finger.</summary>
        public bool SetQL(FingerType finger, List<WEBQL> lstQLs)
        {
            if (lstQLs == null || finger == FingerType.FINGER_UNKNOWN)
                return false;
            return Write(store =>
            {
                store.QuickLaunches[finger] = lstQLs.Select(q => new WEBQL { Url = q.Url, FullAddr = q.FullAddr }).ToList();
                return true;
            });
        }

        /// <summary>The quick launches of one finger.</summary>
        public bool GetQL(FingerType finger, ref List<WEBQL> lstQLs)
        {
            List<WEBQL> items = null;
            if (!Read(store => { store.QuickLaunches.TryGetValue(finger, out items); return true; }))
                return false;
            Fill(ref lstQLs, (items ?? new List<WEBQL>()).Select(q => new WEBQL { Url = q.Url, FullAddr = q.FullAddr }));
            return true;
        }

        /// <summary>
        /// The entry of the installed shortcut-icon reference list (TBA_HOME\Shortcuts\ShortcutsIconRef.xml)
        /// whose site is that of the address; false when the list has none.
        /// </summary>
        public bool GetShortcutIconRef(string strUrl, ref WEBShortcut objShortcut)
        {
            string strTLD = "";
            if (!GetTLDFromHostName(strUrl, ref strTLD))
                return false;
            try
            {
                foreach (WEBShortcut entry in ReadIconRefList())
                {
                    string strEntryTLD = "";
                    string strLoginTLD = "";
                    GetTLDFromHostName(entry.Url, ref strEntryTLD);
                    GetTLDFromHostName(entry.FullAddr, ref strLoginTLD);
                    if (string.Equals(strEntryTLD, strTLD, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(strLoginTLD, strTLD, StringComparison.OrdinalIgnoreCase))
                    {
                        objShortcut = entry;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Adds to the stored shortcuts every entry of the shortcut-icon reference list not yet among them
        /// (matched by Guid). With iCheckModified non-zero this happens only when the list file changed
        /// since the last check. True when the stored shortcuts changed.
        /// </summary>
        public bool CheckShortcutXML(int iCheckModified)
        {
            string strFile = IconRefListPath();
            if (strFile == null || !File.Exists(strFile))
                return false;
            long lModified = File.GetLastWriteTimeUtc(strFile).Ticks;
            bool bChanged = false;
            Write(store =>
            {
                if (iCheckModified != 0 && store.ShortcutXmlTime == lModified)
                    return false;
                store.ShortcutXmlTime = lModified;
                foreach (WEBShortcut entry in ReadIconRefList())
                {
                    if (!store.Shortcuts.Any(s => string.Equals(s.Guid, entry.Guid, StringComparison.OrdinalIgnoreCase)))
                    {
                        store.Shortcuts.Add(entry);
                        bChanged = true;
                    }
                }
                return true;
            });
            return bChanged;
        }

        private static string IconRefListPath()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallKey))
                {
                    string strHome = (key != null) ? key.GetValue("TBA_HOME") as string : null;
                    if (string.IsNullOrEmpty(strHome))
                        return null;
                    return Path.Combine(Path.Combine(strHome, "Shortcuts"), "ShortcutsIconRef.xml");
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static List<WEBShortcut> ReadIconRefList()
        {
            List<WEBShortcut> list = new List<WEBShortcut>();
            string strFile = IconRefListPath();
            if (strFile == null || !File.Exists(strFile))
                return list;
            string strDir = Path.GetDirectoryName(strFile);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strFile);
            XmlNodeList items = doc.SelectNodes("/ArrayOfShortcutItem/ShortcutItem");
            foreach (XmlNode item in items)
            {
                WEBShortcut entry = new WEBShortcut();
                entry.Url = Text(item, "Uri");
                entry.FullAddr = Text(item, "LoginUri");
                if (entry.FullAddr == "")
                    entry.FullAddr = entry.Url;
                entry.Tip = Text(item, "Title");
                entry.Guid = Text(item, "UniqueID");
                string strThumb = Text(item, "ThumbnailFileName");
                entry.IconRef = (strThumb != "") ? Path.Combine(strDir, strThumb) : "";
                entry.IsShowed = 1;
                entry.IsPreloaded = 1;
                entry.IsLocalize = string.Equals(Text(item, "RegionLocked"), "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                SHORTCUTCATEGORYType category;
                if (Enum.TryParse(Text(item, "Kind"), true, out category))
                    entry.CategoryType = category;
                else
                {
                    string strKind = "SHORTCUT_CATEGORY_" + Text(item, "Kind").ToUpperInvariant();
                    if (Enum.TryParse(strKind, out category))
                        entry.CategoryType = category;
                }
                uint ratio;
                entry.Ratio = uint.TryParse(Text(item, "Ratio"), out ratio) ? ratio : 1;
                list.Add(entry);
            }
            return list;
        }

        private static string Text(XmlNode node, string strName)
        {
            XmlNode child = node.SelectSingleNode(strName);
            return (child != null) ? child.InnerText.Trim() : "";
        }

        #endregion
    }
}
