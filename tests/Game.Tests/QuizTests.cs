/*
 * Tests the quiz scene, scene 2, mostly entered through Play.Quiz, which seeds the state, the
 * bonus flag, coins and hours, then waits until the answers show. Right() finds the correct answer
 * slot by matching the shown question against Lang/Questions-EN, so a test can pick a right or a
 * wrong answer whatever question was drawn. ENRefused holds the semicolon-joined ids already
 * drawn, and the tests check how the draw adds to it, restarts it or falls back to other
 * questions. Scores end up in EN keys once the scene returns to the map.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class QuizTests : Play
{
    /// <summary>
    /// Seeding ENRefused with this list leaves Delaware no unused question, so the used list starts
    /// over with a single id.
    /// </summary>
    private const string AllIds = "q01;q02;q03;q04;q05;q06;q07;q08;q10;q11;q12;q13;q14;q15;q16;q17;q18;q19;q20;q21;q22;q23;q24;q25;q26;q27;q28";

    /// <summary>
    /// Looked up on each use, so it always reads the script in the scene that is currently loaded.
    /// </summary>
    private static ReferendumScript Ref { get { return Find("referendum").GetComponent<ReferendumScript>(); } }

    [Fact]
    public void AQuestionForTheStateShowsItsAnswersOneByOneThenTheClock()
    {
        // Quiz is not used here so the reveal timing can be watched: no answer at 0.1 s, the first
        // at 0.6 s and the third by 3.1 s.
        Set(("Refbonus", 0));
        PlayerPrefs.SetString("Refname", "Delaware");
        Start();
        Host.LoadScene(2);
        game.Wait(0.1f);
        Assert.Equal("Delaware", Text("refTitle"));
        Assert.Contains(Text("question"), new[] { "Delaware was the first state to ratify which document?", "What is the capital of Delaware?" });
        Assert.Null(Find("v1"));
        game.Wait(0.5f);
        Assert.True(Find("v1") && !Find("v2"));
        game.Wait(2.5f);
        Assert.True(Find("v3"));
        Assert.InRange(int.Parse(Text("time")), 27, 29);
        // ENRefused now holds only the drawn id, one of Delaware's two questions.
        Assert.Matches("^q1[01]$", PlayerPrefs.GetString("ENRefused"));
    }

    /// <summary>
    /// With both Delaware ids used a third id is appended. A bonus draw with all listed ids used
    /// sets NoBonus and falls back to a question with more than five fields.
    /// </summary>
    [Theory]
    [InlineData("Delaware", "q10;q11", 3, false)]
    [InlineData("Delaware", AllIds, 1, false)]
    [InlineData(null, "", 1, false)]
    [InlineData(null, "q01;q02;q03;q04;q05;q06;q07;q08", 9, true)]
    public void TheDrawFallsBackWhenTheQuestionsAreUsed(string state, string used, int usedAfter, bool noBonus)
    {
        PlayerPrefs.SetString("ENRefused", used);
        Quiz(state);
        string[] ids = PlayerPrefs.GetString("ENRefused").Split(';');
        Assert.Equal(usedAfter, ids.Length);
        // A five-field line is a bonus question titled "Bonus question"; otherwise field 5 holds
        // the title.
        string line = (Resources.Load("Lang/Questions-EN") as TextAsset).text.Split('\n').Single(l => l.StartsWith(ids.Last()));
        Assert.Equal(line.Split(';').Length == 5 ? "Bonus question" : line.Split(';')[5], Text("refTitle"));
        Assert.Equal(noBonus, PlayerPrefs.HasKey("NoBonus"));
        Assert.Equal(state == null && !noBonus, line.Split(';').Length == 5);
    }

    [Fact]
    public void PickingAnAnswerRevealsTheRightOneRepliesAndReturnsToTheMap()
    {
        Quiz("Delaware");
        string right = Right();
        // Picks a wrong slot: v2 when v1 is right, otherwise v1.
        Do("press " + (right == "v1" ? "v2" : "v1"));
        game.Wait(1.6f);
        Assert.Equal(Ref.correct, Image(right));
        Assert.StartsWith("Wrong, ", Text("question"));
        Assert.EndsWith("Tap continue to go on.", Text("question"));
        Assert.Contains("[animation] avatar: Protest", log);
        Assert.Contains("[sound] Error at 1", log);
        Do("press contButt");
        Assert.Equal(1, Host.Scene);
        // A wrong answer stores -2 as Delaware's score in EN0.
        Assert.Equal(-2, PlayerPrefs.GetInt("EN0"));
    }

    /// <summary>
    /// A right answer after 26 s scores 5, while after 31 s it scores -2 like a wrong one. Waiting
    /// 7 s returns to the map without pressing continue.
    /// </summary>
    [Theory]
    [InlineData(26, 5)]
    [InlineData(31, -2)]
    public void TheResultCarriesTheTimeLeft(float wait, int score)
    {
        Quiz("Delaware");
        string right = Right();
        game.Wait(wait);
        Do("press " + right);
        game.Wait(7);
        Assert.Equal(1, Host.Scene);
        Assert.Equal(score, PlayerPrefs.GetInt("EN0"));
    }

    /// <summary>
    /// q10 is marked used, so Delaware draws its other question, which has a reply of its own. The
    /// other cases expect one of the generic replies.
    /// </summary>
    [Theory]
    [InlineData("Delaware", "q10", "Right, a true map reader.")]
    [InlineData("Pennsylvania", "q12", "That's right!|Correct, well done.")]
    [InlineData("New York", "q22", "That's right!|Correct, well done.")]
    public void TheReplyComesFromTheQuestionsCategory(string state, string used, string replies)
    {
        PlayerPrefs.SetString("ENRefused", used);
        Quiz(state);
        Do("press " + Right());
        game.Wait(1.6f);
        Assert.Contains(Text("question").Split('\n')[0], replies.Split('|'));
        Assert.Contains("[animation] avatar: Clapping", log);
    }

    [Fact]
    public void WithNoReplyForTheCategoryNorAGenericOneTheQuizStillEnds()
    {
        Quiz("Delaware");
        // The private replies asset is swapped by reflection for a single history reply, so the
        // wrong answer finds no reply at all and the first line comes out empty.
        typeof(ReferendumScript).GetField("replies", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ref, new TextAsset { text = "+[history]Right." });
        Do("press " + (Right() == "v1" ? "v2" : "v1"));
        game.Wait(1.6f);
        Assert.Equal("\n\nTap continue to go on.", Text("question"));
        Do("press contButt");
        Assert.Equal(1, Host.Scene);
    }

    [Fact]
    public void CoinsStrikeWrongAnswersAndHoursAddTime()
    {
        Quiz("Delaware", coins: 2, hours: 1);
        Assert.Equal("002", Text("coinsText"));
        Assert.Equal("001", Text("hoursText"));
        string right = Right();
        // Tapping the coin colours one wrong answer with the incorrect colour and spends one coin.
        Do("tap coin");
        string struck = new[] { "v1", "v2", "v3" }.Single(v => Image(v).Equals(Ref.incorrect));
        Assert.NotEqual(right, struck);
        Assert.Equal("001", Text("coinsText"));
        Do("press " + struck);
        Assert.Equal(Ref.incorrect, Image(struck));
        int left = int.Parse(Text("time"));
        // The time gained is given as a range of 9 to 10 seconds, and the hour item disappears
        // once used.
        Do("tap hour");
        Assert.InRange(int.Parse(Text("time")), left + 9, left + 10);
        Assert.Null(Find("hour"));
        // After the last coin is used, the right answer is shown as right and Coins is stored as
        // 0.
        Do("press coin");
        game.Wait(1.6f);
        Assert.Equal(Ref.correct, Image(right));
        Assert.StartsWith("Right, ", Text("question"));
        Assert.Equal(0, PlayerPrefs.GetInt("Coins"));
    }
}
