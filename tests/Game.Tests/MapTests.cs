/*
 * Plays the map scene through the Play harness and checks state selection, titles and scores, and
 * the colours that show progress and open or locked states. It also covers items over cities, quiz
 * results returned through PlayerPrefs, the end of the tour and of the demo, and the menu and
 * restart buttons. Progress is seeded with Set, Finished and PlayerPrefs before Start, and results
 * are read from texts, colours, PlayerPrefs, the log and Host.Scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MapTests : Play
{
    /// <summary>
    /// State names in file order, taken as the first ';' field of each line of Lang/Regions-EN; the
    /// group test indexes this array by the number of finished states.
    /// </summary>
    private static readonly string[] States = (Resources.Load("Lang/Regions-EN") as TextAsset).text.Split('\n').Select(l => l.Split(';')[0]).ToArray();

    /// <summary>
    /// The colour of a locked state: startColor with its red, green and blue each scaled by
    /// Map.colorMult.
    /// </summary>
    private static Color Locked()
    {
        Color c = Map.startColor;
        return new Color(c.r * Map.colorMult, c.g * Map.colorMult, c.b * Map.colorMult);
    }

    [Fact]
    public void MapOpensWithScoresColoursAndItsTutorialOnce()
    {
        Set(("EN0", 3));
        Start();
        Do("press startButt");
        Assert.Equal("United States", Text("mapTitle"));
        Assert.Equal("Score: 3", Text("scoreText"));
        Assert.Equal(Color.Lerp(Map.startColor, Map.midColor, 3f / 5), Colour("Delaware"));
        Assert.Equal(Locked(), Colour("Pennsylvania"));
        Assert.True(Find("arrowEN") && Find("tutorial"));
        // The tutorial holds time at 0, and a tap on a state while it is open leaves the title
        // unchanged; Escape then closes it and sets the time scale back to 1.
        Assert.Equal(0, Time.timeScale);
        Do("tap Delaware");
        Assert.Equal("United States", Text("mapTitle"));
        Do("key Escape");
        Assert.True(!Find("tutorial") && Time.timeScale == 1);

        // After a second start the tutorial stays closed, so it shows only once.
        Start();
        Do("press startButt");
        Assert.Null(Find("tutorial"));
    }

    [Fact]
    public void TappingAStateSelectsItAndTheTitleReturnsToTheMap()
    {
        Select("Delaware");
        Assert.Equal("Delaware", Text("mapTitle"));
        Assert.Equal("Score: 0/10", Text("scoreText"));
        Assert.NotNull(Find("Dover_city"));
        Assert.Null(Find("Trenton_city"));
        Assert.Contains("[sound] Click at 1", log);
        Do("press titleButt");
        Assert.Equal("United States", Text("mapTitle"));
        Assert.Null(Find("Dover_city"));
    }

    [Fact]
    public void ItemsAppearOverTheCitiesWithNewsAndFlyAwayUntaken()
    {
        Select("Delaware", coin: 1);
        string coin = WaitFor("Coin");
        Map.coinFrq = 0;
        // A coin is named after its city, with _Coin in place of _city, and it sits at that city's
        // x.
        Assert.Equal(Find(coin.Replace("_Coin", "_city")).transform.position.x, Find(coin).transform.position.x);
        Assert.Contains("[sound] News at 0.5", log);
        Assert.Contains(Text("newsBarText"), (Resources.Load("Lang/CoinNews-EN") as TextAsset).text);
        // At 10 seconds the untaken coin is still there but the news bar has gone; by 14 seconds
        // the coin has gone too.
        game.Wait(10);
        Assert.NotNull(Find(coin));
        Assert.Null(Find("newsBar"));
        game.Wait(4);
        Assert.Null(Find(coin));
    }

    [Fact]
    public void ItemsSkipACityWhoseModelIsMissing()
    {
        Set(("TutStop", 1));
        Start();
        Host.LoadScene(1);
        // Renaming Dover_city to Dover leaves Dover with no _city model, so with only questions
        // switched on, the question appears at Wilmington.
        Find("Delaware").transform.Cast<Transform>().Single(t => t.name == "Dover_city").name = "Dover";
        Do("tap Delaware");
        Map.qFrq = 1;
        Map.coinFrq = Map.hourFrq = 0;
        game.Wait(5);
        Assert.Equal("Wilmington_Quest", Item("Question"));
    }

    [Fact]
    public void TappingCoinsAndHoursCountsThemAndScores()
    {
        Select("Delaware", coin: 1);
        Do("tap " + WaitFor("Coin"));
        Assert.Equal("001", Text("coinsTxt"));
        Assert.Equal(1, PlayerPrefs.GetInt("Coins"));
        Assert.Equal("Score: 1/10", Text("scoreText"));
        Map.hourFrq = 1;
        game.Wait(2);
        Do("tap " + WaitFor("Hour"));
        Assert.Equal("001", Text("hoursTxt"));
        Assert.Equal("Score: 2/10", Text("scoreText"));
    }

    [Fact]
    public void TappingAQuizOrABonusItemOpensTheQuiz()
    {
        Select("Delaware", quiz: 1);
        Do("tap " + WaitFor("Question"));
        Assert.Equal(2, Host.Scene);
        Assert.Equal("Delaware", Text("refTitle"));

        // Removes the Refname quiz reference, so the next map start has no Delaware result to
        // score.
        PlayerPrefs.DeleteKey("Refname");
        Finished(35);
        Select("Nevada", bonus: 1);
        Do("tap " + WaitFor("General"));
        Assert.Equal(2, Host.Scene);
        Assert.Equal("Bonus question", Text("refTitle"));
    }

    [Fact]
    public void TheQuizAnswerIsScoredBackOnTheMap()
    {
        Select("Delaware", quiz: 1);
        Do("tap " + WaitFor("Question"));
        game.Wait(2.5f);
        Do("press " + Right());
        game.Wait(7);
        Assert.Equal(1, Host.Scene);
        Assert.Equal("Score: 8/10", Text("scoreText"));
        Assert.Equal("+8", Text("deltaText"));
    }

    /// <summary>
    /// Traced with Refname set to Delaware: no bonus and answer 3 leave EN0 at 7, a bonus with
    /// answer 3 gives 11, and no bonus with answer 0 gives -2, so a state's score can drop below
    /// zero.
    /// </summary>
    [Theory]
    [InlineData(0, 3, 7)]
    [InlineData(1, 3, 11)]
    [InlineData(0, 0, -2)]
    public void AQuizResultScoresOnce(int bonus, int answer, int score)
    {
        Set(("TutStop", 1), ("Refbonus", bonus), ("Refanswer", answer));
        PlayerPrefs.SetString("Refname", "Delaware");
        Start();
        Do("press startButt");
        Assert.Equal(score, PlayerPrefs.GetInt("EN0"));
        // Both keys are deleted once scored, so a later start does not score the same result
        // again.
        Assert.False(PlayerPrefs.HasKey("Refname") || PlayerPrefs.HasKey("Refanswer"));
    }

    [Fact]
    public void AFullStateFinishesAndUnlocksTheNextGroup()
    {
        // EN0 at 9 plus one coin gives Delaware 10, a full state; the map returns to the whole
        // country, New Jersey opens and Georgia stays locked.
        Set(("EN0", 9));
        Select("Delaware", coin: 1);
        Do("tap " + WaitFor("Coin"));
        Assert.Equal("United States", Text("mapTitle"));
        Assert.Equal(Map.endColor, Colour("Delaware"));
        Assert.Equal(Map.startColor, Colour("New Jersey"));
        Assert.Equal(Locked(), Colour("Georgia"));
        Assert.Null(Find("arrowEN"));
    }

    /// <summary>
    /// finished is how many states Finished marks full, and locked is the index just past the group
    /// they open; for example, one full state opens the second and third states, while the fourth
    /// stays locked.
    /// </summary>
    [Theory]
    [InlineData(1, 3)]
    [InlineData(3, 6)]
    [InlineData(6, 10)]
    [InlineData(10, 15)]
    [InlineData(15, 20)]
    [InlineData(45, 50)]
    public void GroupsUnlockWhenTheGroupBeforeIsFull(int finished, int locked)
    {
        Finished(finished);
        Set(("TutStop", 1));
        Start();
        Do("press startButt");
        Assert.Equal(Map.endColor, Colour(States[finished - 1]));
        Assert.Equal(Map.startColor, Colour(States[finished]));
        Assert.Equal(Map.startColor, Colour(States[locked - 1]));
        // When the opened group ends the list, no state follows it to check.
        if (locked < States.Length)
            Assert.Equal(Locked(), Colour(States[locked]));
    }

    [Fact]
    public void AStateBelowZeroTakesTheDebtFromEarlierStates()
    {
        // Trace: New Jersey's EN2 of 1 takes the -2 result and stands at -1; going back to the map
        // moves that debt to Delaware, so EN2 becomes 0 and EN0 drops from 10 to 9, which unfills
        // Delaware and locks New Jersey again.
        Set(("EN0", 10), ("EN2", 1), ("TutStop", 1), ("Refbonus", 0), ("Refanswer", 0));
        PlayerPrefs.SetString("Refname", "New Jersey");
        Start();
        Do("press startButt");
        Assert.Equal(-1, PlayerPrefs.GetInt("EN2"));
        Do("press titleButt");
        Assert.Equal(0, PlayerPrefs.GetInt("EN2"));
        Assert.Equal(9, PlayerPrefs.GetInt("EN0"));
        Assert.Equal("Score: 9", Text("scoreText"));
        Assert.Equal(Map.midColor, Colour("Delaware"));
        Assert.Equal(Locked(), Colour("New Jersey"));
        Assert.NotNull(Find("arrowEN"));
    }

    [Fact]
    public void FinishingTheLastStateEndsTheTourWithTheScore()
    {
        Finished(50);
        Set(("EN49", 27), ("Coins", 2), ("Hours", 1), ("BestScore", 2000));
        Select("Hawaii", coin: 1);
        Do("tap " + WaitFor("Coin"));
        Assert.Contains("[animation] Main Camera: CameraFlyBy", log);
        Assert.Contains("[particles] fireworks", log);
        Assert.Contains("[animation] avatar: Waving", log);
        Assert.Null(Find("menuButt"));
        game.Wait(1.5f);
        Assert.EndsWith("Your score: 954", Text("tutorialBody"));
        Assert.Equal(954, PlayerPrefs.GetInt("LastScore"));
        // The lower final score of 954 leaves the stored BestScore of 2000 unchanged.
        Assert.Equal(2000, PlayerPrefs.GetInt("BestScore"));
        Do("press tutClose");
        Assert.Equal(0, Host.Scene);
        Assert.Equal("Last score: 954", Text("menuLastTxt"));
        Assert.False(PlayerPrefs.HasKey("EN0"));
    }

    [Fact]
    public void TheDemoEndsAfterItsState()
    {
        Set(("EN0", 10), ("TutStop", 1));
        // With --demo 1, returning from Pennsylvania to the map shows the end-of-demo panel, and
        // closing it goes to the menu, scene 0.
        Start("--demo", "1");
        Do("press startButt", "tap Pennsylvania", "press titleButt");
        game.Wait(1.5f);
        Assert.Equal("End of the demo", Text("tutorialTxt"));
        Do("press tutClose");
        Assert.Equal(0, Host.Scene);
    }

    [Fact]
    public void MenuButtonAndEscapeReturnToTheMenuAndRestartResetsTheStates()
    {
        Set(("EN0", 10), ("EN1", 4));
        Start();
        Do("press startButt", "press menuButt");
        // The first menuButt press leaves the game on the map, scene 1; restart then sets EN0 and
        // EN1 to zero and locks Pennsylvania again.
        Assert.Equal(1, Host.Scene);
        Do("press tutClose", "press restartButt");
        Assert.Equal(0, PlayerPrefs.GetInt("EN0") + PlayerPrefs.GetInt("EN1"));
        Assert.Equal(Map.startColor, Colour("Delaware"));
        Assert.Equal(Locked(), Colour("Pennsylvania"));
        Do("press menuButt");
        Assert.Equal(0, Host.Scene);
        Do("press startButt", "key Escape");
        Assert.Equal(0, Host.Scene);
    }

    [Theory]
    [InlineData(30, "West Virginia", false, false)]
    [InlineData(35, "Nevada", false, true)]
    [InlineData(35, "Nevada", true, false)]
    public void BonusItemsAppearFromTheStateAt35OnUntilNoBonus(int finished, string state, bool noBonus, bool shown)
    {
        Finished(finished);
        if (noBonus)
            Set(("NoBonus", 1));
        Select(state, bonus: 1);
        game.Wait(5);
        // Bonus items appear only once 35 states are finished and NoBonus is unset.
        Assert.Equal(shown, Item("General") != null);
    }

    [Fact]
    public void ItemTimersScaleWithSpeedAndTheStatesLeft()
    {
        Set(("Speed", 3));
        Select("Delaware", quiz: 1);
        Assert.InRange(Find(WaitFor("Question")).GetComponent<QuestController>().timer, 14.4f, 14.7f);
        Map.qFrq = 0;
        Map.coinFrq = 1;
        game.Wait(0.8f);
        Assert.Null(Item("Coin"));
        game.Wait(0.4f);
        Assert.InRange(Find(Item("Coin")).GetComponent<CoinController>().timer, 10.5f, 11);
    }
}
