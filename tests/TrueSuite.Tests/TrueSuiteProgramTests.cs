/*
 * Checks the built WPF program without running it, by reading the resource streams embedded in its
 * executable. ReadResources finds the executable from the test assembly's location and returns a
 * stream's entries as a dictionary. One test checks that compiled views and label strings are
 * present; the other saves a profile and checks that the export filter's first pattern matches the
 * extension of the file that was written.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using ProfileManagement;
using Xunit;

/// <summary>
/// The WPF program does not run here; these check what its build hands to WPF on Windows.
/// </summary>
[Collection("BioLayerStore")]
public class TrueSuiteProgramTests
{
    /// <summary>
    /// Assumes the test output sits five folders below the folder that holds 004_TrueSuite and uses
    /// the same configuration name; if a resource name is missing, the null stream makes the
    /// ResourceReader constructor throw.
    /// </summary>
    static Dictionary<string, object> ReadResources(string name)
    {
        string baseDir = Path.GetDirectoryName(typeof(TrueSuiteProgramTests).Assembly.Location);
        // For a base folder such as bin/Debug/net48, config becomes "Debug".
        string config = Path.GetFileName(Path.GetDirectoryName(baseDir));
        string exe = Path.Combine(baseDir, "..", "..", "..", "..", "..", "004_TrueSuite", "bin", config, "net48", "TrueSuite.exe");
        var entries = new Dictionary<string, object>();
        using (Stream stream = Assembly.LoadFile(Path.GetFullPath(exe)).GetManifestResourceStream(name))
        using (var reader = new ResourceReader(stream))
            foreach (DictionaryEntry entry in reader)
                entries[(string)entry.Key] = entry.Value;
        return entries;
    }

    [Fact]
    public void ViewsKeepTheirFoldersAndTheirLabelsHaveText()
    {
        // App.LoadTheme loads \Themes\Default.xaml; the views load by their folder too.
        var views = ReadResources("TrueSuite.g.resources");
        // Compiled views are stored as lowercase .baml keys that keep their folder paths.
        foreach (string view in new[] { "themes/default.baml", "mainwindow.baml", "controls/quicklaunch/quicklaunchsetting.baml", "dialogs/userregistration.baml" })
            Assert.Contains(view, views.Keys);

        var strings = ReadResources("TrueSuite.Properties.Resources.resources");
        foreach (string label in new[] { "txtRegisterSoftware", "txtNotShowAgain", "txtRegister", "txtRegisterHintMsg", "txtRegisterMsg1",
            "txtRegisterNowText", "txtRegisterLaterText", "txtSave", "txtCancel", "txtYes", "txtNo", "txtWinPwdSetUp", "txtResumeSetup",
            "txtSettingRestoreIcons", "txtRestoreIconsConfirm", "txtPrintAll", "txtFirstName", "txtLastName", "txtCountry", "txtEmail", "txtZip" })
            Assert.False(string.IsNullOrEmpty(strings.ContainsKey(label) ? strings[label] as string : null), label);
    }

    [Fact]
    public void ExportAndImportDialogsListTheFileThatAnExportWrites()
    {
        string dir = Path.Combine(Path.GetTempPath(), "filter-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            var collection = new UserProfileCollection();
            collection.UserProfiles.Add(new UserProfileVersion3());
            Assert.Equal(UserProfileStatus.Success, CPMPersistentManager.GetInstance().Save(collection, "pw", Path.Combine(dir, "name")));
            // The folder is new and holds only the saved file, so the first entry is the one Save
            // wrote.
            string written = Path.GetFileName(Directory.GetFiles(dir)[0]);

            // txtExportFilter: "description|pattern|description|pattern"; the first pattern is the profile type.
            string[] filter = ((string)ReadResources("TrueSuite.Properties.Resources.resources")["txtExportFilter"]).Split('|');
            // For a pattern such as "*.ext", trimming gives ".ext", so the file must be named
            // "name.ext".
            Assert.Equal("name" + filter[1].TrimStart('*'), written);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
