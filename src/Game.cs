// The start: builds the game's seven scenes in code, with the values that Unity's inspector would
// set and the buttons and toggles wired to the scripts, then loads scene 0 and hands standard input
// to the engine stand-in's console.
using System;
using System.Collections.Generic;
using cn.bmob.api;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds each scene in code when the Player stub loads it: Load kills every root object not marked
/// kept, then calls the builder registered at that index, so each builder starts from an empty
/// scene apart from kept objects.
/// </summary>
public static class Game
{
    /// <summary>
    /// Register must run first, since Boot loads entry 0 of the list it fills; Run then blocks,
    /// reading commands until standard input ends.
    /// </summary>
    static void Main()
    {
        Register();
        Player.Boot();
        Player.Run();
    }

    // The scenes in build order
    public static void Register()
    {
        // An entry's position is its scene index: Round gets 2, 3 or 4 to match its own entry, and
        // the Home and Back buttons pass 1, the start menu.
        SceneManager.scenes = new List<(string name, Action build)>
        {
            ("00-splash", () => new GameObject("Splash").AddComponent<SplashController>()),
            ("01-start", Menu),
            ("02-classic", () => Round(2)),
            ("03-timer", () => Round(3)),
            ("04-endless", () => Round(4)),
            ("05-rank", Rank),
            ("06-aboutUs", About)
        };
    }

    static void Menu()
    {
        GameObject music = new GameObject("Music");
        music.AddComponent<AudioSource>();
        // In the Audio stub a source reports isPlaying for its clip's length in unscaled seconds,
        // so these tracks last 30, 40 and 50 seconds.
        music.AddComponent<BGMManager>().bgmClips = new[] { Clip("bgm1", 30), Clip("bgm2", 40), Clip("bgm3", 50) };

        StartGameManager menu = new GameObject("StartGameManager").AddComponent<StartGameManager>();
        menu.toggleMute = AddUi("Mute", null).AddComponent<Toggle>();
        menu.toggleMute.onValueChanged.AddListener(isOn => menu.Mute());
        // These names are what the console's tap command looks up among active objects; two
        // objects of one name are told apart only by the N given with tap.
        AddButton("Classic", null, menu.ToClassic);
        AddButton("Timer", null, menu.ToTimer);
        AddButton("Endless", null, menu.ToEndless);
        AddButton("Rank", null, menu.ToRank);
        AddButton("About", null, menu.ToAboutUs);
    }

    // 02-classic, 03-timer and 04-endless: the mode is the one the menu stored
    static void Round(int index)
    {
        // index is this scene's own entry in Register, captured by the Again button's closure
        // below.
        GameObject manager = new GameObject("GameManager");
        GameManagerMainAD round = manager.AddComponent<GameManagerMainAD>();
        manager.AddComponent<BmobUnity>();
        ScenesManager scenes = manager.AddComponent<ScenesManager>();

        round.scoreText = AddText("Score", null, "");
        // Index 4, 04-endless, gets no slider, so timerSlider stays null in that scene.
        if (index != 4)
        {
            round.timerSlider = AddUi("Timer", null).AddComponent<Slider>();
        }
        round.GridHolder = AddUi("Grid", null);
        ((RectTransform)round.GridHolder.transform).sizeDelta = new Vector2(1000, 1000);
        round.GridHolder.AddComponent<GridLayoutGroup>();
        // The block leaves the scene's roots before its Image and Button are added; they still
        // belong to it and Clone copies them, while the block itself stays out of Live, so Show,
        // Tap and the frame loop see only its copies.
        round.colorBlock = Prefab(AddUi("Block", null));
        round.colorBlock.AddComponent<Image>();
        round.colorBlock.AddComponent<Button>();

        // The lengths set how long isPlaying stays true after Play: half a second for the effect
        // and error sounds, one second for the timer cues.
        round.effect = AddSound("EffectSound", "effect", 0.5f);
        round.error = AddSound("ErrorSound", "error", 0.5f);
        round.timeStart = AddSound("TimeStartSound", "timeStart", 1);
        round.timeOver = AddSound("TimeOverSound", "timeOver", 1);

        round.adPanel = AddUi("RebornPanel", null);
        AddButton("Reborn", round.adPanel.transform, round.Reborn);
        AddButton("GiveUp", round.adPanel.transform, round.GiveUp);
        // The panel is hidden after its buttons are added; Collect skips an inactive object
        // together with its children, so Reborn and GiveUp can't be shown or tapped until it is
        // made active.
        round.adPanel.SetActive(false);

        round.gameOverPanel = AddUi("GameOverPanel", null);
        Transform over = round.gameOverPanel.transform;
        round.finalScoreText = AddText("FinalScore", over, "");
        round.highestScoreText = AddText("HighestScore", over, "");
        round.infoText = AddText("Info", over, "");
        AddButton("Submit", over, round.CheckName);
        // Again asks for this same scene's index, Home for 1, 01-start.
        AddButton("Again", over, () => scenes.toScene(index));
        AddButton("Home", over, () => scenes.toScene(1));

        round.nameInputPanel = AddUi("NamePanel", null);
        // The console's type command sets the text of the first active object named Name, so this
        // Text serves as the name input.
        round.nameText = AddText("Name", round.nameInputPanel.transform, "");
        round.errorText = AddText("Error", round.nameInputPanel.transform, "");
        AddButton("OK", round.nameInputPanel.transform, round.SetName);
    }

    static void Rank()
    {
        GameObject manager = new GameObject("RankManager");
        RankManager rank = manager.AddComponent<RankManager>();
        manager.AddComponent<BmobUnity>();
        ScenesManager scenes = manager.AddComponent<ScenesManager>();

        rank.titleText = AddText("Title", null, "排行榜");
        ToggleGroup tabs = AddUi("Tabs", null).AddComponent<ToggleGroup>();
        // Classic starts on; all three share one group, and Tap always sets a grouped toggle on,
        // even one that is on already.
        rank.toggleClassic = AddTab("Classic", tabs, true, rank.GetRankClassic);
        rank.toggleTimer = AddTab("Timer", tabs, false, rank.GetRankTimer);
        rank.toggleEndless = AddTab("Endless", tabs, false, rank.GetRankEndless);
        rank.GridHolder = AddUi("List", null);
        AddRow("Header", rank.GridHolder.transform, "排名", "昵称", "分数");
        // The Item row is kept out of the scene; a copy made by Instantiate gets the RankText,
        // NameText and ScoreText children too, since Clone copies children under their own names.
        rank.Item = Prefab(AddRow("Item", null, "", "", ""));
        rank.infoText = AddText("Info", null, "");
        AddButton("Back", null, () => scenes.toScene(1));
    }

    static void About()
    {
        ScenesManager scenes = new GameObject("ScenesManager").AddComponent<ScenesManager>();
        AddText("Text", null, "关于我们");
        AddButton("Back", null, () => scenes.toScene(1));
    }

    // A prefab is kept out of the scene: only its copies are in it
    static GameObject Prefab(GameObject go)
    {
        // Only a root object leaves the scene this way: a child would stay in its parent's
        // children. Every caller passes an object built with a null parent.
        SceneManager.roots.Remove(go);
        return go;
    }

    // A UI object: its transform is a RectTransform
    static GameObject AddUi(string name, Transform parent)
    {
        // The constructor already adds the object to the roots; SetParent detaches it from there
        // first, so it is listed once, as a root or under parent.
        GameObject go = new GameObject(name);
        // The RectTransform must come before SetParent: it replaces the Transform in the first
        // slot, and had the old one been parented first, the parent would keep the discarded
        // Transform while the new one had no parent.
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go;
    }

    static Text AddText(string name, Transform parent, string text)
    {
        Text t = AddUi(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static void AddButton(string name, Transform parent, UnityAction onClick)
    {
        GameObject go = AddUi(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<Button>().onClick.AddListener(onClick);
    }

    static Toggle AddTab(string name, ToggleGroup group, bool isOn, UnityAction<bool> onValueChanged)
    {
        Toggle tab = AddUi(name, group.transform).AddComponent<Toggle>();
        // isOn is set before the listener is attached, so building the tab can't call the rank
        // method.
        tab.isOn = isOn;
        tab.group = group;
        tab.onValueChanged.AddListener(onValueChanged);
        return tab;
    }

    // A ranking row: rank, name and score
    static GameObject AddRow(string name, Transform parent, string rank, string playerName, string score)
    {
        GameObject row = AddUi(name, parent);
        AddText("RankText", row.transform, rank);
        AddText("NameText", row.transform, playerName);
        AddText("ScoreText", row.transform, score);
        return row;
    }

    // Sound is a blank placeholder: a clip is a name and a length
    static AudioClip Clip(string name, float length)
    {
        return new AudioClip { name = name, length = length };
    }

    static AudioSource AddSound(string name, string clip, float length)
    {
        AudioSource source = new GameObject(name).AddComponent<AudioSource>();
        source.clip = Clip(clip, length);
        return source;
    }
}
