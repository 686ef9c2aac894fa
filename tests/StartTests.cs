/*
 * Checks the game as the shared host launched it: assets and main menu on start, a setting written
 * to the preferences file and read back by ActivityMain.LoadSettings, and the help page driven
 * through the console. Each test ends on the main menu, so the next test in the collection finds
 * it there.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneAndroid;
using PeriluneCore.Utility;
using PeriluneCore.Utility.Enums;
using Xunit;

namespace Perilune.Tests;

/// <summary>
/// The program started from its launcher: the main menu, the saved settings and the help page.
/// </summary>
[Collection("Game")]
public class StartTests
{
    private readonly GameHost _host;

    public StartTests(GameHost host)
    {
        _host = host;
    }

    [Fact]
    public void StartsOnTheMainMenuWithEveryAssetLoaded()
    {
        Assert.Equal(GameState.MainMenu, _host.Field<GameState>("_gameState"));
        // Each non-public instance field of the game whose type is a graphics resource, model or
        // sprite font must hold a value.
        foreach (var field in typeof(PeriluneCore.PeriluneGame).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                     .Where(f => typeof(GraphicsResource).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(Model) || f.FieldType == typeof(SpriteFont)))
        {
            Assert.True(_host.Field<object>(field.Name) != null, field.Name + " was not loaded");
        }

        // The menu is drawn: its text colour shows inside the FLY! button.
        var fly = _host.Button("_mainMenu", "_flyRectangle");
        Assert.True(_host.Shows(Color.GreenYellow, fly));
    }

    [Fact]
    public void ASettingChangedByTouchIsSavedAndLoadedOnTheNextStart()
    {
        _host.Tap(_host.Button("_mainMenu", "_settingsRectangle"));
        Assert.Equal(GameState.Settings, _host.Field<GameState>("_gameState"));

        _host.Tap(_host.Button("_settingsMenu", "_spacecraftDetailValueRectangle"));
        _host.Tap(_host.Button("_settingsMenu", "_backRectangle"));
        Assert.Equal(GameState.MainMenu, _host.Field<GameState>("_gameState"));

        var saved = File.ReadAllLines(Path.Combine(_host.DataFolder, "Perilune", "preferences"));
        // Preferences are saved one per line as name=value, with the value stored as the enum's
        // integer.
        Assert.Contains($"SpacecraftDetail={(int)SpacecraftDetailSettingsValue.Low}", saved);
        // Terrain detail was not touched and must still be saved as High.
        Assert.Contains($"TerrainDetail={(int)TerrainDetailSettingsValue.High}", saved);

        // A new ActivityMain reads the same file through its non-public LoadSettings, as the next
        // start would.
        var nextStart = (SettingsParameters)typeof(ActivityMain).GetMethod("LoadSettings", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(new ActivityMain(), null);
        Assert.Equal(SpacecraftDetailSettingsValue.Low, nextStart.SpacecraftDetail);
        Assert.Equal(StarScaleSettingsValue.One, nextStart.StarScale);

        // Taps the same value again and goes back, so the game ends on the main menu for later
        // tests.
        _host.Tap(_host.Button("_mainMenu", "_settingsRectangle"));
        _host.Tap(_host.Button("_settingsMenu", "_spacecraftDetailValueRectangle"));
        _host.Tap(_host.Button("_settingsMenu", "_backRectangle"));
    }

    [Fact]
    public void HelpShowsThePageFollowsAnInPageLinkAndDoneReturnsToTheGame()
    {
        var output = new StringWriter();
        var originalOut = Console.Out;
        // Tapping help writes the page to standard output and reads choices from standard input,
        // so the test feeds "#score" and then an empty line.
        Console.SetIn(new StringReader("#score\n\n"));
        Console.SetOut(output);
        try
        {
            _host.Tap(_host.Button("_mainMenu", "_helpRectangle"));
        }
        finally
        {
            Console.SetOut(originalOut);
            // Input is set to an empty reader rather than the old one, so later reads get no
            // further lines.
            Console.SetIn(new StringReader(""));
        }

        var text = output.ToString();
        // The text from the last "Landing and score" heading onward is what was printed after the
        // link was followed.
        var afterLink = text.Substring(text.LastIndexOf("Landing and score", StringComparison.Ordinal));
        Assert.Contains("Flight set-up", text);
        // Set-up text appears in the full page but not after the link, showing the jump landed
        // past it.
        Assert.DoesNotContain("Flight set-up", afterLink);
        Assert.Contains("[Done]", afterLink);

        // Frames must still advance after help, showing the game loop kept running.
        var frames = _host.Frames;
        _host.WaitFrames(3);
        Assert.True(_host.Frames > frames);
        Assert.Equal(GameState.MainMenu, _host.Field<GameState>("_gameState"));
    }
}
