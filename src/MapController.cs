/*
 * Drives the map scene of a game in which regions are unlocked one after another. It builds Region
 * and City records from per-language text resources, paints each region mesh by its saved score,
 * and lets the player click an unlocked region to move the camera there. While a region is
 * selected, updateRegion spawns coin, hour, quiz and general markers on free cities at timed
 * random intervals. Clicking a marker changes the score, or hands control to scene 2 through the
 * PlayerPrefs keys Refname, Refbonus and Refanswer, which Update reads back. Scores are saved per
 * region under the language code plus the region index, and processRegions unlocks regions in
 * tiers; finishing the last tier runs a camera fly-by and then wipes progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MapController : MonoBehaviour {
    /// <summary>
    /// When above zero, ending any region whose index is at or above this value starts the closing
    /// fly-by, and the game-over panel uses the Demo chapter instead of Finish.
    /// </summary>
    public int demo;
    public GameObject canvas;
    public Button scoreButt;
    public Button titleButt;
    public Button newsBar;
    public Button menuButt;
    public Button coinsButt;
    public Button hoursButt;
    public GameObject map;
    public GameObject music;
    public GameObject scriptObj;
    public GameObject arrowEN;
    public GameObject logo;
    public GameObject hawaii;
    public GameObject alaska;
    /// <summary>
    /// Prefabs cloned by placeCoin, placeHour, placeQuest and placeGen; each clone needs the
    /// controller component that its place method configures (QuestController for both quest and
    /// gen).
    /// </summary>
    public Transform coin;
    public Transform hour;
    public Transform quest;
    public Transform gen;
    public Transform avatar;

    /// <summary>
    /// Added to a region's center and to its per-region correction to give the camera target while
    /// that region is selected.
    /// </summary>
    public Vector3 camOffset;
    public Vector3 camAngle;
    /// <summary>
    /// World Y at which every spawned marker is placed, whatever the height of its city model.
    /// </summary>
    public float coinHeight;
    public float cityRadius;

    public Image tutImage;
    public Text mapTitle;
    public Text newsBarText;
    public Text scoreText;
    public Text tutorialTxt;
    public Text tutorialBody;
    public Text mapBreaking;
    public Text mapTVN;
    public Text mapTV;
    public Text deltaText;
    public Text coinsTxt;
    public Text hoursTxt;
    /// <summary>
    /// Anchored position the floating score delta is reset to each time processScore shows a new
    /// change; Update then drifts it to the right.
    /// </summary>
    public Vector3 deltaInitialPosition;

    public AudioClip clickSound;
    public AudioClip coinSound;
    public AudioClip onecoinSound;
    public AudioClip hourSound;
    public AudioClip newsSound;
    public AudioClip questSound;
    public AudioClip fireworksSound;
    public GameObject tutorial;
    public GameObject fireworks;

    /// <summary>
    /// Set in Start from the TutStop preference; when false, doTutorial only shows chapters called
    /// with over set.
    /// </summary>
    public bool tut;
    public int coinScore;
    public int hourScore;
    /// <summary>
    /// Seconds the news bar stays up after showNews.
    /// </summary>
    public float displayNewsTime;
    /// <summary>
    /// Multiplier that getLockedColor applies to the RGB of startColor to paint regions that are
    /// still locked.
    /// </summary>
    public float colorMult;
    /// <summary>
    /// Score gradient used by getRegionColor; processScore also reuses startColor to tint losses
    /// and endColor to tint gains.
    /// </summary>
    public Color startColor;
    public Color midColor;
    public Color endColor;
    /// <summary>
    /// Base lifetime for spawned markers, scaled down for later regions by (regionNo - sel) /
    /// regionNo in the place methods.
    /// </summary>
    public float questTime;
    /// <summary>
    /// Chances between 0 and 1, each compared with one random roll for its kind whenever the
    /// placement timer has run out.
    /// </summary>
    public float qFrq;
    public float coinFrq;
    public float hourFrq;
    public float gFrq;
    /// <summary>
    /// Seconds between placement attempts; Start divides it by speed, so 3 at speed 2 becomes 1.5.
    /// </summary>
    public float placeTime;
    
	public TextAsset regionsFile;
    public TextAsset citiesFile;
    
    public int missLimit;
    public int catchLimit;
    public int refBuffLimit;

    public Vector3 camRot;
	public Vector3 camEN;

	public Camera mainCam;
	/// <summary>
	/// Upper bound for both the coin and hour counters: checkCoins and checkHours clamp saved
	/// values to it, and updateRegion stops spawning that kind once it is reached.
	/// </summary>
	public int countLimit;

	private Vector3 camPosition;
	private Quaternion camRotation;
    /// <summary>
    /// Level taken once from PlayerPrefs; regions with an index below it are forced to their
    /// maximum score and shown finished.
    /// </summary>
    private int ffwd;
    private Animator camAnimator;
	private float soundVol;

    private AudioSource source;
	/// <summary>
	/// Number of lines in the regions file, used as the region count by every index loop.
	/// </summary>
	private int regionNo;
	/// <summary>
	/// Index of the selected region, or -1 on the overview; nearly every handler branches on it.
	/// </summary>
	private int sel;
    
	private List<Region> regions;
    private List<City> cities;
    
	/// <summary>
	/// True from pressing a region until the press ends; while it is set, initRegion will not start
	/// spawning.
	/// </summary>
	private bool clicked;
	private bool finished;
	/// <summary>
	/// Set while a tutorial panel is shown; Update then only listens for Escape to close it.
	/// </summary>
	private bool pause;
	private bool soundOn;
	/// <summary>
	/// Seconds left for the news bar. Zero means no news is shown, and showNews also uses zero to
	/// decide whether to play its sound.
	/// </summary>
	private float newsTimer;
	private int score;
	private float placeTimer;
    
	private MapLanguage language;
	private string lang;
	private int speed;
	/// <summary>
	/// Set once the game-over panel appears; after the panel is closed, the next unpaused Update
	/// wipes progress and returns to the menu.
	/// </summary>
	private bool restartGame;
	/// <summary>
	/// True while the fly-by animation plays; Update polls the animator until the animation has
	/// passed its end.
	/// </summary>
	private bool camFlyBy;
    
    private Color scoreColor;
    /// <summary>
    /// Runs from 1 down to 0 after each score change and drives the fade of the score tints.
    /// </summary>
    private float scoreTimer;
    /// <summary>
    /// Height of the pressed region before clickRegion sinks it by 0.3; declickRegion restores it.
    /// </summary>
    private float lastY;
    private int coins;
    private int hours;
    /// <summary>
    /// Link opened by doUrl; doTutorial sets it from mapURL only when asked to, and clears it
    /// otherwise.
    /// </summary>
    private string url;

    /// <summary>
    /// Picks the language code, falling back to EN when the preference is missing or empty. It then
    /// shows the map UI and loads the Regions and Cities text assets for that code, for example
    /// Lang/Regions-EN, so they are in place before Start calls initMap.
    /// </summary>
    private void Awake () {
        // language

        lang = PlayerPrefs.GetString("Language");

        if (lang == "" || lang == null) {
            lang = "EN";
        }

        // components

        source = GetComponent<AudioSource>();

        //camera

        mainCam.enabled = true;
        // Kept so doCameraFlyBy can swap in the fly-by controller and Update can poll its
        // progress.
        camAnimator = mainCam.GetComponent<Animator>();

        scoreButt.gameObject.SetActive(true);
        titleButt.gameObject.SetActive(true);
        menuButt.gameObject.SetActive(true);

        // map on, logo off

        this.map.SetActive(true);
        this.logo.SetActive(false);

        // determine file names for text

        regionsFile = Resources.Load("Lang/Regions-"+lang) as TextAsset;
        citiesFile = Resources.Load("Lang/Cities-"+lang) as TextAsset;
    }

    /// <summary>
    /// Restores counters and preferences, then builds the map. Order matters here. loadLanguage
    /// must run before initMap, because load writes language.mapScore into the score text. sel must
    /// become -1 before initMap, or processRegions would treat region 0, the field's default index,
    /// as selected.
    /// </summary>
    void Start () {

        // coins and hours

        checkCoins();
        checkHours();

        // player preferences

        if (PlayerPrefs.HasKey("Level")) {
            // The key is deleted right after reading, so a fast-forward applies to this scene load
            // only.
            ffwd = PlayerPrefs.GetInt("Level");
            PlayerPrefs.DeleteKey("Level");
        }

        loadLanguage();

        // Tutorials and sound stay on unless the matching Stop preference holds exactly 1.
        tut = true;
        
        if (PlayerPrefs.HasKey("TutStop") && PlayerPrefs.GetInt("TutStop") == 1) {
            tut = false;
        }

        soundOn = true;
        
        if (PlayerPrefs.HasKey("SoundStop") && PlayerPrefs.GetInt("SoundStop") == 1) {
            soundOn = false;
        }

        if (PlayerPrefs.HasKey("SoundVol")) {
	        soundVol = PlayerPrefs.GetFloat("SoundVol");
        }

        // set variables
        
        if (PlayerPrefs.HasKey("Speed")) {
            speed = PlayerPrefs.GetInt("Speed");
        }
        else {
            speed = 1;
        }

        sel = -1;
        
        // Scaled before placeTimer is seeded, so the first wait already uses the shorter interval.
        placeTime /= speed;
        
        placeTimer = placeTime;

        // init map

        setLanguage("mapTitle", "mapTitle");
        // Builds regions and cities and, through load, restores saved scores and tier unlocks; the
        // first region is unlocked right after.
        initMap();

        // enable first region

        enableRegion(0);

        // camera

        camRotation = Quaternion.Euler(camRot);
        // Overview pose; deselectRegion sends the camera target back here.
        camPosition = camEN;

        this.mainCam.transform.position = camPosition;
        this.mainCam.transform.rotation = camRotation;
        this.mainCam.GetComponent<CameraController>().targetPos = camPosition;
    }

    /// <summary>
    /// Reads the saved coin count and clamps it to countLimit. When the count is positive, it shows
    /// the coin button with a three-digit zero-padded label (7 becomes 007, 42 becomes 042);
    /// otherwise it hides the button. The clamped or zeroed count is written back. collectCoin and
    /// doCameraFlyBy also call it to refresh the button.
    /// </summary>
    private void checkCoins () {
        if (PlayerPrefs.HasKey("Coins")) {
            coins = PlayerPrefs.GetInt("Coins");

            if (coins > 0) {
                if (coins > countLimit) {
                    coins = countLimit;
                } 

                coinsButt.gameObject.SetActive(true);

                string padding = "";

                if (coins < 10) {
                    padding = "00";
                } 
                else if (coins < 100) {
                    padding = "0";
                } 

                coinsTxt.text = padding + coins;
            }
            else {
                coinsButt.gameObject.SetActive(false);
                coins = 0;
            }
        }
        else {
            coinsButt.gameObject.SetActive(false);
            coins = 0;
        }

        PlayerPrefs.SetInt("Coins", coins);
    }

    /// <summary>
    /// Same rules as checkCoins, applied to the hour counter and its button: clamp to countLimit,
    /// pad to three digits, hide at zero, save back.
    /// </summary>
    private void checkHours () {
        if (PlayerPrefs.HasKey("Hours")) {
            hours = PlayerPrefs.GetInt("Hours");

            if (hours > 0) {
                if (hours > countLimit) {
                    hours = countLimit;
                } 

                hoursButt.gameObject.SetActive(true);

                string padding = "";

                if (hours < 10) {
                    padding = "00";
                }
                else if (hours < 100) {
                    padding = "0";
                } 

                hoursTxt.text = padding + hours;
            }
            else {
                hoursButt.gameObject.SetActive(false);
                hours = 0;
            }
        }
        else {
            hoursButt.gameObject.SetActive(false);
            hours = 0;
        }

        PlayerPrefs.SetInt("Hours", hours);
    }

    /// <summary>
    /// Per-frame driver. While unpaused it fades the score tint, handles Escape, applies a pending
    /// quiz result, runs the restart and game-over steps, polls the fly-by, reads input, runs
    /// spawning and times out the news bar. While paused it only reads Escape to close the
    /// tutorial.
    /// </summary>
    private void Update () {
        if (!pause) {
            // color of score

            if (scoreTimer > 0) {
                // scoreTimer falls from 1 to 0, so both texts start fully in the gain or loss
                // color and fade to white and to transparent respectively.
                scoreText.color = Color.Lerp(Color.white, scoreColor, scoreTimer);
                deltaText.color = Color.Lerp(Color.clear, scoreColor, scoreTimer);

                scoreTimer -= Time.deltaTime;

                // move it a little

                Vector3 v = deltaText.rectTransform.anchoredPosition;
                // Drifts the delta text right at 10 units per second while it fades.
                deltaText.rectTransform.anchoredPosition = new Vector3(v.x + Time.deltaTime * 10, v.y, v.z);

                if (scoreTimer <= 0) {
                    scoreTimer = 0;
                    scoreColor = Color.white;
                    deltaText.gameObject.SetActive(false);
                }
            }
        
            // menu
        
            if (Input.GetKeyDown(KeyCode.Escape)) {
                menu();
            }

            // ref

            if (PlayerPrefs.HasKey("Refname")) {
                // A Refname left by collectQuest or collectGen marks a return from the quiz scene.
                // The region is selected again, its cities are shown, and Refanswer is turned into
                // a score change. Refname is deleted first so the result is applied once.
                string refname = PlayerPrefs.GetString("Refname");
                PlayerPrefs.DeleteKey("Refname");

                Region reg = getRegion(refname);
                sel = getRegionId(reg);
                selectRegion(sel);
                enableCities(reg);

                if (PlayerPrefs.GetInt("Refanswer") > 0) {
                    if (PlayerPrefs.GetInt("Refbonus") == 1) {
                        // Example with qScore 6 and Refanswer 2: a general (Refbonus 1) gives
                        // 6*2+2 = 14 and blocks further generals in the region, while a plain quiz
                        // gives 6+2 = 8.
                        processScore(reg.qScore * 2 + PlayerPrefs.GetInt("Refanswer"));
                        reg.hadGen = true;
                    }
                    else {
                        processScore(reg.qScore + PlayerPrefs.GetInt("Refanswer"));
                    }
                }
                else {
                    // -reg.qScore / 2 is integer division truncating toward zero before rounding,
                    // so qScore 5 costs 2 and qScore 6 costs 3.
                    processScore(Mathf.RoundToInt(-reg.qScore / 2));
                }

                PlayerPrefs.DeleteKey("Refanswer");
            }

            // restartGame stays set, but this code runs only when unpaused, so wipe and menu wait
            // until the game-over panel is closed; menu itself also refuses while the panel is
            // active.
            if (restartGame) {
                wipe();
                menu();
            }

            // game over

            if (finished) {
                // Opened with over set, so the panel appears even when tutorials are off; the
                // Finish body gets the final score appended.
                if (demo > 0) {
                    doTutorial("Demo", true, false);
                }
                else {
                    doTutorial("Finish", true, false);
                    tutorialBody.text += score;
                }

                // Clearing finished opens the panel once; restartGame takes over on a later frame.
                finished = false;
                restartGame = true;
            }

            // fire works

            if (camFlyBy) {
	            // normalizedTime above 1 means the current state of layer 0 has played through
	            // once. The game-over flag set here is handled on the next frame, because the
	            // finished check above has already run in this frame.
	            if (camAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f && !camAnimator.IsInTransition(0)) {
                    camFlyBy = false;
                    finished = true;
                }
            }

            // declick

            if (!Application.isMobilePlatform) {
                checkMouse();
            }
            else {
                checkTap();
            }

            // in a region
            
            if (sel >= 0) {
                // Region start-up and spawning only happen while a region is selected.
                updateRegion();
            }

            // hide news after displayNewsTime

            if (newsTimer > 0) {
                newsTimer -= Time.deltaTime;

                // Clamped to exactly zero because showNews treats zero as the no-news state.
                if (newsTimer < 0) {
                    newsTimer = 0;
                    hideNews();
                }
            }
        }
        else {
            // close tut also with back key

            if (Input.GetKeyDown(KeyCode.Escape)) {
                closeTut();
            }
        }
    }

	/// <summary>
	/// Parses the region file, one region per line as name;maxScore;qScore;x;y;z, where the last
	/// three fields are the camera correction. The city file is parsed as city;region. Each region
	/// is then bound to its scene object by startRegion, and load applies saved scores. Regions
	/// keep the file order, and that order is the index used for unlock tiers and PlayerPrefs keys.
	/// </summary>
	private void initMap() {

        // init lists

        regions = new List<Region>();
        cities = new List<City>();

        // load regions

        string[] fields;
        string name;
        int maxScore;
        int qScore;
        float rOffsetX;
        float rOffsetY;
        float rOffsetZ;

        List<string> regionLines = new List<string>();
        regionLines.AddRange(regionsFile.text.Split('\n'));
        // Every line counts as a region, so the file must hold no blank lines.
        regionNo = regionLines.Count;

        foreach (string regionLine in regionLines) {
            fields = regionLine.Split(';');

            name = fields[0];
            maxScore = int.Parse(fields[1]);
            qScore = int.Parse(fields[2]);
            rOffsetX = float.Parse(fields[3]);
            rOffsetY = float.Parse(fields[4]);
            rOffsetZ = float.Parse(fields[5]);

            // add region

            regions.Add(new Region(name, maxScore, qScore, rOffsetX, rOffsetY, rOffsetZ));
        }

        regionLines.Clear();

        // load cities

        List<string> cityLines = new List<string>();
        cityLines.AddRange(citiesFile.text.Split('\n'));

        foreach (string cityLine in cityLines) {
            fields = cityLine.Split(';');

            string cityName = fields[0];
            // Removing the carriage return lets the region name match Region.name exactly in
            // startRegion when the file uses Windows line ends.
            fields[1] = fields[1].Replace("\r", "");
            string regionName = fields[1];

            // add city

            cities.Add(new City(cityName, regionName));
        }
            
        cityLines.Clear();

        // init regions

        for (int i = 0; i < regionNo; i++) {
            startRegion(i);
        }

        // load map and update regions

        load();
    }

    /// <summary>
    /// Finds the region's scene object by name and adds a MeshCollider and the Region tag so
    /// processClick can hit it. It paints the region in the locked color and computes its center
    /// for camera targeting. Cities whose region field equals this name are attached, and their
    /// &lt;name&gt;_city models under the map, where found, are hidden until the region is opened.
    /// </summary>
    private void startRegion(int i) {
        Region reg = regions[i];

        // determine gameObject of current region

        reg.regObj = GameObject.Find(reg.name);

        // attach mesh collider

        reg.regObj.AddComponent<MeshCollider>();
        reg.regObj.tag = "Region"; 

        // paint it locked

        setRegionColor(reg, getLockedColor(startColor));

        // calculate center

        reg.center = CalculateCenter(reg.regObj.transform);

        // determine cities

        foreach (City city in cities) {
            if (city.region.Equals(reg.name)) {
                reg.regCities.Add(city);

                // if object exists, load

                GameObject obj = findCityObj(city.name + "_city");

                if (obj != null) {
                    city.cityObj = obj;
                    city.cityObj.SetActive(false);
                }
            }
        }
    }

	/// <summary>
	/// Mobile input: a touch that began this frame counts as a click, and the press ends once no
	/// finger remains.
	/// </summary>
	private void checkTap() {
        // mouse button or touch screen

        if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) {
            processClick(Input.GetTouch(0).position);       
        }

        if (clicked && Input.touchCount == 0) {
            declick();
        }
    }

    /// <summary>
    /// Desktop input: pressing the left button clicks, and releasing it ends the press.
    /// </summary>
    private void checkMouse() {
        // mouse button or touch screen

        if (Input.GetMouseButtonDown(0)) {
            processClick(Input.mousePosition);   
        }

        if (clicked && !Input.GetMouseButton(0)) {
            declick();
        }
    }

    /// <summary>
    /// Casts a ray from the camera through the screen point and dispatches on the hit collider's
    /// tag. Regions react only on the overview, and markers only while a region is selected, so
    /// clicking another region during a visit is ignored. Coin and hour clicks also mark the region
    /// so it offers no more of that kind, and add coinScore or hourScore through processScore.
    /// </summary>
    private void processClick(Vector3 pos) {
        Ray ray = mainCam.ScreenPointToRay(pos);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit)) {
            if (hit.collider.CompareTag("Region")) {
                if (sel < 0) {
                    clickRegion(hit.collider.gameObject);
                    clicked = true;
                }
            }
            else if (hit.collider.CompareTag("Coin")) {
                if (sel >= 0) {
                    collectCoin(hit.collider.gameObject);

                    regions[sel].hadCoin = true;

                    processScore(coinScore);
                }
            }
            else if (hit.collider.CompareTag("Hour")) {
                if (sel >= 0) {
                    collectHour(hit.collider.gameObject);

                    regions[sel].hadHour = true;

                    processScore(hourScore);
                }
            }
            else if (hit.collider.CompareTag("Question")) {
                if (sel >= 0) {
                    collectQuest(hit.collider.gameObject);
                }
            }
            else if (hit.collider.CompareTag("General")) {
                if (sel >= 0) {
                    collectGen(hit.collider.gameObject);

                    regions[sel].hadGen = true;
                }
            }
        }
    }

    /// <summary>
    /// Restores the first pressed region found and clears the press flag; if no region is marked,
    /// clicked stays set and the next frame tries again.
    /// </summary>
    private void declick() {
        // determine clicked region

        foreach (Region reg in regions) {
            if (reg.clicked) {
                declickRegion(reg);
                clicked = false;

                return;
            }
        }    
    }

	/// <summary>
	/// These overloads resolve the Region through the object's name, which startRegion made equal
	/// to the region name.
	/// </summary>
	private void clickRegion(GameObject other) {
        Region reg = getRegion(other.name);
        clickRegion(reg);
    }

    private void declickRegion(GameObject other) {
        Region reg = getRegion(other.name);
        declickRegion(reg);
    }

    /// <summary>
    /// Only an unlocked, unfinished region reacts. It sinks 0.3 units as press feedback, becomes
    /// the selection, moves the camera target there and shows its cities.
    /// </summary>
    private void clickRegion(Region reg) {
        if (reg.active && !reg.finished) {
            lastY = reg.regObj.transform.position.y;
            reg.clicked = true;
            reg.regObj.transform.position = new Vector3(reg.regObj.transform.position.x, reg.regObj.transform.position.y - 0.3f, reg.regObj.transform.position.z);
            sel = getRegionId(reg);

            selectRegion(sel);

            if (soundOn) {
                source.PlayOneShot(clickSound, soundVol);
            }
            
            // enable cities

            enableCities(reg);
        }
    }

    private void declickRegion(Region reg) {
        if (reg.clicked) {
            reg.clicked = false;
            reg.regObj.transform.position = new Vector3(reg.regObj.transform.position.x, lastY, reg.regObj.transform.position.z);
        }
    }

	/// <summary>
	/// Linear search by name; returns null when no region matches.
	/// </summary>
	private Region getRegion(string name) {
        foreach (Region reg in regions) {
            if (reg.name == name) {
                return reg;
            }
        }

        return null;
    }

    /// <summary>
    /// Index of the region with the same name, or -1 when none matches.
    /// </summary>
    private int getRegionId(Region region) {
        for (int i = 0; i < regionNo; i++) {
            if (regions[i].name == region.name) {
                return i;
            }
        }

        return -1;
    }

    private void disableRegion(int i) {
        disableRegion(regions[i]);
    }

	/// <summary>
	/// Locks the region against clicks but paints it with its score color; callers that want the
	/// locked look repaint it afterward.
	/// </summary>
	private void disableRegion(Region reg) {
        reg.active = false;

        // paint relative nuance of red

        setRegionColor(reg, getRegionColor(reg));
    }

	/// <summary>
	/// Unlocks a region unless it is finished. Regions below the fast-forward level are first
	/// forced finished. A finished region is only repainted, and clickRegion rejects it, so
	/// finished regions cannot be entered again.
	/// </summary>
	private void enableRegion(int i) {
        Region reg = regions[i];

        // if fast_forward is activated, force it finished

        if (ffwd > 0 && i < ffwd) {
            reg.finished = true;

            setRegionColor(reg, endColor);
        }

        // if already finished, return

        if (reg.finished) {
            // show color

            setRegionColor(reg, getRegionColor(reg));

            return;
        }

        // enable

        reg.active = true;

        // repaint

        setRegionColor(reg, getRegionColor(reg));
    }

    /// <summary>
    /// Callers pass sel, because the score line reads regions[sel] while the title and camera use
    /// the argument. Selecting region 0 hides the entry arrow. The camera target becomes center
    /// plus camOffset plus the region's correction, looking down at camAngle.
    /// </summary>
    private void selectRegion(int i) {
        if (i == 0) {
            arrowEN.SetActive(false);   
        }

        Region reg = regions[i];

        // show title

        mapTitle.text = reg.name;
        scoreText.text = language.mapScore + regions[sel].score + "/" + regions[sel].maxScore;

        // translate camera to region

        Vector3 corr = new Vector3(reg.xCorr, reg.yCorr, reg.zCorr);
        mainCam.GetComponent<CameraController>().targetPos = reg.center + camOffset + corr;

        // rotate camera to look down

        mainCam.GetComponent<CameraController>().targetRot = Quaternion.Euler(camAngle);
    }

    /// <summary>
    /// Leaves a region. It sends the camera back to the overview pose, destroys the region's coins,
    /// hours and quiz or general markers, marks the region for re-initialisation and hides its
    /// cities. processRegions then runs while sel still names the region, so a negative score can
    /// be settled. Only after that are sel cleared and the overview title and total restored.
    /// </summary>
    private void deselectRegion() {
        // move camera and map back

        this.mainCam.GetComponent<CameraController>().targetPos = camPosition;
        this.mainCam.GetComponent<CameraController>().targetRot = camRotation;

        // destroy coins

        if (sel >= 0) {
            // The null checks matter because Unity reports already destroyed objects as null.
            foreach (Transform coin in regions[sel].coins) {
                if (coin != null) {
                    Destroy(coin.gameObject);
                }
            }

            // destroy hours
            
            foreach (Transform h in regions[sel].hours) {
                if (h != null) {
                    Destroy(h.gameObject);
                }
            }

            // destroy questions

            foreach (Transform q in regions[sel].quests) {
                if (q != null) {
                    Destroy(q.gameObject);
                }
            }

            // reset region

            regions[sel].inited = false;

            // disable cities
        
            disableCities(sel);
        }

        // checkup regions

        processRegions();

        // remove selection

        sel = -1;
        mapTitle.text = language.mapTitle;
        scoreText.text = language.mapScore + score;
    }

    /// <summary>
    /// Settles a negative score in the selected region, then unlocks regions tier by tier and
    /// offers the Map tutorial. The tiers are region 0, then 1–2, 3–5, 6–9, 10–14, and after that
    /// blocks of five. Each tier opens when every region of the tier before it has reached its
    /// maximum.
    /// </summary>
    private void processRegions() {
        // negative selected region

        if (sel >= 0 && regions[sel].score < 0) {
            // deduct score

            int debt = -regions[sel].score;
            // The negative balance becomes a debt, and the selected region is reset to 0 and
            // saved.
            regions[sel].score = 0;
            PlayerPrefs.SetInt(lang + sel, regions[sel].score);

            if (sel == 0) {
                score = 0;
            }
            else {
                // deduct points from previous regions

                for (int i = regionNo - 1; i >= 0; i--) {
                    // The debt is taken from regions walking down from the last index, so regions
                    // later than the selected one are visited too. Every region visited before the
                    // debt is paid is relocked and reset, even one with no score. Example with
                    // three regions, region 2 at -5, region 1 at 3 and region 0 at 10: region 2 is
                    // reset, region 1 drops to 0 leaving a debt of 2, and region 0 drops to 8.
                    Region reg = regions[i];

                    if (debt == 0) {
                        break;
                    }
                    else {
                        reg.finished = false;
                        reg.active = false;
                        reg.clicked = false;
                        reg.inited = false;
                        reg.selected = false;
                        setRegionColor(reg, getLockedColor(startColor));

                        if (reg.score > 0) {

                            // A debt equal to the score takes the partial branch and leaves
                            // exactly 0.
                            if (debt > reg.score) {
                                // update negative

                                debt -= reg.score;

                                // full deduct

                                reg.score = 0;
                                PlayerPrefs.SetInt(lang + i, reg.score);

                                // region 0

                                if (i == 0) {
                                    // Reaching region 0 with debt still above its score ends the
                                    // walk and zeroes the total.
                                    debt = 0;
                                    score = 0;
                                }
                            }
                            else {
                                // partial deduct

                                reg.score = reg.score - debt;
                                PlayerPrefs.SetInt(lang + i, reg.score);
                                debt = 0;

                                // finish

                                if (reg.score >= reg.maxScore) {
                                    reg.finished = true;
                                }
                            }
                        }
                    }
                }
            }

            // enable first region

            enableRegion(0);
        }

        // check if first region is finished, enable next

        if (checkFinished(0, 0)) {
            for (int i = 1; i <= 2; i++) {
                enableRegion(i);
            }
        }
        else {
            // The entry arrow points at region 0 while that region is unfinished.
            arrowEN.SetActive(true);
        }

        // fatti

        if (checkFinished(1, 2)) {
            for (int i = 3; i <= 5; i++) {
                enableRegion(i);
            }
        }

        // lega

        if (checkFinished(3, 5)) {
            for (int i = 6; i <= 9; i++) {
                enableRegion(i);
            }
        }

        // autonomi

        if (checkFinished(6, 9)) {
            for (int i = 10; i <= 14; i++) {
                enableRegion(i);
            }
        }

        // 42 - 5

        int lim = (regions.Count / 5 - 1) * 5;
        int rem = regions.Count - lim;

        for (int i = 10; i <= lim; i += 5) {
            // 40

            if (i == lim - 5) {
                // 45

                if (checkFinished(i, i+4)) {
                    for (int j = i + 5; j <= i + 4 + rem; j++) {
                        enableRegion(j);
                    }
                }
            }
            else if (i < lim) {
                if(checkFinished(i, i+4)) {
                    for (int j = i + 5; j <= i + 9; j++) {
                        enableRegion(j);
                    }
                }
            }
            else if (i == lim) {
                // 45

                if (checkFinished(i, regions.Count - 1)) {
                    // hawaii / alaska / finish

                    if (sel >= 0 || (sel < 0 && !PlayerPrefs.HasKey("Refname"))) {
                        // On the overview the fly-by waits while a quiz result is pending; once
                        // Update applies that result and the region ends, the deselect that
                        // follows reruns this check with sel set.
                        doCameraFlyBy();
                    }
                }
            }
        }

        // tutorial

        doTutorial("Map", false, false);
    }

    /// <summary>
    /// Hides the panel, restores the time scale that doTutorial set to 0, and clears pause so
    /// Update resumes.
    /// </summary>
    public void closeTut() {
        tutorial.SetActive(false);

        Time.timeScale = 1;
        pause = false;
    }

    // paint current game object

    private void setRegionColor(Region reg, Color col) {
        Renderer rend = reg.regObj.GetComponent<Renderer>();
        // Each call creates a new material instance and destroys the one it replaces.
        Material m = new Material(Shader.Find("Standard"));
        // Built from RGB only, so alpha is 1 whatever the given color holds.
        m.color = new Color(col.r, col.g, col.b);
        Destroy(rend.material);
        rend.material = m;
    }

    /// <summary>
    /// True when every region from j to k inclusive has a score at or above its maximum. As a side
    /// effect, regions below the fast-forward level that still score 0 are filled to the maximum,
    /// added to the total, painted and saved; this is how fast-forward credits skipped regions.
    /// </summary>
    private bool checkFinished(int j, int k) {
        bool finished = true;

        // check if all regions from j to k are finished

        for (int i = j; i <= k; i++) {
            Region r = regions[i];

            // if fast_forward is activated, force it finished

            if (ffwd > 0 && i < ffwd && r.score == 0) {
                r.score = r.maxScore;
                score += r.maxScore;
                r.finished = true;
                setRegionColor(r, endColor);
                PlayerPrefs.SetInt(lang + i, r.score);
            }

            // standard case

            if (r.score < r.maxScore) {
                finished = false;
            }
        }

        return finished;
    }

    /// <summary>
    /// Returns to scene 0 unless a tutorial panel is showing.
    /// </summary>
    public void menu() {
        if (tutorial.activeSelf) {
            return;
        }
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Restores scores saved under the language code plus the region index, for example EN0 and
    /// EN1. When the key for region 0 is absent, every region is seeded with 0 instead. Each region
    /// is first locked and painted locked, marked finished if its saved score reaches the maximum,
    /// and added to the total. processRegions then applies the tier unlocks and recolors the
    /// unlocked regions.
    /// </summary>
    public void load() {
        bool check = PlayerPrefs.HasKey(lang + "0");
        score = 0;

        for (int i = 0; i < regionNo; i++) {
            // disable

            disableRegion(i);
            setRegionColor(regions[i], getLockedColor(startColor));

            if (check) {
                // load score
                
                regions[i].score = PlayerPrefs.GetInt(lang + i);

                // show finished
                
                if (regions[i].score >= regions[i].maxScore) {
                    regions[i].finished = true;
                }
            }
            else {
                regions[i].score = 0;
                PlayerPrefs.SetInt(lang + i, regions[i].score);
            }

            score += regions[i].score;
            scoreText.text = language.mapScore + score;
        }

        // update regions

        processRegions();
    }

    /// <summary>
    /// Deletes the score keys for indices 0 to 49 in the current language, plus the tutorial-seen
    /// flags, both counters and NoBonus, so the next load starts a fresh game.
    /// </summary>
    private void wipe() {
        for (int i = 0; i < 50; i++) {
            if (PlayerPrefs.HasKey(lang + i)) {
                PlayerPrefs.DeleteKey(lang + i);
            }
        }

        PlayerPrefs.DeleteKey("TutMap");
        PlayerPrefs.DeleteKey("TutRegion");
        PlayerPrefs.DeleteKey("TutQuiz");
        PlayerPrefs.DeleteKey("TutProtest");
        PlayerPrefs.DeleteKey("TutMilitia");
        PlayerPrefs.DeleteKey("Coins");
        PlayerPrefs.DeleteKey("Hours");
        PlayerPrefs.DeleteKey("NoBonus");
    }

	/// <summary>
	/// Public reset. It closes any open region, zeroes every region's score in memory and in
	/// PlayerPrefs, relocks all regions and unlocks region 0 again. Unlike wipe, it keeps the
	/// tutorial flags and counters.
	/// </summary>
	public void restart() {
        // if in a region, end

        if (sel >= 0) {
            endRegion();
        }

        sel = -1;
        mapTitle.text = language.mapTitle;

        score = 0;
        scoreText.text = language.mapScore + score;

        // reset map

        for (int i = 0; i < regionNo; i++) {
            // disable

            disableRegion(i);

            // save score

            Region r = regions[i];

            r.inited = false;
            r.finished = false;
            r.score = 0;
            setRegionColor(r, getLockedColor(startColor));

            PlayerPrefs.SetInt(lang + i, r.score);
        }

        // enable first region

        enableRegion(0);
    }

    /* This method is the main method of the game, because is invoked at game tick */
    private void updateRegion() {
        // On the first frames of a visit, the region is only marked initialised, once the press is
        // released. After that, whenever placeTimer has run out, the code tries quiz, coin, hour
        // and general in that order, each with its own roll, and stops at the first placement. A
        // failed roll or a busy city falls through to the next kind. The timer is only reset when
        // something was placed, so attempts repeat every frame until one succeeds.
        if (sel >= 0 && regions != null) {
            Region reg = regions[sel];

		    if (reg.inited) {
                // Spawning needs at least one city, and a model for the first city.
                if (reg.regCities.Count > 0 && reg.regCities[0].cityObj != null) {
                    // find allow coin

                    bool allowHour = true;
                    bool allowCoin = true;
                    bool allowQuest = false;
                    bool allowGen = true;

                    // Quiz markers are allowed while any city lacks one. Coins, hours and generals
                    // are blocked region-wide while any city already holds one, and generals are
                    // also blocked for region indices below 35.
                    foreach (City c in reg.regCities) {
                        // determine allow quest
                        
                        if (c.quest == null) {
                            allowQuest = true;
                        }

                        // determine allow coin

                        if (c.coin != null) {
                            allowCoin = false;
                        }

                        // determine allow hour

                        if (c.hour != null) {
                            allowHour = false;
                        }

                        // determine allow general

                        if (c.gen != null || sel < 35) {
                            allowGen = false;
                        }
                    }

                    // assure coin and hour limit

                    if (reg.hadCoin || coins == countLimit) {
                        // A region offers no more coins, hours or generals once one has been taken
                        // there, and the global counters cap further coins and hours.
                        allowCoin = false;
                    }

                    if (reg.hadHour || hours == countLimit) {
                        allowHour = false;
                    }

                    if (reg.hadGen || PlayerPrefs.HasKey("NoBonus")) {
                        allowGen = false;
                    }

                    if (placeTimer <= 0) {
                        // place quest

                        float questRoll = UnityEngine.Random.Range(0f, 1f);

                        if (allowQuest && questRoll < qFrq) {
                            // Random.Range with int arguments excludes the upper bound, so every
                            // index drawn is a valid city.
                            int c = UnityEngine.Random.Range(0, reg.regCities.Count);
                            City city = reg.regCities[c];
                            
                            // The picked city must have its model and be free of every item; if
                            // not, this placement try is skipped for the frame and the next kind is
                            // tried.
                            if (city != null && city.cityObj != null && city.coin == null && city.hour == null && city.quest == null && city.gen == null) {
                                Vector3 pos = new Vector3(city.cityObj.transform.position.x, coinHeight, city.cityObj.transform.position.z);
                            
                                city.quest = placeQuest(pos, city.name);

                                doTutorial("Quiz", false, false);
                                placeTimer = placeTime;

                                return;
                            }
                        }

                        // place coin

                        float coinRoll = UnityEngine.Random.Range(0f, 1f);

                        if (allowCoin && coinRoll < coinFrq) {
                            int c = UnityEngine.Random.Range(0, reg.regCities.Count);
                            City city = reg.regCities[c];
                            
                            if (city != null && city.cityObj != null && city.hour == null && city.gen == null && city.quest == null && city.coin == null) {
                                Vector3 pos = new Vector3(city.cityObj.transform.position.x, coinHeight, city.cityObj.transform.position.z);
                            
                                city.coin = placeCoin(pos, city.name);

                                placeTimer = placeTime;

                                return;
                            }
                        }

                        // place hour

                        float hourRoll = UnityEngine.Random.Range(0f, 1f);

                        if (allowHour && hourRoll < hourFrq) {
                            int c = UnityEngine.Random.Range(0, reg.regCities.Count);
                            City city = reg.regCities[c];
                            
                            if (city != null && city.cityObj != null && city.hour == null && city.coin == null && city.quest == null && city.gen == null) {
                                Vector3 pos = new Vector3(city.cityObj.transform.position.x, coinHeight, city.cityObj.transform.position.z);
                            
                                city.hour = placeHour(pos, city.name);

                                placeTimer = placeTime;

                                return;
                            }
                        }

                        // place general

                        float genRoll = UnityEngine.Random.Range(0f, 1f);

                        if (allowGen && sel > 0 && genRoll < gFrq) {
                            int c = UnityEngine.Random.Range(0, reg.regCities.Count);
                            City city = reg.regCities[c];

                            if (city != null && city.cityObj != null && city.hour == null && city.coin == null && city.quest == null && city.gen == null) {
                                Vector3 pos = new Vector3(city.cityObj.transform.position.x, coinHeight, city.cityObj.transform.position.z);
                            
                                city.gen = placeGen(pos, city.name);

                                placeTimer = placeTime;

                                doTutorial("Quiz", false, false);

                                return;
                            }
                        }
                    }
                    else {
                        placeTimer -= Time.deltaTime;
                    }
                }
            }
            else {
                initRegion(sel);
            }
		}
    }

    private void doTutorial(String chapter, bool over, bool useUrl) {
        if (over || (tut && !PlayerPrefs.HasKey("Tut" + chapter))) {
            Time.timeScale = 0;
            tutorial.SetActive(true);
            
            if (useUrl) {
                url = getLanguage("mapURL");
            }
            else {
                url = null;
            }

            setLanguage("tutorialTxt", "mapTutorialTitle" + chapter);
            setLanguage("tutorialBody", "mapTutorialBody" + chapter);

            tutImage.sprite = Resources.Load("Lang/Tut" + chapter + "-" + lang, typeof(Sprite)) as Sprite;
            PlayerPrefs.SetInt("Tut" + chapter, 1);

            pause = true;
        }
    }

    /// <summary>
    /// Clones the coin prefab at a city, sets up its controller and records it on the selected
    /// region so deselectRegion can remove it, then shows a random line of coin news. The lifetime
    /// shrinks for later regions: with questTime 10 and 50 regions, sel 10 gives 1 + 10*40/50 = 9.
    /// </summary>
    private Transform placeCoin(Vector3 pos, string name) {
        // place coin object

        Transform c = Instantiate(coin, pos, Quaternion.identity);
        c.name = name + "_Coin";
        c.GetComponent<CoinController>().mainCam = this.mainCam;
        c.GetComponent<CoinController>().rotate = true;
        // questTime is a float, so the product and the division are done in floating point and do
        // not truncate.
        c.GetComponent<CoinController>().timer = 1 + this.questTime * (regionNo - sel) / regionNo;

        // shifter effect

        regions[sel].coins.Add(c);

        // show news

        showNews(getTextFromFile("CoinNews", "", -1), true);

        return c;
    }

    /// <summary>
    /// Same as placeCoin, using the hour prefab, its controller and the hour news.
    /// </summary>
    private Transform placeHour(Vector3 pos, string name) {
        // place hour object

        Transform h = Instantiate(hour, pos, Quaternion.identity);
        h.name = name + "_Hour";
        h.GetComponent<HourController>().mainCam = this.mainCam;
        h.GetComponent<HourController>().rotate = true;
        h.GetComponent<HourController>().timer = 1 + this.questTime * (regionNo - sel) / regionNo;

        // shifter effect

        regions[sel].hours.Add(h);

        // show news

        showNews(getTextFromFile("HourNews", "", -1), true);

        return h;
    }

    /// <summary>
    /// Quiz marker, laid flat by a 90 degree turn on X. Its lifetime is four times the coin formula
    /// divided by speed, so the 9 seconds above become 18 at speed 2. No news is shown.
    /// </summary>
    private Transform placeQuest(Vector3 pos, string name) {
        // place quest

        Transform q = Instantiate(quest, pos, Quaternion.identity);
        q.Rotate(new Vector3(90,0,0));
        q.name = name + "_Quest";
        q.GetComponent<QuestController>().mainCam = this.mainCam;
        q.GetComponent<QuestController>().rotate = true;
        q.GetComponent<QuestController>().timer = (1 + this.questTime * (regionNo - sel) / regionNo) * 4 / speed;

        // shifter effect

        regions[sel].quests.Add(q);

        return q;
    }

    /// <summary>
    /// General marker built like placeQuest from the gen prefab. It is also driven by
    /// QuestController and kept in the region's quests list, and it adds the general news.
    /// </summary>
    private Transform placeGen(Vector3 pos, string name) {
        // place general

        Transform q = Instantiate(gen, pos, Quaternion.identity);
        q.Rotate(new Vector3(90,0,0));
        q.name = name + "_Gen";
        q.GetComponent<QuestController>().mainCam = this.mainCam;
        q.GetComponent<QuestController>().rotate = true;
        q.GetComponent<QuestController>().timer = (1 + this.questTime * (regionNo - sel) / regionNo) * 4 / speed;

        // shifter effect

        regions[sel].quests.Add(q);

        // show news

        showNews(getTextFromFile("GenNews", "", -1), true);

        return q;
    }

    /// <summary>
    /// Starts spawning only after the press that selected the region has ended, so no items appear
    /// while the region is still held down.
    /// </summary>
    private void initRegion(int i) {
        Region r = regions[i];

        if (!clicked) {
            r.inited = true;
        }
    }

    /// <summary>
    /// Acts only while the count is below countLimit. It sends the coin toward a point 3 units
    /// along Z from the camera and delays the next placement by placeTime scaled for the region
    /// (placeTime 3, 50 regions, sel 10 gives 2.4 seconds). It then increments and saves the count
    /// and refreshes the coin button.
    /// </summary>
    private void collectCoin(GameObject coin) {
        if (coins < countLimit) {
            coin.GetComponent<CoinController>().destination = mainCam.transform.position + new Vector3(0, 0, 3);

            placeTimer = placeTime * (regionNo - sel) / regionNo;
            coins ++;

            if (soundOn) {
                source.PlayOneShot(onecoinSound, soundVol);
            }

            PlayerPrefs.SetInt("Coins", coins);
            checkCoins();
        }
    }

    /// <summary>
    /// Same as collectCoin, for the hour counter, its sound and its button.
    /// </summary>
    private void collectHour(GameObject hour) {
        if (hours < countLimit) {
            hour.GetComponent<HourController>().destination = mainCam.transform.position + new Vector3(0, 0, 3);

            placeTimer = placeTime * (regionNo - sel) / regionNo;
            hours ++;
        
            if (soundOn) {
                source.PlayOneShot(hourSound, soundVol);
            }

            PlayerPrefs.SetInt("Hours", hours);
            checkHours();
        }
    }

    /// <summary>
    /// Stores the region name and Refbonus 0 for the quiz scene and loads scene 2.
    /// SceneManager.LoadScene completes at the end of the frame, so the timer reset after it still
    /// runs. The result comes back through Refname and Refanswer, which Update reads.
    /// </summary>
    private void collectQuest(GameObject q) {
        if (soundOn) {
            source.PlayOneShot(questSound, soundVol);    
        }

        Destroy(q);

        // register ref name

        PlayerPrefs.SetString("Refname", regions[sel].name);
        PlayerPrefs.SetInt("Refbonus", 0);

        SceneManager.LoadScene(2);

        placeTimer = placeTime * (regionNo - sel) / regionNo;
    }

    /// <summary>
    /// Same as collectQuest but with Refbonus 1, which makes Update double the region's quiz score
    /// on a correct answer.
    /// </summary>
    private void collectGen(GameObject q) {
        if (soundOn) {
            source.PlayOneShot(questSound, soundVol);    
        }
        
        Destroy(q);

        // register ref name

        PlayerPrefs.SetString("Refname", regions[sel].name);
        PlayerPrefs.SetInt("Refbonus", 1);

        SceneManager.LoadScene(2);

        placeTimer = placeTime * (regionNo - sel) / regionNo;
    }

	/// <summary>
	/// Returns the center of the union of all renderer and collider bounds under the given
	/// transforms. A new Bounds has zero size at the origin, so while the running box still has
	/// zero size, the next box replaces it instead of being merged with the origin. With no
	/// renderers or colliders, the result is the origin.
	/// </summary>
	public static Vector3 CalculateCenter(params Transform[] aObjects) {
		var b = new Bounds();

		foreach (var t in aObjects) {
			foreach (Renderer r in t.GetComponentsInChildren<Renderer>()) {
				if (b.size == Vector3.zero) {
					b = r.bounds;
				} else {
					b.Encapsulate(r.bounds);
				}
			}

			foreach (Collider c in t.GetComponentsInChildren<Collider>()) {
				if (b.size == Vector3.zero) {
					b = c.bounds;
				} else {
					b.Encapsulate(c.bounds);
				}
			}
		}
		
		return b.center;
	}

    private void enableCities(int i) {
        enableCities(regions[i]);
    }

    /// <summary>
    /// Shows each city model of the region; cities without a model are skipped.
    /// </summary>
    private void enableCities(Region reg) {
        // enable cities model

        foreach (City c in reg.regCities) {
            if (c.cityObj != null) {
                c.cityObj.SetActive(true);
            }
        }
    }

    private void disableCities(int i) {
        disableCities(regions[i]);   
    }

    private void disableCities(Region reg) {
        // disable cities model

        foreach (City c in reg.regCities) {
            if (c.cityObj != null) {
                c.cityObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Searches the whole map hierarchy, including inactive objects and the map root itself; the
    /// first name match wins, and null is returned if none matches.
    /// </summary>
    private GameObject findCityObj(String name) {
        foreach (Transform c in map.GetComponentsInChildren<Transform>(true)) {
            if (c.gameObject.name == name) {
                return c.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Applies a score change to the selected region and to the total; it is ignored on the
    /// overview or for zero. Gains are tinted endColor with a leading plus, losses startColor, and
    /// the floating delta restarts at its initial position. The region score is saved at once and
    /// the region repainted. Reaching the maximum paints it endColor, marks it finished and leaves
    /// it through endRegion.
    /// </summary>
    private void processScore(int delta) {
        if (sel >= 0 && delta != 0) {
            if (delta > 0) {
                scoreColor = endColor;
                deltaText.text = "+" + delta;
            }
            else {
                scoreColor = startColor;
                deltaText.text = delta + "";
            }

            scoreTimer = 1;
            deltaText.color = scoreText.color;
            deltaText.gameObject.SetActive(true);
            deltaText.rectTransform.anchoredPosition = deltaInitialPosition;

            if (soundOn) {
                source.PlayOneShot(coinSound, soundVol);
            }

            Region reg = regions[sel];
            reg.score += delta;
            score += delta;

            scoreText.text = language.mapScore + reg.score + "/" + reg.maxScore;
            PlayerPrefs.SetInt(lang + sel, reg.score);

            setRegionColor(reg, getRegionColor(reg));

            // finish

            if (reg.score >= reg.maxScore) {
                setRegionColor(reg, endColor);
                reg.finished = true;
                endRegion();
            }
        }
    }

    /// <summary>
    /// Public exit from the selected region, refused while a tutorial panel is visible. sel is
    /// copied first because deselectRegion sets it to -1. In demo mode, ending a region at or past
    /// the demo index starts the closing fly-by.
    /// </summary>
    public void endRegion() {
        if (tutorial.activeSelf) {
            return;
        }

        // check if in a region

        if (sel >= 0) {
            int endedRegion = sel;

            deselectRegion();

            // end demo in the middle of game
            
            if (demo > 0 && endedRegion >= demo) {
                doCameraFlyBy();
            }
        }
    }

    /// <summary>
    /// Shows text in the news bar for displayNewsTime seconds, when no news is up or when over is
    /// set. The non-short-circuit | evaluates both sides and gives the same result as ||. The sound
    /// plays only when the bar was empty, so replacing a shown item is silent.
    /// </summary>
    private void showNews(string text, bool over) {
        if (newsTimer == 0 | over) {
            // play sound

            if (soundOn && newsTimer == 0) {
                source.PlayOneShot(newsSound, 0.5f * soundVol);
            }

            // set timer

            newsTimer = displayNewsTime;

            // show content

            newsBar.gameObject.SetActive(true);

            // set media names

            mapBreaking.text = getLanguage("mapBreaking");
            mapTVN.text = getLanguage("mapTVN");
            mapTV.text = getLanguage("mapTV");

            // set content

            newsBarText.text = text;  
        }
    }

    private void hideNews() {
        newsTimer = 0;

        if (newsBar.gameObject.activeSelf) {
            newsBar.gameObject.SetActive(false);
        }
    }

    // interpolate color between start and mid, based on value between 0 and max

    private Color getRegionColor(Region reg) {
        // intMax is half the maximum, by integer division. With maxScore 10: a score of 0 or less
        // gives startColor, 2 gives 40 percent of the way to midColor, 5 to 9 give midColor, and
        // 10 or more gives endColor. With maxScore 1 the early returns cover every score, so the
        // division by intMax is never reached.
        float value = reg.score;
        float intMax = reg.maxScore / 2;

        if (reg.score <= 0) {
            return startColor;
        } 
        else if (reg.score >= reg.maxScore) {
            return endColor;
        } 

        if (value <= intMax)
        {
            float intMin = 0;
            float intMid = intMax;
            return Color.Lerp(startColor, midColor, (value - intMin) / (intMid - intMin));
        }

        return midColor;
    }

    /// <summary>
    /// With colorMult 0.5, (0.8, 0.2, 0.2) becomes (0.4, 0.1, 0.1); alpha is forced to 1.
    /// </summary>
    private Color getLockedColor(Color c) {
        float r = c.r * colorMult;
        float g = c.g * colorMult;
        float b = c.b * colorMult;

        return new Color(r, g, b, 1);
    }

    /// <summary>
    /// Compares only the part of each name before the first underscore, so a lookup of X_Coin
    /// matches a marker named X_Hour as well as X_Coin.
    /// </summary>
    private Transform findCoin(Region reg, string name) {
        name = name.Split('_')[0];

        foreach (Transform t in reg.coins) {
            if (t != null && (t.name.Split('_')[0]).Equals(name)) {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// Fills a MapLanguage from Lang/Map-&lt;lang&gt;. Each line containing '=' is split into a
    /// key, with spaces and carriage returns removed, and a value in which ';' becomes a line
    /// break. The key must name a MapLanguage field, which is set through reflection. An empty
    /// value leaves that field at null.
    /// </summary>
    private void loadLanguage () {
        language = new MapLanguage();

        TextAsset file = Resources.Load("Lang/Map-" + lang) as TextAsset;
        List<string> lines = new List<string>();
        lines.AddRange(file.text.Split('\n'));

        foreach (string line in lines) {
            if (line.Contains("=")) {
                String[] pair = line.Split('=');
                pair[0] = pair[0].Replace(" ", "").Replace("\r", "");
                pair[1] = pair[1].Replace("\r", "").Replace(";", "\n");

                if (pair[1] != null && !pair[1].Equals("")) {
                    language.GetType().GetField(pair[0]).SetValue(language, pair[1]);
                }
            }
        }

        lines.Clear();
    }

    /// <summary>
    /// Holder for the map UI strings. Field names are the keys of the Map language file and are
    /// looked up by name through reflection, so renaming a field breaks its match with the file.
    /// </summary>
    public class MapLanguage {
        public string mapTitle;
        public string mapURL;
        public string mapBreaking;
        public string mapTVN;
        public string mapTV;
        public string mapScore;
        public string mapTutorialTitleMap;
        public string mapTutorialTitleQuiz;
        public string mapTutorialTitleFinish;
        public string mapTutorialTitleDemo;
        public string mapTutorialBodyMap;
        public string mapTutorialBodyQuiz;
        public string mapTutorialBodyFinish;
        public string mapTutorialBodyDemo;
    }

    /// <summary>
    /// Reads a MapLanguage field by name; doTutorial builds names such as mapTutorialTitleQuiz.
    /// </summary>
    private string getLanguage(String field) {
        return (string) language.GetType().GetField(field).GetValue(language);
    }

    /// <summary>
    /// key names a public Text field of this controller, such as mapTitle or tutorialBody, and that
    /// field receives the language string named by field.
    /// </summary>
    private void setLanguage(string key, string field) {
        ((Text) GetType().GetField(key).GetValue(this)).text = getLanguage(field);
    }

    private string getTextFromFile(string file, string name, int index) {
        TextAsset textFile = Resources.Load("Lang/" + file + "-" + lang) as TextAsset;
        List<string> lines = new List<string>();
        List<string> res = new List<string>();
        lines.AddRange(textFile.text.Split('\n'));

        foreach (string line in lines) {
            res.Add(line.Replace("\r", "").Replace("*", name).Replace(";", "\n"));
        }

        lines.Clear();  

        string result = null;

        if (res.Count > 0) {
            if (index >= 0 && index < res.Count) {
                result = res[index];
            }
            else {
                index = UnityEngine.Random.Range(0, res.Count);
                result = res[index];
            }
        }

        return result;
    }

    /// <summary>
    /// Looks up a city by name among the selected region's cities; returns null on the overview or
    /// when no city matches.
    /// </summary>
    private City findCity(string name) {
        if (sel >= 0) {
            foreach (City c in regions[sel].regCities) {
                if (c.name == name) {
                    return c;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Closes the game. Coins and hours are each added to the total at one point apiece and their
    /// counters cleared. The score buttons, arrow and menu are hidden, BestScore is raised if
    /// beaten and LastScore stored. Every _city object on the map is shown, the fly-by animator
    /// controller loaded and the avatar and fireworks started. Finally camFlyBy is set so Update
    /// can detect the end of the animation.
    /// </summary>
    private void doCameraFlyBy() {
        // final score

        score += coins;

        if (soundOn) {
            source.PlayOneShot(coinSound, soundVol);    
        }

        coins = 0;
        PlayerPrefs.DeleteKey("Coins");

        checkCoins();

        score += hours;

        if (soundOn) {
            source.PlayOneShot(coinSound, soundVol);    
        }

        hours = 0;
        PlayerPrefs.DeleteKey("Hours");

        checkHours();

        // hide buttons

        this.scoreButt.gameObject.SetActive(false);
        this.titleButt.gameObject.SetActive(false);

        // hide arrow

        arrowEN.SetActive(false);

        // update record

        if (PlayerPrefs.HasKey("BestScore")) {
            if (PlayerPrefs.GetInt("BestScore") < score) {
                PlayerPrefs.SetInt("BestScore", score);
            }
        }
        else {
            PlayerPrefs.SetInt("BestScore", score);
        }

        PlayerPrefs.SetInt("LastScore", score);
            
        // hide menu

        menuButt.gameObject.SetActive(false);

        // enable all cities

        foreach (GameObject c in getAllChildren(map)) {
            if (c.name.EndsWith("_city")) {
                c.SetActive(true);
            }
        }

        // load camera fly by

        camAnimator.runtimeAnimatorController = Resources.Load("Anim/CameraFlyBy") as RuntimeAnimatorController;

        // load avatar

        avatar.gameObject.SetActive(true);

        // fire works

        fireworks.GetComponent<ParticleSystem>().Play();
        source.PlayOneShot(fireworksSound, soundVol);

        // end

        camFlyBy = true;
    }

	/// <summary>
	/// Depth-first list of every descendant, excluding obj itself. Enumerating a Transform includes
	/// inactive children, which lets the fly-by reveal hidden city models.
	/// </summary>
	private List<GameObject> getAllChildren(GameObject obj) {
        List<GameObject> list = new List<GameObject>();

        foreach (Transform child in obj.transform) { 
            list.Add(child.gameObject);
            list.AddRange(getAllChildren(child.gameObject));
        }

        return list;
    }

    /// <summary>
    /// Opens the link only when the current tutorial was shown with useUrl set.
    /// </summary>
    public void doUrl() {
        if (url != null) {
            Application.OpenURL(url);
        }
    }

    /* Class that represents a region (a state) on the map */
    public class Region {
        public string name;
        public GameObject regObj;
        public bool clicked;
        public bool active;
        public bool selected;
        public bool finished;
        /// <summary>
        /// False until initRegion runs during a visit; deselectRegion and restart set it back.
        /// </summary>
        public bool inited;
        /// <summary>
        /// Set once a coin, hour or general has been taken in this region; only the constructor
        /// clears them, so each kind is taken at most once per region while this controller lives.
        /// </summary>
        public bool hadCoin;
        public bool hadHour;
        public bool hadGen;
        public Vector3 center;
        public List<City> regCities;
        /// <summary>
        /// Markers spawned during the current visit; general markers are kept in quests.
        /// </summary>
        public List<Transform> coins;
        public List<Transform> hours;
        public List<Transform> quests;
        public int score;
        public int maxScore;
        /// <summary>
        /// Base points for a correct quiz answer; a wrong answer costs half of it.
        /// </summary>
        public int qScore;
        /// <summary>
        /// Camera offset from the regions file, added to the region center when it is selected.
        /// </summary>
        public float xCorr;
        public float yCorr;
        public float zCorr;

        public Region(string nam, int ms, int qs, float x, float y, float z) {
            name = nam;
            active = false;
            hadCoin = false;
            hadHour = false;
            hadGen = false;
            maxScore = ms;
            qScore = qs;
            xCorr = x;
            yCorr = y;
            zCorr = z;
            regCities = new List<City>();
            coins = new List<Transform>();
            hours = new List<Transform>();
            quests = new List<Transform>();
        }
    }

    /* Class that represents a city in a region */
    public class City {
        public string name;
        /// <summary>
        /// Region name from the cities file, matched exactly against Region.name.
        /// </summary>
        public string region;
        public GameObject cityObj;
        /// <summary>
        /// Marker currently placed on this city, one slot per kind. Placement needs all four slots
        /// to be empty, so a city holds at most one marker at a time.
        /// </summary>
        public Transform coin;
        public Transform hour;
        public Transform quest;
        public Transform gen;

        public City(string nam, string reg) {
            name = nam;
            region = reg;
        }
    }
}
