// Stands in for the game's three Unity scenes: builds the objects, components, inspector values and
// button wiring that scene 0 (menu), 1 (map) and 2 (quiz) would hold.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Build(int scene, Options options)
    {
        if (scene == 0)
            Menu(options);
        else if (scene == 1)
            Map(options);
        else
            Quiz();
    }

    private static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        GameObject o = new GameObject(name);
        o.transform.SetParent(parent?.transform);
        o.SetActive(active);
        return o;
    }

    private static Text Label(string name, Component parent = null, bool active = true)
    {
        return Obj(name, parent?.gameObject, active).AddComponent<Text>();
    }

    private static Button Butt(string name, Action click, GameObject parent = null, bool active = true)
    {
        GameObject o = Obj(name, parent, active);
        o.AddComponent<Image>();
        Button b = o.AddComponent<Button>();
        if (click != null)
            b.onClick.AddListener(click);
        return b;
    }

    private static Toggle Tog(string name, Action change)
    {
        Toggle t = Obj(name).AddComponent<Toggle>();
        t.onValueChanged.AddListener(_ => change());
        return t;
    }

    private static Slider Slide(string name, float min, float max, float value, Action change)
    {
        Slider s = Obj(name).AddComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        s.value = value;
        s.onValueChanged.AddListener(_ => change());
        return s;
    }

    private static Camera MainCamera(Vector3 position, Vector3 angles)
    {
        GameObject o = Obj("Main Camera");
        o.tag = "MainCamera";
        o.transform.position = position;
        o.transform.rotation = Quaternion.Euler(angles);
        return o.AddComponent<Camera>();
    }

    private static Animator Avatar(bool active)
    {
        Animator a = Obj("avatar", null, active).AddComponent<Animator>();
        a.runtimeAnimatorController = new RuntimeAnimatorController { name = "Waving" };
        return a;
    }

    private static AudioClip Sound(string name)
    {
        return Resources.Load("Sounds/" + name) as AudioClip;
    }

    private static void Menu(Options options)
    {
        GameObject obj = Obj("menu");
        obj.AddComponent<AudioSource>();
        MenuScript m = obj.AddComponent<MenuScript>();
        m.wip = options.Wip;
        m.clickSound = Sound("Click");
        m.back_en = Obj("back_en").AddComponent<Image>();
        m.musicObj = Obj("musicObj");
        m.musicObj.AddComponent<AudioSource>().clip = Sound("MenuMusic");
        m.menuTitle = Label("menuTitle");
        m.startButt = Butt("startButt", m.startGame);
        m.menuStart = Label("menuStart", m.startButt);
        m.startExtra = Butt("startExtra", m.startGame);
        m.menuStartExtra = Label("menuStartExtra", m.startExtra);
        m.restartButt = Butt("restartButt", m.confirmRestart);
        m.menuReStart = Label("menuReStart", m.restartButt);
        m.reStartExtra = Butt("reStartExtra", m.confirmRestart);
        m.menuReStartExtra = Label("menuReStartExtra", m.reStartExtra);
        m.exitButt = Butt("exitButt", m.QuitGame);
        m.menuQuit = Label("menuQuit", m.exitButt);
        m.exitExtra = Butt("exitExtra", m.QuitGame);
        m.menuQuitExtra = Label("menuQuitExtra", m.exitExtra);
        m.copyButt = Butt("copyButt", m.OpenCopyright);
        m.menuCopy = Label("menuCopy", m.copyButt);
        m.optionsButt = Butt("optionsButt", m.showOptions);
        m.menuButt = Butt("menuButt", m.hideOptions);
        Butt("languageButt", m.changeLanguage);
        m.soundToggle = Tog("soundToggle", m.toggleSound);
        m.menuSound = Label("menuSound", m.soundToggle);
        m.soundSlider = Slide("soundSlider", 0, 1, 1, m.setSoundVol);
        m.musicToggle = Tog("musicToggle", m.toggleMusic);
        m.menuMusic = Label("menuMusic", m.musicToggle);
        m.musicSlider = Slide("musicSlider", 0, 1, 1, m.setMusicVol);
        m.menuSpeedLabel = Label("menuSpeedLabel");
        m.speedSlider = Slide("speedSlider", 1, 3, 2, m.setSpeed);
        m.menuSpeed = Label("menuSpeed", m.speedSlider);
        m.menuQuality = Label("menuQuality");
        m.qualitySlider = Slide("qualitySlider", 0, QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel(), m.setQuality);
        m.tutToggle = Tog("tutToggle", m.toggleTut);
        m.menuTutorial = Label("menuTutorial", m.tutToggle);
        m.wipe = Obj("wipe").AddComponent<Toggle>();
        m.wipe.isOn = false;
        m.startLevel = Obj("startLevel").AddComponent<InputField>();
        m.startLevel.onEndEdit.AddListener(_ => m.setStartingLevel());
        m.menuConfirm = Label("menuConfirm", null, false);
        m.menuYes = Label("menuYes", Butt("yesButt", m.reStartGame, m.menuConfirm.gameObject));
        m.menuNo = Label("menuNo", Butt("noButt", m.cancelRestart, m.menuConfirm.gameObject));
        m.menuLastTxt = Label("menuLastTxt");
        m.menuBestTxt = Label("menuBestTxt");
        m.white = Obj("white", null, false).AddComponent<Image>();
        m.menuLoading = Label("menuLoading", null, false);
        m.menuAvatar = Obj("menuAvatar");
    }

    // The regions of Lang/Regions-EN lie side by side, ten to a row, with their cities of
    // Lang/Cities-EN inside them; the camera looks down on all of them.
    private static void Map(Options options)
    {
        Camera cam = MainCamera(new Vector3(54, 70, 24), new Vector3(90, 0, 0));
        cam.gameObject.AddComponent<Animator>();
        cam.gameObject.AddComponent<CameraController>();
        GameObject obj = Obj("mapController");
        obj.AddComponent<AudioSource>();
        MapController m = obj.AddComponent<MapController>();
        m.demo = options.Demo;
        m.mainCam = cam;
        m.camEN = cam.transform.position;
        m.camRot = new Vector3(90, 0, 0);
        m.camOffset = new Vector3(0, 14, -8);
        m.camAngle = new Vector3(60, 0, 0);
        m.coinHeight = 1.5f;
        m.map = Obj("map");
        string[] regions = (Resources.Load("Lang/Regions-EN") as TextAsset).text.Split('\n');
        string[] cities = (Resources.Load("Lang/Cities-EN") as TextAsset).text.Split('\n');
        for (int i = 0; i < regions.Length; i++)
        {
            GameObject region = Obj(regions[i].Split(';')[0], m.map);
            region.AddComponent<Renderer>();
            region.transform.position = new Vector3(i % 10 * 12, 0, (4 - i / 10) * 12);
            region.transform.localScale = new Vector3(10, 1, 10);
            int k = 0;
            foreach (string city in cities)
            {
                if (city.Split(';')[1].Trim() != region.name)
                    continue;
                GameObject c = Obj(city.Split(';')[0] + "_city", region, false);
                c.AddComponent<Renderer>();
                c.transform.position = region.transform.position + new Vector3(k % 2 * 6 - 3, 0.5f, k / 2 * 6 - 3 + k % 2 * 3);
                k++;
            }
        }
        m.scoreButt = Butt("scoreButt", null);
        m.scoreText = Label("scoreText", m.scoreButt);
        m.titleButt = Butt("titleButt", m.endRegion);
        m.mapTitle = Label("mapTitle", m.titleButt);
        m.menuButt = Butt("menuButt", m.menu);
        Butt("restartButt", m.restart);
        m.coinsButt = Butt("coinsButt", null);
        m.coinsTxt = Label("coinsTxt", m.coinsButt);
        m.hoursButt = Butt("hoursButt", null);
        m.hoursTxt = Label("hoursTxt", m.hoursButt);
        m.newsBar = Butt("newsBar", null, null, false);
        m.mapBreaking = Label("mapBreaking", m.newsBar);
        m.mapTVN = Label("mapTVN", m.newsBar);
        m.mapTV = Label("mapTV", m.newsBar);
        m.newsBarText = Label("newsBarText", m.newsBar);
        m.deltaText = Label("deltaText", null, false);
        m.arrowEN = Obj("arrowEN", null, false);
        m.arrowEN.AddComponent<Image>();
        m.logo = Obj("logo");
        obj.AddComponent<DestroyerScript>().obj = m.logo;
        m.tutorial = Obj("tutorial", null, false);
        m.tutorialTxt = Label("tutorialTxt", m.tutorial.transform);
        m.tutorialBody = Label("tutorialBody", m.tutorial.transform);
        m.tutImage = Obj("tutImage", m.tutorial).AddComponent<Image>();
        Butt("tutClose", m.closeTut, m.tutorial);
        Butt("tutLink", m.doUrl, m.tutorial);
        m.fireworks = Obj("fireworks");
        m.fireworks.AddComponent<ParticleSystem>();
        Animator avatar = Avatar(false);
        avatar.gameObject.AddComponent<AvatarScript>();
        m.avatar = avatar.transform;
        m.music = Obj("music");
        m.music.AddComponent<AudioSource>();
        MusicScript music = m.music.AddComponent<MusicScript>();
        music.songsFile = Resources.Load("Music/Songs") as TextAsset;
        music.ougSong = Resources.Load("Music/Oug") as AudioClip;
        music.oug = options.Oug;
        GameObject prefabs = Obj("prefabs", null, false);
        m.coin = Item(Obj("Coin", prefabs), "Coin", new Color(1, 0.8f, 0.2f)).AddComponent<CoinController>().transform;
        m.hour = Item(Obj("Hour", prefabs), "Hour", new Color(0.3f, 0.6f, 1)).AddComponent<HourController>().transform;
        m.quest = Item(Obj("Question", prefabs), "Question", new Color(1, 1, 1)).AddComponent<QuestController>().transform;
        m.gen = Item(Obj("General", prefabs), "General", new Color(0.8f, 0.4f, 1)).AddComponent<QuestController>().transform;
        m.clickSound = Sound("Click");
        m.coinSound = Sound("Coin");
        m.onecoinSound = Sound("OneCoin");
        m.hourSound = Sound("Hour");
        m.newsSound = Sound("News");
        m.questSound = Sound("Quest");
        m.fireworksSound = Sound("Fireworks");
        m.coinScore = 1;
        m.hourScore = 1;
        m.displayNewsTime = 4;
        m.colorMult = 0.4f;
        m.startColor = new Color(0.85f, 0.25f, 0.2f);
        m.midColor = new Color(0.95f, 0.8f, 0.25f);
        m.endColor = new Color(0.25f, 0.7f, 0.3f);
        m.questTime = 10;
        m.qFrq = 0.4f;
        m.coinFrq = 0.3f;
        m.hourFrq = 0.3f;
        m.gFrq = 0.3f;
        m.placeTime = 3;
        m.countLimit = 999;
    }

    // An object the player taps: tagged, with a collider and a colour.
    private static GameObject Item(GameObject o, string tag, Color color)
    {
        o.tag = tag;
        o.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        o.AddComponent<BoxCollider>();
        o.AddComponent<Renderer>().material.color = color;
        return o;
    }

    private static void Quiz()
    {
        MainCamera(Vector3.zero, Vector3.zero);
        GameObject obj = Obj("referendum");
        obj.AddComponent<AudioSource>().clip = Sound("QuizMusic");
        ReferendumScript r = obj.AddComponent<ReferendumScript>();
        r.refTitle = Label("refTitle");
        r.question = Label("question");
        r.time = Label("time");
        r.v1 = Butt("v1", r.selectVar1, null, false);
        r.var1 = Label("var1", r.v1);
        r.var1Butt = r.v1.GetComponent<Image>();
        r.v2 = Butt("v2", r.selectVar2, null, false);
        r.var2 = Label("var2", r.v2);
        r.var2Butt = r.v2.GetComponent<Image>();
        r.v3 = Butt("v3", r.selectVar3, null, false);
        r.var3 = Label("var3", r.v3);
        r.var3Butt = r.v3.GetComponent<Image>();
        r.coin = Butt("coin", r.useCoin, null, false);
        r.coinsText = Label("coinsText", r.coin);
        r.hour = Butt("hour", r.useHour, null, false);
        r.hoursText = Label("hoursText", r.hour);
        Item(r.coin.gameObject, "Coin", new Color(1, 0.8f, 0.2f)).AddComponent<CoinController>();
        Item(r.hour.gameObject, "Hour", new Color(0.3f, 0.6f, 1)).AddComponent<QuestRotate>();
        r.coin.transform.position = new Vector3(-3, -2, 8);
        r.hour.transform.position = new Vector3(3, -2, 8);
        Butt("contButt", r.cancelWaiting);
        r.avatar = Avatar(true).transform;
        r.white = Obj("white", null, false).AddComponent<Image>();
        r.refLoading = Label("refLoading", null, false);
        r.start = Color.white;
        r.picked = new Color(0.95f, 0.85f, 0.3f);
        r.correct = new Color(0.3f, 0.8f, 0.35f);
        r.incorrect = new Color(0.85f, 0.3f, 0.25f);
        r.maxTime = 30;
        r.extraTime = 10;
        r.wait1 = 1.5f;
        r.wait2 = 5;
        r.ansDelay = 0.5f;
        r.countLimit = 999;
        r.clickSound = Sound("Click");
        r.successSound = Sound("Success");
        r.errorSound = Sound("Error");
        r.onecoinSound = Sound("OneCoin");
        r.hourSound = Sound("Hour");
    }
}
