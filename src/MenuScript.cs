/*
 * Runs the main menu: Start reads saved progress, audio, speed, quality and tutorial settings from
 * PlayerPrefs, fills the UI text from a language file, and the UI callbacks write changed settings
 * back. The cont flag records whether saved progress exists; it greys or enables the restart
 * button, picks the start caption, and blocks restart when false. The main buttons, the options
 * panel and the restart confirmation share one set of objects whose visibility each handler
 * switches. Starting or restarting hides the menu through prepareLoad and loads scene 1;
 * restarting first deletes the saved progress keys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuScript : MonoBehaviour
{
    /// <summary>
    /// When set, Awake stores 1 under "wip", Escape quits, the starting-level field and wipe toggle
    /// are shown, and quitting with wipe on erases every preference.
    /// </summary>
    public bool wip;
    public AudioClip clickSound;

    public Image back_en;

    public Text menuTitle, menuStart, menuStartExtra, menuReStart, menuReStartExtra, menuQuit, menuQuitExtra, menuTutorial, menuSound, menuMusic, menuCopy, menuSpeed, menuQuality, menuSpeedLabel, menuConfirm, menuYes, menuNo, menuLastTxt, menuBestTxt;
    /// <summary>
    /// setLanguage overwrites these from the language file; menuLast and menuBest are the prefixes
    /// that doScores puts before the score numbers.
    /// </summary>
    public string menuURL, menuBest, menuLast;
    public Button startButt, restartButt, exitButt, startExtra, reStartExtra, exitExtra, copyButt, menuButt, optionsButt;
    public Slider soundSlider, musicSlider, speedSlider, qualitySlider;
    public Toggle tutToggle, musicToggle, soundToggle, wipe;
    public InputField startLevel;

    public GameObject musicObj;
    public Text menuLoading;
    public Image white;
    public GameObject menuAvatar, adPurchaser;

    /// <summary>
    /// source plays the click sounds; musicSource comes from musicObj and plays the menu music.
    /// </summary>
    private AudioSource source, musicSource;
    private string lang;
    private MenuLanguage language;

    /// <summary>
    /// cont is true when saved progress exists; sound and music track whether click sounds and
    /// music are on.
    /// </summary>
    private bool cont, sound, music;
    /// <summary>
    /// The last* values keep the volume from before muting so that unmuting can restore it.
    /// </summary>
    private float soundVol, musicVol, lastMusicVol, lastSoundVol;
    /// <summary>
    /// Speed 1 and 2 select menuSpeed1 and menuSpeed2 captions; any other value selects menuSpeed3.
    /// </summary>
    private int speed;
    private bool tut;

    /// <summary>
    /// Parsed from startLevel in wip mode and stored under "Level".
    /// </summary>
    private int level;

    private string gameId;

    private float debugTimer;

    /// <summary>
    /// Runs before Start, so the "wip" preference and both audio sources are ready before settings
    /// are read.
    /// </summary>
    private void Awake()
    {
        if (wip == true)
        {
            PlayerPrefs.SetInt("wip", 1);
        }
        else
        {
            PlayerPrefs.SetInt("wip", 0);
        }

        source = GetComponent<AudioSource>();
        // musicObj must carry an AudioSource.
        musicSource = musicObj.GetComponent<AudioSource>();

        // "LastAd" is cleared every time this component wakes.
        PlayerPrefs.DeleteKey("LastAd");
    }

    // Use this for initialization
    void Start()
    {
        cont = false;

        // The language is fixed to "EN", so progress keys read as "EN0", "EN1" and so on.
        lang = "EN";
        PlayerPrefs.SetString("Language", lang);

        

        doBackground();

        // Progress counts when "EN0" exists and either it, Coins or Hours is positive; for example
        // EN0 = 0 with Coins = 5 still sets cont. Without the "EN0" key, Coins and Hours are not
        // checked.
        if (PlayerPrefs.HasKey(lang + "0"))
            if (PlayerPrefs.GetInt(lang + "0") > 0 || PlayerPrefs.GetInt("Coins") > 0 || PlayerPrefs.GetInt("Hours") > 0)
            {
                cont = true;
            }

        // Must come after cont is set, because setLanguage reads cont to choose the start caption;
        // doScores then needs the menuLast and menuBest prefixes that loading fills.
        loadLanguage();
        doScores();

        if (PlayerPrefs.HasKey("Quality"))
        {
            int quality = PlayerPrefs.GetInt("Quality");

            qualitySlider.value = quality;
        }


        // A saved stop flag only switches the toggle off here.
        sound = true;
        if (PlayerPrefs.HasKey("SoundStop"))
            if (PlayerPrefs.GetInt("SoundStop") == 1)
                soundToggle.isOn = false;

        music = true;
        if (PlayerPrefs.HasKey("MusicStop"))
            if (PlayerPrefs.GetInt("MusicStop") == 1)
                musicToggle.isOn = false;

        if (PlayerPrefs.HasKey("SoundVol"))
            soundVol = PlayerPrefs.GetFloat("SoundVol");
        else
        {
            // Defaults of 1 for sound and 0.3 for music are saved on first run, so MusicScript,
            // which reads "MusicVol", finds a value too.
            soundVol = 1f;
            PlayerPrefs.SetFloat("SoundVol", soundVol);
        }

        if (PlayerPrefs.HasKey("MusicVol"))
            musicVol = PlayerPrefs.GetFloat("MusicVol");
        else
        {
            musicVol = 0.3f;
            PlayerPrefs.SetFloat("MusicVol", musicVol);
        }

        soundSlider.value = soundVol;
        musicSlider.value = musicVol;
        musicSource.volume = musicVol;

        if (music)
            musicSource.Play();
        else
            musicSource.Stop();

        if (PlayerPrefs.HasKey("Speed"))
            speed = PlayerPrefs.GetInt("Speed");
        else
        {
            // The default speed 2 selects the menuSpeed2 caption.
            speed = 2;
            PlayerPrefs.SetInt("Speed", speed);
        }

        // The language is already loaded at this point, so the caption lookup has text to show.
        setSpeedSlider();
        speedSlider.value = speed;

        tut = true;
        if (PlayerPrefs.HasKey("TutStop"))
            if (PlayerPrefs.GetInt("TutStop") == 1)
                tutToggle.isOn = false;

        // A starting level only applies if setStartingLevel stores one during this menu visit.
        PlayerPrefs.DeleteKey("Level");

        if (wip)
        {
            startLevel.gameObject.SetActive(true);
            level = 0;
            startLevel.text = "" + level;

        }

        // Without progress, the restart button and its caption are greyed to (0.9, 0.9, 0.9).
        if (!cont)
        {
            Color colore = new Color(0.90f, 0.90f, 0.90f, 1);

            restartButt.GetComponent<Image>().color = colore;
            menuReStartExtra.color = colore;
        }

        // Start ends on the main panel, with the options controls hidden and scores shown or
        // hidden by doScores.
        doHideOptions();
    }

    /// <summary>
    /// Shows last and best scores only when "LastScore" exists and is nonzero. "BestScore" is read
    /// without a key check, so a missing key shows 0. For example, LastScore 120 shows menuLast
    /// followed by 120.
    /// </summary>
    private void doScores()
    {
        if ((PlayerPrefs.HasKey("LastScore")) && (PlayerPrefs.GetInt("LastScore") != 0))
        {
            menuLastTxt.text = menuLast + PlayerPrefs.GetInt("LastScore");
            menuBestTxt.text = menuBest + PlayerPrefs.GetInt("BestScore");

            menuLastTxt.gameObject.SetActive(true);
            menuBestTxt.gameObject.SetActive(true);
        }
        else
        {
            menuLastTxt.gameObject.SetActive(false);
            menuBestTxt.gameObject.SetActive(false);
        }
    }

    private void doBackground()
    {
        back_en.gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update()
    {
        if (wip)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                QuitGame();
            }
        }
    }

    // Main Methods

    public void reStartGame()
    {
        // With no saved progress this does nothing.
        if (!cont)
        {
            return;

        }

        if (sound)
        {
            source.PlayOneShot(clickSound, soundVol);
        }

        menuConfirm.gameObject.SetActive(false);

        // Stops the music and hides the menu before the scene switch.
        prepareLoad();

        // Deletes the 41 keys from lang + 0 through lang + 40, that is "EN0" through "EN40".
        for (int i = 0; i < 41; i++)
        {
            PlayerPrefs.DeleteKey(lang + i);
        }

        // Clears the tutorial flags, including TutOug, which toggleTut leaves alone.
        PlayerPrefs.DeleteKey("TutMap");
        PlayerPrefs.DeleteKey("TutRegion");
        PlayerPrefs.DeleteKey("TutQuiz");
        PlayerPrefs.DeleteKey("TutProtest");
        PlayerPrefs.DeleteKey("TutMilitia");
        PlayerPrefs.DeleteKey("TutOug");

        PlayerPrefs.DeleteKey(lang + "Refused");

        // With EN0, Coins and Hours gone, cont is false on the next menu visit.
        PlayerPrefs.DeleteKey("Coins");
        PlayerPrefs.DeleteKey("Hours");
        PlayerPrefs.DeleteKey("NoBonus");

        SceneManager.LoadScene(1);
    }

    public void OpenCopyright()
    {
        Application.OpenURL(menuURL);
    }

    public void QuitGame()
    {
        // Only in wip mode with the wipe toggle on; this erases settings as well as progress.
        if ((wip) && (wipe.isOn))
        {
            PlayerPrefs.DeleteAll();
        }

        Application.Quit();
    }

    public void startGame()
    {

        // Reads "SoundStop" from PlayerPrefs instead of using the sound field.
        bool soundOn = true;
        if (PlayerPrefs.HasKey("SoundStop"))
            if (PlayerPrefs.GetInt("SoundStop") == 1)
                soundOn = false;

        if (soundOn)
        {
            source.PlayOneShot(clickSound, soundVol);
        }

        prepareLoad();

        SceneManager.LoadScene(1);
    }


    // Language Methods


    public void changeLanguage()
    {
        // Repeats the progress check from Start, and also restores the active button colors when
        // progress exists.
        lang = "EN";

        PlayerPrefs.SetString("Language", lang);

        doBackground();

        cont = false;
        // lang + 0 concatenates to "EN0", the same key and progress Start checks.
        if (PlayerPrefs.HasKey(lang + 0))
        {
            if (PlayerPrefs.GetInt(lang + 0) > 0 || PlayerPrefs.GetInt("Coins") > 0 || PlayerPrefs.GetInt("Hours") > 0)
            {
                cont = true;
            }
        }

        if (!cont)
        {
            Color colore = new Color(0.90f, 0.90f, 0.90f, 1);

            restartButt.GetComponent<Image>().color = colore;
            menuReStartExtra.color = colore;

        }
        else
        {
            // The active color is (0, 0.667, 1, 1).
            restartButt.GetComponent<Image>().color = new Color(0.0f, 2.0f / 3, 1, 1);

            menuReStartExtra.color = new Color(0.2407548f, 0.3281634f, 0.4485294f, 1);
        }

        loadLanguage();
    }

    /// <summary>
    /// Reads the text asset Resources/Lang/Menu-EN line by line and copies each "name = value" line
    /// into the MenuLanguage field of that name through reflection. Lines without '=' are skipped,
    /// empty values leave the field unset, and any text after a second '=' is dropped.
    /// </summary>
    private void loadLanguage()
    {
        language = new MenuLanguage();

        TextAsset txt = Resources.Load("Lang/Menu-" + lang) as TextAsset;

        List<string> textLines = new List<string>();

        textLines.AddRange(txt.text.Split('\n'));

        foreach (string line in textLines)
        {

            if (line.Contains("="))
            {
                string[] assign = line.Split('=');
                assign[0] = assign[0].Replace(" ", "").Replace("\r", "");
                // For example, "menuTitle = Hello;World\r" gives the key "menuTitle" and the value
                // " Hello\nWorld"; the leading space after '=' is kept.
                assign[1] = assign[1].Replace("\r", "").Replace(";", "\n");


                if (assign[1] != null)
                {
                    if (assign[1] != "")
                    {
                        // Each key must match a public field name in MenuLanguage.
                        language.GetType().GetField(assign[0]).SetValue(language, assign[1]);
                    }
                }
            }
        }

        textLines.Clear();

        setLanguage();
    }

    /// <summary>
    /// Reads a MenuLanguage string field by name.
    /// </summary>
    private string getLanguage(string field)
    {
        return (string)language.GetType().GetField(field).GetValue(language);
    }

    /// <summary>
    /// Finds the public Text field of this component named key and sets its text to the language
    /// string named field; for example, the menuSpeedLabel Text gets the menuSpeed string.
    /// </summary>
    private void setLanguage(string key, string field)
    {
        ((Text)GetType().GetField(key).GetValue(this)).text = getLanguage(field);
    }

    /// <summary>
    /// Captions whose lookups differ from their own names are the start caption, which depends on
    /// cont, and menuSpeedLabel, which uses menuSpeed; the menuSpeed Text itself is set by
    /// setSpeedSlider.
    /// </summary>
    private void setLanguage()
    {
        setLanguage("menuTitle", "menuTitle");
        setLanguage("menuStart", "menuStart");

        if (!cont)
        {
            setLanguage("menuStartExtra", "menuStartExtra");
        }
        else
        {
            setLanguage("menuStartExtra", "menuStartExtraCont");
        }

        setLanguage("menuReStart", "menuReStart");
        setLanguage("menuReStartExtra", "menuReStartExtra");
        setLanguage("menuQuit", "menuQuit");
        setLanguage("menuQuitExtra", "menuQuitExtra");
        setLanguage("menuTutorial", "menuTutorial");
        setLanguage("menuSound", "menuSound");
        setLanguage("menuMusic", "menuMusic");
        setLanguage("menuCopy", "menuCopy");
        setLanguage("menuLoading", "menuLoading");
        setLanguage("menuQuality", "menuQuality");

        setLanguage("menuConfirm", "menuConfirm");
        setLanguage("menuYes", "menuYes");
        setLanguage("menuNo", "menuNo");


        menuURL = getLanguage("menuURL");
        menuLast = getLanguage("menuLast");
        menuBest = getLanguage("menuBest");

        setLanguage("menuSpeedLabel", "menuSpeed");

        getLanguage("menuSpeed1");
        getLanguage("menuSpeed2");
        getLanguage("menuSpeed3");

        setSpeedSlider();

    }

    /// <summary>
    /// Slider callback that saves the volume and keeps musicToggle in step, switching it on above 0
    /// and off at 0.
    /// </summary>
    public void setMusicVol()
    {
        musicVol = musicSlider.value;
        musicSource.volume = musicVol;
        PlayerPrefs.SetFloat("MusicVol", musicVol);

        if (musicVol > 0f)
        {
            if (!musicToggle.isOn)
            {
                musicToggle.isOn = true;
            }
        }
        else if (musicVol == 0f)
        {
            if (musicToggle.isOn)
            {
                musicToggle.isOn = false;
            }
        }
    }

    /// <summary>
    /// soundVol is the volume scale passed to every click PlayOneShot.
    /// </summary>
    public void setSoundVol()
    {

        soundVol = soundSlider.value;
        PlayerPrefs.SetFloat("SoundVol", soundVol);

        if (soundVol > 0f)
        {
            if (!soundToggle.isOn)
            {
                soundToggle.isOn = true;
            }
        }
        else if (soundVol == 0f)
        {
            if (soundToggle.isOn)
            {
                soundToggle.isOn = false;
            }
        }
    }

    /// <summary>
    /// Muting stores the current volume and moves the slider to 0. Unmuting puts it back, using
    /// 0.01 when the stored value was 0 so the slider leaves 0. For example, 0.6 goes to 0 and then
    /// back to 0.6.
    /// </summary>
    public void toggleSound()
    {
        if (sound == true)
        {
            lastSoundVol = soundVol;
            sound = false;
            PlayerPrefs.SetInt("SoundStop", 1);
            soundSlider.value = 0f;
        }
        else
        {
            sound = true;
            PlayerPrefs.SetInt("SoundStop", 0);
            if (lastSoundVol == 0f)
            {
                lastSoundVol = 0.01f;
            }

            soundSlider.value = lastSoundVol;
        }
    }

    /// <summary>
    /// Works like toggleSound and also starts or stops musicSource to match.
    /// </summary>
    public void toggleMusic()
    {
        if (music == true)
        {
            lastMusicVol = musicVol;
            music = false;
            PlayerPrefs.SetInt("MusicStop", 1);
            musicSlider.value = 0f;

        }
        else
        {
            music = true;
            PlayerPrefs.SetInt("MusicStop", 0);
            if (lastMusicVol == 0f)
            {
                lastMusicVol = 0.01f;
            }

            musicSlider.value = lastMusicVol;
        }

        if (music == true)
        {
            musicSource.Play();
        }
        else
        {
            musicSource.Stop();
        }
    }

    /// <summary>
    /// Rounds the slider value, so 2.4 becomes speed 2.
    /// </summary>
    public void setSpeed()
    {
        speed = Mathf.RoundToInt(speedSlider.value);
        PlayerPrefs.SetInt("Speed", speed);
        setSpeedSlider();

    }

    /// <summary>
    /// Needs language to be loaded, because it reads the menuSpeed1, menuSpeed2 and menuSpeed3
    /// strings.
    /// </summary>
    private void setSpeedSlider()
    {
        if (speed == 1)
        {
            menuSpeed.text = language.menuSpeed1;
        }
        else if (speed == 2)
        {
            menuSpeed.text = language.menuSpeed2;
        }
        else
        {
            menuSpeed.text = language.menuSpeed3;
        }
    }

    /// <summary>
    /// Turning the tutorial back on clears the tutorial flags so the tutorials show again; TutOug
    /// is not cleared here.
    /// </summary>
    public void toggleTut()
    {
        if (tut)
        {
            tut = false;
            PlayerPrefs.SetInt("TutStop", 1);

        }
        else
        {
            tut = true;
            PlayerPrefs.SetInt("TutStop", 0);
            PlayerPrefs.DeleteKey("TutMap");
            PlayerPrefs.DeleteKey("TutRegion");
            PlayerPrefs.DeleteKey("TutQuiz");
            PlayerPrefs.DeleteKey("TutProtest");
            PlayerPrefs.DeleteKey("TutMilitia");
        }
    }

    public void setStartingLevel()
    {
        // Empty or non-numeric input gives level 0.
        int.TryParse(startLevel.text, out level);
        PlayerPrefs.SetInt("Level", level);
    }

    /// <summary>
    /// Hides every main-menu control and shows the white overlay and loading text.
    /// </summary>
    private void prepareLoad()
    {
        musicSource.Stop();

        white.gameObject.SetActive(true);
        menuLoading.gameObject.SetActive(true);

        menuAvatar.SetActive(false);

        startButt.gameObject.SetActive(false);
        restartButt.gameObject.SetActive(false);
        exitButt.gameObject.SetActive(false);
        startExtra.gameObject.SetActive(false);
        reStartExtra.gameObject.SetActive(false);
        exitExtra.gameObject.SetActive(false);
        copyButt.gameObject.SetActive(false);
        optionsButt.gameObject.SetActive(false);
        menuLastTxt.gameObject.SetActive(false);
        menuBestTxt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays the click sound before switching panels, unlike doShowOptions.
    /// </summary>
    public void showOptions()
    {
        if (sound)
        {
            source.PlayOneShot(clickSound, soundVol);
        }

        doShowOptions();
    }

    public void doShowOptions()
    {
        startButt.gameObject.SetActive(false);
        restartButt.gameObject.SetActive(false);
        exitButt.gameObject.SetActive(false);
        startExtra.gameObject.SetActive(false);
        reStartExtra.gameObject.SetActive(false);
        exitExtra.gameObject.SetActive(false);
        copyButt.gameObject.SetActive(false);
        optionsButt.gameObject.SetActive(false);
        menuLastTxt.gameObject.SetActive(false);
        menuBestTxt.gameObject.SetActive(false);

        menuButt.gameObject.SetActive(true);
        soundSlider.gameObject.SetActive(true);
        musicSlider.gameObject.SetActive(true);
        speedSlider.gameObject.SetActive(true);
        tutToggle.gameObject.SetActive(true);
        musicToggle.gameObject.SetActive(true);
        soundToggle.gameObject.SetActive(true);
        menuQuality.gameObject.SetActive(true);
        menuSpeedLabel.gameObject.SetActive(true);
        qualitySlider.gameObject.SetActive(true);

        // The wip-only controls appear only in wip mode.
        if (wip)
        {
            startLevel.gameObject.SetActive(true);
            wipe.gameObject.SetActive(true);
        }
    }

    public void hideOptions()
    {
        if (sound)
        {
            source.PlayOneShot(clickSound, soundVol);
        }

        doHideOptions();
    }

    /// <summary>
    /// Also hides the wip controls, whether or not wip is set.
    /// </summary>
    private void doHideOptions()
    {
        startButt.gameObject.SetActive(true);
        restartButt.gameObject.SetActive(true);
        exitButt.gameObject.SetActive(true);
        startExtra.gameObject.SetActive(true);
        reStartExtra.gameObject.SetActive(true);
        exitExtra.gameObject.SetActive(true);
        copyButt.gameObject.SetActive(true);
        optionsButt.gameObject.SetActive(true);

        // doScores decides whether the score texts are visible.
        doScores();

        menuButt.gameObject.SetActive(false);
        soundSlider.gameObject.SetActive(false);
        musicSlider.gameObject.SetActive(false);
        speedSlider.gameObject.SetActive(false);
        tutToggle.gameObject.SetActive(false);
        musicToggle.gameObject.SetActive(false);
        soundToggle.gameObject.SetActive(false);
        menuQuality.gameObject.SetActive(false);
        menuSpeedLabel.gameObject.SetActive(false);
        qualitySlider.gameObject.SetActive(false);
        startLevel.gameObject.SetActive(false);
        wipe.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rounds the slider to a quality index, applies it with expensive changes allowed, and saves
    /// it.
    /// </summary>
    public void setQuality()
    {
        int quality = Mathf.RoundToInt(qualitySlider.value);

        QualitySettings.SetQualityLevel(quality, true);

        PlayerPrefs.SetInt("Quality", quality);
    }

    /// <summary>
    /// Hides the main buttons and shows the confirmation text; reStartGame or cancelRestart then
    /// takes over.
    /// </summary>
    public void confirmRestart()
    {

        if (!cont)
        {
            return;
        }

        if (sound)
        {
            source.PlayOneShot(clickSound, soundVol);
        }

        startButt.gameObject.SetActive(false);
        restartButt.gameObject.SetActive(false);
        exitButt.gameObject.SetActive(false);
        startExtra.gameObject.SetActive(false);
        reStartExtra.gameObject.SetActive(false);
        exitExtra.gameObject.SetActive(false);
        copyButt.gameObject.SetActive(false);
        optionsButt.gameObject.SetActive(false);
        menuConfirm.gameObject.SetActive(true);
    }

    public void cancelRestart()
    {
        if (sound)
        {
            source.PlayOneShot(clickSound, soundVol);
        }

        startButt.gameObject.SetActive(true);
        restartButt.gameObject.SetActive(true);
        exitButt.gameObject.SetActive(true);
        startExtra.gameObject.SetActive(true);
        reStartExtra.gameObject.SetActive(true);
        exitExtra.gameObject.SetActive(true);
        copyButt.gameObject.SetActive(true);
        optionsButt.gameObject.SetActive(true);
        menuConfirm.gameObject.SetActive(false);
    }

    /// <summary>
    /// Field names are the keys in the language file; loadLanguage and getLanguage reach them by
    /// name, so they must stay public string fields.
    /// </summary>
    public class MenuLanguage
    {
        public string menuTitle;
        public string menuStart, menuStartExtra, menuStartExtraCont, menuReStart, menuReStartExtra, menuQuit, menuQuitExtra, menuTutorial, menuSound, menuMusic, menuCopy;
        public string menuURL, menuLoading;
        public string menuSpeed, menuSpeed1, menuSpeed2, menuSpeed3;
        public string menuQuality;
        public string menuConfirm, menuYes, menuNo;
        public string menuLast, menuBest;
    }
}
