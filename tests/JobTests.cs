/*
 * Plays the game end to end through Player and checks scene names, UI text, audio state, stored
 * prefs and the score table's JSON. Each test gets its own temporary folder holding both the
 * PlayerPrefs file and the score table file, so no test sees another's saved settings or rows.
 * Helpers find objects by name, tap the one tile with a unique colour or some other tile, and
 * chain those taps into a whole round that ends at game over. The constructor points both static
 * paths at the new folder before registering and booting, so whatever boot reads comes from this
 * test's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using cn.bmob.api;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine is one per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs of shared/jobs.md, played through the scenes that the start builds, as the console plays them
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder, and Dispose
    /// deletes it with everything written inside.
    /// </summary>
    string dir = Directory.CreateTempSubdirectory().FullName;

    public JobTests()
    {
        PlayerPrefs.path = Path.Combine(dir, "prefs.json");
        BmobUnity.path = Path.Combine(dir, "bmob.json");
        // Register and Boot run after both paths are set, so the stored Mute flag and any other
        // data read during boot come from this test's files.
        Game.Register();
        Player.Boot();
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    static T Get<T>(string name)
    {
        // Uses the first match and throws if nothing by that name is shown, so Get also asserts
        // that the object exists.
        return Player.Find(name)[0].GetComponent<T>();
    }

    static bool Shown(string name)
    {
        return Player.Find(name).Count > 0;
    }

    static List<GameObject> Tiles()
    {
        return Player.Find("Block(Clone)");
    }

    // The tile whose colour no other tile has
    static int Odd()
    {
        List<Color> colours = Tiles().Select(t => t.GetComponent<Image>().color).ToList();
        // Struct Equals compares all four colour fields; for colours [a, a, b, a] the counts are
        // 3, 3, 1, 3, so the index is 2, and it is -1 when every colour repeats.
        return colours.FindIndex(c => colours.Count(o => o.Equals(c)) == 1);
    }

    static void Menu(string button)
    {
        // The splash test shows the menu opening at exactly 2 s, so waiting 2 s first puts every
        // menu tap into 01-start.
        Player.Wait(2);
        Player.Tap(button, 0);
    }

    static void Right()
    {
        Player.Tap("Block(Clone)", Odd());
        // The classic test shows that an odd tap takes effect only after about 0.3 s, once the
        // score text and the grid have changed.
        Player.Wait(0.3);
    }

    static void Wrong()
    {
        // Tile 0, or tile 1 when tile 0 is the odd one; the smallest grid of four tiles always has
        // both.
        Player.Tap("Block(Clone)", Odd() == 0 ? 1 : 0);
    }

    // A round to game over with that score: odd taps, then a wrong one and GiveUp
    static void Play(int score)
    {
        // Play(2) makes two odd taps, then a wrong tap opens the reborn panel, and GiveUp declines
        // it so the game-over panel shows a score of 2.
        for (int i = 0; i < score; i++)
        {
            Right();
        }
        Wrong();
        Player.Tap("GiveUp", 0);
    }

    // The ranking rows as "rank name score"
    static List<string> Ranking()
    {
        // Each row's three child texts are joined with spaces, giving strings such as "1 P55 55".
        return Player.Find("Item(Clone)").Select(row => string.Join(" ", new[] { "RankText", "NameText", "ScoreText" }
            .Select(text => row.transform.Find(text).GetComponent<Text>().text))).ToList();
    }

    JsonArray Table()
    {
        // Reads the file directly, so tests see what was stored rather than what the UI shows.
        return (JsonArray)JsonNode.Parse(File.ReadAllText(BmobUnity.path))["GameScore"];
    }

    void Seed(IEnumerable<string> rows)
    {
        // Tests seed the table before opening the menu, so scenes read these rows from the start.
        File.WriteAllText(BmobUnity.path, "{\"GameScore\":[" + string.Join(",", rows) + "]}");
    }

    [Fact]
    public void SplashOpensTheMenuAfterTwoSeconds()
    {
        // At 1.9 s the scene must not have changed yet.
        Player.Wait(1.9);
        Assert.Equal("00-splash", SceneManager.activeScene);
        Player.Wait(0.1);
        Assert.Equal("01-start", SceneManager.activeScene);
    }

    [Theory]
    [InlineData("Classic", "02-classic", "Classic")]
    [InlineData("Timer", "03-timer", "Timer")]
    [InlineData("Endless", "04-endless", "Endless")]
    [InlineData("Rank", "05-rank", "")]
    [InlineData("About", "06-aboutUs", "")]
    public void MenuButtonsStoreTheModeAndOpenTheirScene(string button, string scene, string mode)
    {
        Menu(button);
        Assert.Equal(scene, SceneManager.activeScene);
        // Rank and About store no mode, and GetString gives an empty string for a key that is
        // absent from fresh prefs.
        Assert.Equal(mode, PlayerPrefs.GetString("GameMode"));
    }

    [Fact]
    public void MuteIsStoredShownAfterARestartAndMutesTheGameSounds()
    {
        Menu("Mute");
        Assert.Equal(1, PlayerPrefs.GetInt("Mute"));
        Assert.True(Get<AudioSource>("Music").mute);
        // Booting again on the same prefs file acts as a restart, so the stored flag must come
        // back both as shown text and as muted music.
        Player.Boot();
        Player.Wait(2);
        Assert.Contains("Mute: on", Player.Show());
        Assert.True(Get<AudioSource>("Music").mute);
        Player.Tap("Mute", 0);
        Assert.Equal(0, PlayerPrefs.GetInt("Mute"));
        Assert.False(Get<AudioSource>("Music").mute);
        Player.Tap("Mute", 0);
        // Muting again before starting Classic checks that the flag also reaches the game scene's
        // effect sound.
        Player.Tap("Classic", 0);
        Assert.True(Get<AudioSource>("EffectSound").mute);
    }

    [Fact]
    public void OneMusicObjectPlaysANewClipWhenOneEnds()
    {
        Player.Wait(2);
        AudioSource music = Get<AudioSource>("Music");
        Assert.True(music.isPlaying);
        Player.Tap("About", 0);
        Player.Tap("Back", 0);
        // After leaving the menu and coming back, exactly one Music object exists, and it holds
        // the same AudioSource.
        Assert.Same(music, Assert.Single(Player.Find("Music")).GetComponent<AudioSource>());
        // Waiting one full clip length ends that clip, so playing afterwards means a next clip has
        // started.
        Player.Wait(music.clip.length);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void ClassicOddTapScoresGrowsTheGridAndResetsTheTimer()
    {
        Menu("Classic");
        Assert.Equal(4, Tiles().Count);
        // The 1 s wait first lowers the timer, so a value above 4.9 after the tap proves the tap
        // reset it, and 5.1 s more ends the round.
        Player.Wait(1);
        Player.Tap("Block(Clone)", Odd());
        Assert.True(Get<AudioSource>("EffectSound").isPlaying);
        // A second odd tap within the 0.3 s scores once
        Player.Tap("Block(Clone)", Odd());
        Player.Wait(0.3);
        Assert.Equal("1", Get<Text>("Score").text);
        // One point grows the grid from 2 by 2 to 3 by 3.
        Assert.Equal(9, Tiles().Count);
        Assert.True(Get<Slider>("Timer").value > 4.9f);
        Player.Wait(5.1);
        Assert.True(Get<AudioSource>("TimeOverSound").isPlaying);
        Assert.Equal("本局得分：1", Get<Text>("FinalScore").text);
    }

    [Fact]
    public void TimerRoundKeepsOneClockForTheWholeRound()
    {
        Menu("Timer");
        Player.Wait(1);
        Right();
        Assert.Equal("1", Get<Text>("Score").text);
        // Here the odd tap does not reset the clock: after 1.3 s in all it reads under 3.8, and
        // 3.8 s more ends the round.
        Assert.True(Get<Slider>("Timer").value < 3.8f);
        Player.Wait(3.8);
        Assert.Equal("本局得分：1", Get<Text>("FinalScore").text);
    }

    [Fact]
    public void EndlessRoundHasNoTimer()
    {
        Menu("Endless");
        Player.Wait(10);
        Assert.False(Shown("GameOverPanel"));
        Right();
        Assert.Equal("1", Get<Text>("Score").text);
    }

    [Fact]
    public void WrongTapPausesForOneRebornThenEndsTheGame()
    {
        Menu("Classic");
        Wrong();
        Assert.True(Get<AudioSource>("ErrorSound").isPlaying);
        Assert.True(Shown("RebornPanel"));
        // Ten seconds with the reborn panel up must not end the game.
        Player.Wait(10);
        Assert.False(Shown("GameOverPanel"));
        Player.Tap("Reborn", 0);
        Player.Wait(0.3);
        Assert.False(Shown("RebornPanel"));
        Assert.Equal(9, Tiles().Count);
        // The second wrong tap skips the reborn panel, so only one reborn is allowed per round.
        Wrong();
        Assert.False(Shown("RebornPanel"));
        Assert.True(Shown("GameOverPanel"));
    }

    [Fact]
    public void GameOverShowsTheScoreAndKeepsTheBestOfEachMode()
    {
        Menu("Classic");
        Play(2);
        Assert.Equal("本局得分：2", Get<Text>("FinalScore").text);
        Player.Tap("Again", 0);
        Play(0);
        Assert.Equal("本局得分：0", Get<Text>("FinalScore").text);
        Assert.Equal("最高得分：2", Get<Text>("HighestScore").text);
        Assert.Equal(2, PlayerPrefs.GetInt("HighestClassic"));
        // Only Classic was played, so no best was ever written for Timer.
        Assert.False(PlayerPrefs.HasKey("HighestTimer"));
    }

    [Fact]
    public void SubmitNamesThePlayerOnceThenUpdatesTheirRow()
    {
        Menu("Classic");
        Play(2);
        Player.Tap("Submit", 0);
        // The first submit asks for a name; the later Timer submit reuses the stored name and
        // updates the same row, so the single row holds both modes' scores.
        Player.Type("Name", "小明");
        Player.Tap("OK", 0);
        Assert.False(Shown("NamePanel"));
        Assert.Equal("提交成功", Get<Text>("Info").text);
        Assert.Equal("小明", PlayerPrefs.GetString("Name"));
        Player.Tap("Home", 0);
        Player.Tap("Timer", 0);
        Play(1);
        Player.Tap("Submit", 0);
        Assert.Equal("提交成功", Get<Text>("Info").text);
        JsonNode row = Assert.Single(Table());
        Assert.Equal(2, (int)row["scoreClassic"]);
        Assert.Equal(1, (int)row["scoreTimer"]);
    }

    [Fact]
    public void RankingListsTheTopFiftyOfTheChosenModeBestFirst()
    {
        // Rows P1 to P55 score 1 to 55 in Classic, so the top fifty run from P55 down to P6; in
        // Timer mode P1, which has no scoreTimer, shows 0 right after T.
        Seed(Enumerable.Range(1, 55).Select(i => "{\"objectId\":\"" + i + "\",\"playerName\":\"P" + i + "\",\"scoreClassic\":" + i + "}")
            .Append("{\"objectId\":\"t\",\"playerName\":\"T\",\"scoreTimer\":5}"));
        Menu("Rank");
        List<string> classic = Ranking();
        Assert.Equal(50, classic.Count);
        Assert.Equal("1 P55 55", classic[0]);
        Assert.Equal("50 P6 6", classic[49]);
        Player.Tap("Timer", 0);
        Assert.Equal(new[] { "1 T 5", "2 P1 0" }, Ranking().Take(2));
    }

    [Fact]
    public void KeyRAddsThirtyBotsOneASecond()
    {
        Menu("Rank");
        Player.Key(KeyCode.R);
        // After 10.5 s there are eleven rows, so the first bot arrives at once and one more each
        // second, and the count stops at thirty.
        Player.Wait(10.5);
        Assert.Equal(11, Table().Count);
        Player.Wait(30);
        Assert.Equal(30, Table().Count);
    }

    [Fact]
    public void KeyPClearsAllDataInTheMenuAndInARound()
    {
        Menu("Mute");
        Player.Key(KeyCode.P);
        // P clears prefs both in the menu and inside a round, where starting Classic had stored
        // GameMode.
        Assert.False(PlayerPrefs.HasKey("Mute"));
        Player.Tap("Classic", 0);
        Player.Key(KeyCode.P);
        Assert.False(PlayerPrefs.HasKey("GameMode"));
    }

    [Fact]
    public void SceneButtonsGoBackToTheMenuAndPlayAgain()
    {
        Menu("About");
        Player.Tap("Back", 0);
        Player.Tap("Rank", 0);
        Player.Tap("Back", 0);
        Assert.Equal("01-start", SceneManager.activeScene);
        Player.Tap("Endless", 0);
        Play(1);
        Player.Tap("Again", 0);
        // Again reloads the same mode's scene with the score back at 0.
        Assert.Equal("04-endless", SceneManager.activeScene);
        Assert.Equal("0", Get<Text>("Score").text);
        Play(0);
        Player.Tap("Home", 0);
        Assert.Equal("01-start", SceneManager.activeScene);
    }

    // The error paths that the jobs rest on

    [Fact]
    public void GridStopsGrowingAtTenByTen()
    {
        Menu("Endless");
        // Starting at 2 by 2 and gaining one side per point, the grid reaches 10 by 10 after eight
        // taps, so both ten and eleven taps give 100 tiles.
        for (int i = 0; i < 10; i++)
        {
            Right();
        }
        Assert.Equal(100, Tiles().Count);
        Right();
        Assert.Equal(100, Tiles().Count);
    }

    [Fact]
    public void NamePanelRefusesAnEmptyOrTakenName()
    {
        Seed(new[] { "{\"objectId\":\"b\",\"playerName\":\"Bob\",\"scoreClassic\":9}" });
        Menu("Classic");
        Play(0);
        Player.Tap("Submit", 0);
        // OK with nothing typed gives the empty-name error, and "Bob", already in the seeded
        // table, is refused; the panel stays open and nothing is stored or added.
        Player.Tap("OK", 0);
        Assert.Equal("昵称不能为空", Get<Text>("Error").text);
        Player.Type("Name", "Bob");
        Player.Tap("OK", 0);
        Assert.Equal("该昵称已被注册", Get<Text>("Error").text);
        Assert.True(Shown("NamePanel"));
        Assert.False(PlayerPrefs.HasKey("Name"));
        Assert.Single(Table());
    }

    [Fact]
    public void UnreachableScoreTableShowsInNamingSubmitAndRanking()
    {
        // With a folder as the table path, reading it as a file fails, which brings up the
        // unreachable-server messages below.
        BmobUnity.path = dir;
        Menu("Classic");
        Play(0);
        Player.Tap("Submit", 0);
        Player.Type("Name", "小明");
        Player.Tap("OK", 0);
        Assert.Equal("无法连接至服务器", Get<Text>("Info").text);
        Assert.False(Shown("NamePanel"));
        // With the name set directly, Submit skips the name panel and reaches the failed-submit
        // message.
        PlayerPrefs.SetString("Name", "小明");
        Player.Tap("Submit", 0);
        Assert.Equal("提交失败", Get<Text>("Info").text);
        Player.Tap("Home", 0);
        Player.Tap("Rank", 0);
        Assert.Equal("无法连接至服务器", Get<Text>("Info").text);
    }
}
