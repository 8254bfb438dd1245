/*
 * Tests the start menu by driving the game the way a player would. Each test writes PlayerPrefs
 * keys with Set, builds a Game with Start and sends text commands such as "press X" or "set X v"
 * through Do. It then checks UI objects found by name, Host.Scene and the log of host events.
 * Calling Start again within a test builds a new Game on the same prefs file, which is how values
 * kept between launches are checked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Play
{
    [Fact]
    public void MenuOpensWithItsTextsAndNoRestartWithoutProgress()
    {
        // With empty prefs there is no last-score line, the restart button is light grey and
        // pressing it opens no confirm dialog.
        Start();
        Assert.Equal("States Quiz", Text("menuTitle"));
        Assert.Equal("Begin the tour of the fifty states", Text("menuStartExtra"));
        Assert.Null(Find("menuLastTxt"));
        Assert.Equal(new Color(0.9f, 0.9f, 0.9f), Image("restartButt"));
        Do("press restartButt");
        Assert.Null(Find("menuConfirm"));

        // Only the score keys are seeded here, and the rebuilt menu picks them up from the shared
        // prefs file.
        Set(("LastScore", 40), ("BestScore", 60));
        Start();
        Assert.Equal("Last score: 40", Text("menuLastTxt"));
        Assert.Equal("Best score: 60", Text("menuBestTxt"));
    }

    [Fact]
    public void StartShowsTheLoadingScreenAndLoadsTheMap()
    {
        Start();
        // The button's onClick is invoked directly here. Immediately after the click, the loading
        // overlay is shown and the start button is hidden, before any time passes.
        Find("startButt").GetComponent<Button>().onClick.Invoke();
        Assert.True(Find("menuLoading") && Find("white") && !Find("startButt"));
        Assert.Contains("[sound] Click at 1", log);
        // The scene changes only once time advances, and a tenth of a second is enough for scene 1
        // to load.
        game.Wait(0.1f);
        Assert.Equal(1, Host.Scene);
    }

    [Fact]
    public void RestartAsksThenWipesTheProgress()
    {
        // Score, inventory and tutorial or bonus flags are all seeded so that the wipe can be
        // checked for each kind of key.
        Set(("EN0", 4), ("EN40", 4), ("Coins", 3), ("Hours", 2), ("TutMap", 1), ("TutQuiz", 1), ("NoBonus", 1));
        Start();
        Do("press restartButt");
        Assert.True(Find("menuConfirm") && !Find("startButt"));
        Do("press menuNo");
        Assert.True(!Find("menuConfirm") && Find("startButt"));
        // "Yes" both wipes the progress and loads the map. TutMap was seeded as 1, yet the map
        // tutorial text appears, so the tutorial flags are reset too.
        Do("press restartButt", "press menuYes");
        Assert.Equal(1, Host.Scene);
        // GetInt returns 0 for a missing key, so this sum passes whether the keys were deleted or
        // set to zero.
        Assert.Equal(0, PlayerPrefs.GetInt("EN0") + PlayerPrefs.GetInt("EN40") + PlayerPrefs.GetInt("Coins") + PlayerPrefs.GetInt("Hours"));
        Assert.False(PlayerPrefs.HasKey("TutQuiz") || PlayerPrefs.HasKey("NoBonus"));
        Assert.Equal("The map", Text("tutorialTxt"));
    }

    [Fact]
    public void OptionsAreKeptAndBackOnTheNextStart()
    {
        Set(("TutMap", 1));
        Start();
        Do("press optionsButt");
        Assert.True(Find("soundSlider") && !Find("startButt"));
        // Turning music off drops its slider to 0 and stops MenuMusic as the latest log entry.
        Do("press musicToggle");
        Assert.Equal(0, Find("musicSlider").GetComponent<Slider>().value);
        Assert.Equal("[music stops] MenuMusic", log[^1]);
        // Speed 3 shows the "Fast" label, and quality 0 is applied to QualitySettings at once.
        Do("set soundSlider 0.5", "set speedSlider 3", "set qualitySlider 0", "press tutToggle");
        Assert.Equal("Fast", Text("menuSpeed"));
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Do("press tutToggle");
        Assert.False(PlayerPrefs.HasKey("TutMap"));
        Do("press menuButt");
        Assert.True(!Find("soundSlider") && Find("startButt"));

        // Quality is moved to 2 by hand, so reading 0 after the restart proves the saved value was
        // reapplied.
        QualitySettings.SetQualityLevel(2, true);
        // The log length is recorded so that only entries from the second start are searched for
        // music playback.
        int n = log.Count;
        Start();
        Do("press optionsButt");
        Assert.False(Find("musicToggle").GetComponent<Toggle>().isOn);
        Assert.Equal(0.5f, Find("soundSlider").GetComponent<Slider>().value);
        Assert.Equal(3, Find("speedSlider").GetComponent<Slider>().value);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.DoesNotContain(log.Skip(n), l => l.StartsWith("[music]"));
    }

    [Fact]
    public void SlidersAndTogglesStayCoupled()
    {
        Start();
        Do("press optionsButt", "set soundSlider 0");
        Assert.False(Find("soundToggle").GetComponent<Toggle>().isOn);
        // Turning the toggle back on while the slider sits at 0 raises the slider to 0.01.
        Do("press soundToggle");
        Assert.Equal(0.01f, Find("soundSlider").GetComponent<Slider>().value);
        // When the slider was above 0, turning music off and on restores the earlier 0.6 and
        // restarts the music at that volume.
        Do("set musicSlider 0.6", "press musicToggle", "press musicToggle");
        Assert.Equal(0.6f, Find("musicSlider").GetComponent<Slider>().value);
        Assert.Equal("[music] MenuMusic at 0.6", log[^1]);
        Do("press menuButt", "press startButt");
        Assert.Contains("[sound] Click at 0.01", log);
    }

    [Fact]
    public void CopyrightOpensTheMenuUrl()
    {
        Start();
        Do("press copyButt");
        Assert.Contains("[url] https://example.com/states-quiz/copyright", log);
    }

    [Fact]
    public void ChangeLanguageRecoloursRestartFromTheSavedProgress()
    {
        Set(("EN0", 0));
        Start();
        Assert.Equal(new Color(0.9f, 0.9f, 0.9f), Image("restartButt"));
        // Coins is written after the menu was built. The language change re-reads progress, so the
        // restart colour and start caption update without a new Start.
        Set(("Coins", 1));
        Do("press languageButt");
        Assert.Equal(new Color(0, 2f / 3, 1), Image("restartButt"));
        Assert.Equal("Continue your tour", Text("menuStartExtra"));
    }

    [Fact]
    public void QuitEndsTheProgramAndWipesOnlyWhenAsked()
    {
        Set(("Speed", 3));
        Start();
        // game.Do returns false once the game has quit, and an ordinary quit keeps the Speed key.
        Assert.False(game.Do("press exitButt"));
        Assert.Contains("[quit]", log);
        Assert.True(PlayerPrefs.HasKey("Speed"));

        // Quitting stays set after a quit, so it is cleared by hand before each new Game.
        Host.Quitting = false;
        // "--wip" exposes the wipe and startLevel options. Quitting after pressing wipe deletes
        // the saved keys.
        Start("--wip");
        Do("press optionsButt", "press wipe", "press menuButt", "press exitButt");
        Assert.False(PlayerPrefs.HasKey("Speed"));

        Host.Quitting = false;
        Start("--wip");
        Assert.False(game.Do("key Escape"));
    }

    [Fact]
    public void StartLevelOpensTheMapWithThatManyStatesFinished()
    {
        Set(("TutStop", 1));
        Start("--wip");
        // startLevel 5 marks the first five states finished. EN4 is 10, the same value Finished(5)
        // writes for index 4: 10 + 2*(4/5) = 10.
        Do("press optionsButt", "set startLevel 5", "press menuButt", "press startButt");
        Assert.Equal(Map.endColor, Colour("Connecticut"));
        Assert.Equal(10, PlayerPrefs.GetInt("EN4"));
        Assert.Equal(Map.startColor, Colour("Massachusetts"));
        Assert.False(PlayerPrefs.HasKey("Level"));
    }
}
