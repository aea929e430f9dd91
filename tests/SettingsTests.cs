/*
 * Tests ApplicationSettings by constructing it directly over temporary folders, plus the log's
 * line format.
 */
using System;
using System.IO;
using Hobbyist_Core;
using Off_Helper_Core.SettingsService;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// A new GUID per instance keeps each test's files apart, since xUnit creates an instance for
    /// every test.
    /// </summary>
    readonly string _machine = Path.Combine(Path.GetTempPath(), "off-machine-" + Guid.NewGuid());
    readonly string _user = Path.Combine(Path.GetTempPath(), "off-user-" + Guid.NewGuid());

    [Fact]
    public void StoredSettingsReadBackAndUntickingTheCustomPortPutsTheDefaultBack()
    {
        var settings = new ApplicationSettings(_machine, _user);
        Assert.True(settings.NetworkPortIsDefault);
        settings.NetworkPort = 4321;
        // The "=" inside the value checks that Read splits only at the first "=".
        settings.Password = "pass=word";
        settings.PasswordEmpty = false;
        settings.TrayIcon = false;

        var reloaded = new ApplicationSettings(_machine, _user);
        Assert.Equal(4321, reloaded.NetworkPort);
        Assert.False(reloaded.NetworkPortIsDefault);
        Assert.Equal("pass=word", reloaded.Password);
        Assert.False(reloaded.PasswordEmpty);
        Assert.False(reloaded.TrayIcon);
        Assert.False(reloaded.SettingsCorrupted);

        // Writes DefaultNetworkPort through NetworkPort, which the fresh instance below reads
        // back.
        reloaded.NetworkPortIsDefault = true;
        Assert.Equal(ApplicationSettings.DefaultNetworkPort, new ApplicationSettings(_machine, _user).NetworkPort);
    }

    [Fact]
    public void AnUnreadableSettingsFileIsResetToTheDefaults()
    {
        Directory.CreateDirectory(_machine);
        // int.Parse throws on this value, so the constructor resets every setting, PasswordEmpty
        // included, and writes the defaults.
        File.WriteAllText(Path.Combine(_machine, "settings.txt"), "NetworkPort=not a number\nPasswordEmpty=False\n");

        var settings = new ApplicationSettings(_machine, _user);
        Assert.True(settings.SettingsCorrupted);
        Assert.True(settings.PasswordEmpty);
        Assert.Equal(ApplicationSettings.DefaultNetworkPort, settings.NetworkPort);
        // The reset rewrote the file, so a second load reads cleanly.
        Assert.False(new ApplicationSettings(_machine, _user).SettingsCorrupted);
    }

    [Fact]
    public void LogMessageAppendsADatedLine()
    {
        // DataFolder is static, so the log stays redirected here for the rest of the run.
        PathHelper.DataFolder = _machine;
        LogHelper.LogMessage("first");
        LogHelper.LogMessage("Advertised service not found");

        var lines = File.ReadAllLines(PathHelper.LogPath);
        Assert.Equal(2, lines.Length);
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d Advertised service not found$", lines[1]);
    }
}
