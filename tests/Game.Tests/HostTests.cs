using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HostTests
{
    internal static string NewDataFolder()
    {
        string d = Path.Combine(Path.GetTempPath(), "tk-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    [Fact]
    public void Host_starts_on_the_title_level_and_answers_its_commands()
    {
        var host = new GameHost(new[] { "--data", NewDataFolder() });
        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
        Assert.StartsWith("level Rfo_chi_begin", host.Execute("screen"));
        Assert.Equal("bye", host.Execute("quit"));
    }

    [Fact]
    public void A_remapped_button_is_kept_in_player_prefs_and_read_through_its_new_key()
    {
        new GameHost(new[] { "--data", NewDataFolder() });
        InputMapper.setTranslateButton("Fire1", "Fire2");
        Assert.Contains("Fire1=(Fire2);", PlayerPrefs.GetString("InputMapper_button"));
        Input.QueueKey(KeyCode.LeftAlt);
        Engine.Step();
        Assert.True(InputMapper.GetButton("Fire1"));
        InputMapper.setTranslateButton("Fire1", "Fire1");
    }
}
