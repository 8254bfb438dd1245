/*
 * Runs one timed three-choice question screen and reports the outcome through PlayerPrefs before
 * loading scene 1. Awake reads the language, sound and music settings, fills the UI strings, and
 * loads the per-language question and reply text assets. On the first Update frame,
 * initRandomQuestion picks an unused question for the requested region. The three answer buttons
 * are then revealed one by one, and the countdown runs until an option is picked or time expires.
 * After that the correct option is highlighted, a reply is shown, and after two waits Refanswer is
 * stored; coins remove wrong options and hours add time, and both counts are persisted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReferendumScript : MonoBehaviour {
	public Button v1, v2, v3;
	public Button coin, hour;
	public Text question, var1, var2, var3, time, coinsText, hoursText, refTitle, refLoading;
	public Image white, var1Butt, var2Butt, var3Butt;
	public Color start, picked, correct, incorrect;
	/// <summary>
	/// maxTime is the starting countdown in seconds; extraTime is added for each hour spent.
	/// </summary>
	public float maxTime, extraTime;
	public int qustionsNo, maxGenerics;
	/// <summary>
	/// wait1 is the pause before the correct option is revealed, wait2 is the pause before leaving
	/// the scene, and ansDelay is the gap between button reveals.
	/// </summary>
	public float wait1, wait2, ansDelay;
	public Transform avatar;
	/// <summary>
	/// Caps both the coin and the hour counts, on screen and when written back to PlayerPrefs.
	/// </summary>
	public int countLimit;
	public AudioClip clickSound, successSound, errorSound, onecoinSound, hourSound;
	private TextAsset questions, replies;
	private string regionName;
	private int timeBonus;
	private float timer, waiter1, waiter2;
	private bool started, selected;
	/// <summary>
	/// 0 means nothing is chosen yet; 1 to 3 match the v1 to v3 buttons.
	/// </summary>
	private int answer;
	private Question theQuestion;
	private AudioSource source;
	private bool soundOn, musicOn;
	private string lang, category;
	private RefLanguage language;
	private float soundVol, musicVol;
	private float ansTimer;
	private int rightAnswer;
	/// <summary>
	/// ans becomes true once all three buttons are visible, which starts the countdown phase.
	/// </summary>
	private bool loaded, ans;
	private int coinsVal, hoursVal;
	/// <summary>
	/// Indices of wrong options already removed by coins; 0 means not used yet.
	/// </summary>
	private int tip1, tip2;
	/// <summary>
	/// Remembers a region name while the search falls back to "any", so it can be retried after the
	/// used-id list is cleared.
	/// </summary>
	private string lastName;

	private void Awake(){
		source = GetComponent<AudioSource> ();
		avatar.gameObject.SetActive (true);
		lang = PlayerPrefs.GetString ("Language");
		// A missing or empty Language key falls back to "EN".
		if (lang == "" || lang == null) {
			lang = "EN";
		}
		soundOn = true;
		if (PlayerPrefs.HasKey ("SoundStop") && PlayerPrefs.GetInt ("SoundStop") == 1) {
			soundOn = false;
		}
		if (PlayerPrefs.HasKey ("SoundVol")) {
			soundVol = PlayerPrefs.GetFloat ("SoundVol");
		}
		musicOn = true;
		if (PlayerPrefs.HasKey ("MusicStop") && PlayerPrefs.GetInt ("MusicStop") == 1) {
			musicOn = false;
		}
		if (PlayerPrefs.HasKey ("MusicVol")) {
			musicVol = PlayerPrefs.GetFloat ("MusicVol");
		}
		if (musicOn) {
			source.PlayOneShot (source.clip, musicVol * 4.0f);
		}
		// loadLanguage must run before setLanguage, because setLanguage reads the fields it fills.
		loadLanguage ();
		setLanguage ();
		questions = Resources.Load ("Lang/Questions-"+lang) as TextAsset;
		replies = Resources.Load ("Lang/Replies-"+lang) as TextAsset;
	}

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (!started) {
			// GetInt returns 0 for a missing key, so a stored Refname with no Refbonus key still
			// gives a regional question; otherwise only region-less questions are used.
			if(PlayerPrefs.HasKey("Refname") && PlayerPrefs.GetInt("Refbonus")==0){
				regionName = PlayerPrefs.GetString("Refname");
				refTitle.text = regionName;
			}else{
				regionName = null;
				refTitle.text = "Bonus question";
			}
			// initRandomQuestion either sets started or loads scene 1, so this branch runs on a
			// single frame.
			initRandomQuestion (regionName);
			ansTimer = ansDelay;
		} else {
			// Reveal phase: every ansDelay seconds the next hidden button in the order v1, v2, v3
			// is shown. With ansDelay 0.5, v1 appears at 0.5 s, v2 at 1.0 s, v3 at 1.5 s, and ans
			// is set at 2.0 s.
			if (!ans) {
				if(ansTimer<=0f){
					if(!v1.gameObject.activeSelf){
						v1.gameObject.SetActive(true);
						ansTimer = ansDelay;
					}else if(!v2.gameObject.activeSelf){
						v2.gameObject.SetActive(true);
						ansTimer = ansDelay;
					}else if(!v3.gameObject.activeSelf){
						v3.gameObject.SetActive(true);
						ansTimer = ansDelay;
					}else{
						ans = true;
						coinsVal = PlayerPrefs.GetInt("Coins");
						checkCoins();
						hoursVal = PlayerPrefs.GetInt("Hours");
						checkHours();
					}
				}else{
					ansTimer-=Time.deltaTime;
				}
			}else{
				// The result phase starts on the first frame after a pick, or when the timer runs
				// out.
				if(ans && (answer>0 || timer<=0f)){
					if(timeBonus==0){
						// Remaining seconds divided by ten, rounded to nearest with halves to
						// even: 26 s gives 3 and 25 s gives 2. Zeroing timer on the next line
						// makes later frames compute 0, so this is effectively done once.
						timeBonus = Mathf.RoundToInt(timer/10f);
					}
					// With timer at 0, the select methods, useCoin, useHour and click polling all
					// stop accepting input.
					timer=0f;
					coin.gameObject.SetActive(false);
					hour.gameObject.SetActive(false);
					if(waiter1<=0){
						// selected makes sure the reply, animation and sound happen once rather
						// than every frame.
						if(!selected){
							if(rightAnswer==1){
								var1Butt.color = correct;
								if(answer==1){
									question.text = getReply(category,true);
								}else{
									question.text = getReply(category,false);
								}
							}else if(rightAnswer==2){
								var2Butt.color = correct;
								if(answer==2){
									question.text = getReply(category,true);
								}else{
									question.text = getReply(category,false);
								}
							}else if(rightAnswer==3){
								var3Butt.color = correct;
								if(answer==3){
									question.text = getReply(category,true);
								}else{
									question.text = getReply(category,false);
								}
							}
							question.text += "\n\n"+language.refCont;
							selected = true;
						}
						if(waiter2<=0f){
							// A correct answer stores 1 plus the bonus, for example 4 with a bonus
							// of 3. A wrong answer or a timeout with no pick (answer 0) stores 0.
							if(rightAnswer==answer){
								prepareLoad();
								PlayerPrefs.SetInt("Refanswer", 1+timeBonus);
								started = false;
								SceneManager.LoadScene(1);
							}else{
								prepareLoad();
								PlayerPrefs.SetInt("Refanswer", 0);
								started = false;
								SceneManager.LoadScene(1);
							}
						}else{
							waiter2-=Time.deltaTime;
							// Escape skips the rest of the second wait.
							if(Input.GetKeyDown (KeyCode.Escape)){
								waiter2 = 0f;
							}
						}
					}else{
						waiter1-=Time.deltaTime;
					}
				}else{
					timer-=Time.deltaTime;
					time.text = ""+Mathf.RoundToInt(timer);
				}
			}
		}
		// Coin and hour icons respond to clicks only while the options are shown and time remains.
		if (ans && started && timer>0f) {
			if (Application.platform == RuntimePlatform.WebGLPlayer || !Application.isMobilePlatform) {
				checkMouse ();
			} else {
				checkTap ();
			}
		}
	}

	private void checkCoins(){
		// The clamped value is written back, so a stored count above countLimit is reduced
		// permanently. Counts are zero-padded to three digits: 7 becomes "007" and 42 becomes
		// "042"; zero or negative counts hide the icon and are saved as 0.
		if (coinsVal > countLimit) {
			coinsVal = countLimit;
		}
		if (coinsVal > 0) {
			string padding = "";
			if(coinsVal<10){
				padding = "00";
			}else if(coinsVal<100){
				padding = "0";
			}
			coinsText.text = padding+coinsVal;
			coin.gameObject.SetActive(true);
			PlayerPrefs.SetInt ("Coins", coinsVal);
		} else {
			coinsVal = 0;
			coinsText.text = "";
			coin.gameObject.SetActive(false);
			PlayerPrefs.SetInt("Coins", 0);
		}
	}

	/// <summary>
	/// Same clamping, padding and saving as checkCoins, applied to hours.
	/// </summary>
	private void checkHours(){
		if (hoursVal > countLimit) {
			hoursVal = countLimit;
		}
		if (hoursVal > 0) {
			string padding = "";
			if(hoursVal<10){
				padding = "00";
			}else if(hoursVal<100){
				padding = "0";
			}
			hoursText.text = padding+hoursVal;
			hour.gameObject.SetActive(true);
			PlayerPrefs.SetInt ("Hours", hoursVal);
		} else {
			hoursVal = 0;
			hoursText.text = "";
			hour.gameObject.SetActive(false);
			PlayerPrefs.SetInt("Hours", 0);
		}
	}
	
	private void checkTap(){
		if (Input.touchCount > 0) {
			if(Input.GetTouch(0).phase == TouchPhase.Began){
				processClick(Input.GetTouch(0).position);
			}
		}
	}

	private void checkMouse(){
		if (Input.GetMouseButtonDown (0)) {
			processClick (Input.mousePosition);
		}
	}

	private void processClick(Vector3 pos){
		RaycastHit hit;
		// The icons need 3D colliders tagged Coin or Hour, because the click is resolved by a
		// physics raycast from the main camera.
		if (Physics.Raycast (Camera.main.ScreenPointToRay (pos), out hit)) {
			if(hit.collider.CompareTag("Coin")){
				useCoin();
			}else if(hit.collider.CompareTag("Hour")){
				useHour();
			}
		}
	}
	
	public void useHour(){
		if (ans && timer > 0f && hoursVal > 0) {
			// For example, 4 s left with extraTime 10 becomes 14 s.
			timer += extraTime;
			hoursVal--;
			if(soundOn){
				source.PlayOneShot(hourSound, soundVol);
			}
			checkHours();
		}
	}

	public void useCoin(){
		if (ans && timer > 0f && coinsVal > 0) {
			// The first coin marks one wrong option. A coin flip chooses between scanning upward
			// from 1 and downward from 3, so either wrong option can be picked: with rightAnswer 2
			// the upward scan gives 1 and the downward scan gives 3.
			if(tip1==0){
				if(Random.Range(0f,1f)>0.5f){
					for(int i=1;i<=3;i++){
						if(i!=rightAnswer){
							tip1 = i;
							if(i==1){
								var1Butt.color = incorrect;
							}else if(i==2){
								var2Butt.color = incorrect;
							}else{
								var3Butt.color = incorrect;
							}
							break;
						}
					}
				}else{
					for(int i=3;i>=1;i--){
						if(i!=rightAnswer){
							tip1 = i;
							if(i==1){
								var1Butt.color = incorrect;
							}else if(i==2){
								var2Butt.color = incorrect;
							}else{
								var3Butt.color = incorrect;
							}
							break;
						}
					}
				}
			}else if(tip2==0){
				// The second coin marks the other wrong option; a third coin returns early without
				// being spent.
				for(int i=1;i<=3;i++){
					if(i!=rightAnswer && i!=tip1){
						tip2 = i;
						if(i==1){
							var1Butt.color = incorrect;
						}else if(i==2){
							var2Butt.color = incorrect;
						}else{
							var3Butt.color = incorrect;
						}
						break;
					}
				}
			}else{
				return;
			}
			coinsVal--;
			if(soundOn){
				source.PlayOneShot(onecoinSound, soundVol);
			}
		}
		// This runs even when the guard fails, so the display and the stored count are refreshed
		// anyway.
		checkCoins ();
		// Once both wrong options are gone, the only remaining index is rightAnswer, and setting
		// it ends the question on the next frame.
		if (tip1 != 0 && tip2 != 0) {
			for(int i=1;i<=3;i++){
				if(i!=tip1 && i!=tip2){
					answer = i;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Ignored after time is up or when this option was removed by a coin. Update reacts to the new
	/// answer on the next frame, so the first valid pick is final.
	/// </summary>
	public void selectVar1(){
		if (timer > 0f && tip1!=1 && tip2!=1) {
			answer = 1;
			var1Butt.color = picked;
			if(soundOn){
				source.PlayOneShot(clickSound, soundVol);
			}
		}
	}

	public void selectVar2(){
		if (timer > 0f && tip1!=2 && tip2!=2) {
			answer = 2;
			var2Butt.color = picked;
			if(soundOn){
				source.PlayOneShot(clickSound, soundVol);
			}
		}
	}

	public void selectVar3(){
		if (timer > 0f && tip1!=3 && tip2!=3) {
			answer = 3;
			var3Butt.color = picked;
			if(soundOn){
				source.PlayOneShot(clickSound, soundVol);
			}
		}
	}

	/// <summary>
	/// Reads key=value lines from Lang/Ref-{lang}. Spaces and carriage returns are stripped from
	/// the key, and ';' in the value becomes a newline. Each key must name a RefLanguage field,
	/// because the value is set by reflection; empty values leave the field null.
	/// </summary>
	private void loadLanguage(){
		language = new RefLanguage ();
		List<string>lines=new List<string> ();
		TextAsset txt = Resources.Load ("Lang/Ref-" + lang) as TextAsset;
		lines.AddRange (txt.text.Split ('\n'));
		foreach (string line in lines) {
			if(line.Contains("=")){
				string[] pair = line.Split('=');
				pair[0] = pair[0].Replace(" ","").Replace("\r","");
				pair[1] = pair[1].Replace("\r","").Replace(";","\n");
				if (pair[1] != null && pair[1] != "") {
					language.GetType ().GetField (pair[0]).SetValue (language, pair[1]);
				}
			}
		}
		lines.Clear ();
	}
	
	private string getLanguage(string field){
		return (string)language.GetType ().GetField (field).GetValue (language);
	}

	/// <summary>
	/// key names a public Text field of this script, looked up by reflection.
	/// </summary>
	private void setLanguage(string key, string field){
		((Text)GetType().GetField(key).GetValue(this)).text = getLanguage(field);
	}

	private void setLanguage(){
		setLanguage ("refTitle", "refTitle");
		setLanguage ("refLoading", "refLoading");
		getLanguage ("refCorrect");
		getLanguage ("refWrong");
		getLanguage ("refGeneric");
		getLanguage ("refCont");
	}

	/// <summary>
	/// Only takes effect during the second wait, after the reply is shown; it has the same effect
	/// as pressing Escape.
	/// </summary>
	public void cancelWaiting(){
		if (waiter2 > 0f && waiter1<=0f) {
			waiter2 = 0f;
		}
	}

	private void prepareLoad(){
		white.gameObject.SetActive (true);
		refLoading.gameObject.SetActive (true);
		avatar.gameObject.SetActive (false);
	}

	/// <summary>
	/// Plays the Clapping or Protest animation and the matching sound. It then collects reply lines
	/// that start with the refCorrect or refWrong prefix and contain key, and returns the text
	/// after prefix plus key length. With prefix P and key K, a line "PKtext" yields "text".
	/// </summary>
	private string getReply(string key, bool correct){
		if (correct) {
			avatar.gameObject.GetComponent<Animator>().Play("Clapping");
			if(soundOn){
				source.PlayOneShot (successSound, soundVol);
			}
		} else {
			avatar.gameObject.GetComponent<Animator>().Play("Protest");
			if(soundOn){
				source.PlayOneShot (errorSound, soundVol);
			}
		}
		string reply = null;
		List<string>lines=new List<string> ();
		List<string>matches=new List<string> ();
		lines.AddRange (replies.text.Split ('\n'));
		foreach (string line in lines) {
			if(line!=null && line.Length>0){
				if((line.Contains(key) && line.StartsWith(language.refCorrect)) && correct){
					matches.Add(line.Replace("\r","").Substring(key.Length+language.refCorrect.Length));
				}else if(line.Contains(key) && line.StartsWith(language.refWrong) && !correct){
					matches.Add(line.Replace("\r","").Substring(key.Length+language.refWrong.Length));
				}
			}
		}
		if (matches.Count > 0) {
			int i = Random.Range (0, matches.Count);
			reply = matches [i];
			matches.Clear ();
		} else if (key != language.refGeneric) {
			reply = getReply(language.refGeneric, correct);
		}
		lines.Clear ();
		return reply;
	}

	/// <summary>
	/// Resets the per-question state, then builds the candidate list from lines of the form
	/// id;text;var1;var2;var3 with an optional sixth region field.
	/// </summary>
	private void initRandomQuestion(string name) {
		theQuestion = null;
		timer = maxTime;
		waiter1 = wait1;
		waiter2 = wait2;
		answer = 0;
		var1Butt.color = start;
		var2Butt.color = start;
		var3Butt.color = start;
		selected = false;
		string usedIds = "";
		if(PlayerPrefs.HasKey(lang+"Refused")){
			usedIds = PlayerPrefs.GetString (lang+"Refused");
		}

		List<Question> qs = new List<Question>();
		List<string> lines = new List<string>();
		lines.AddRange (questions.text.Split ('\n'));
		foreach (string line in lines) {
			if(line!=null && line.Length>0){
				string[] fields = line.Replace("\r","").Split(';');
				// The used ids form a single ';'-joined string tested with Contains, so an id that
				// is a substring of a used id is also skipped.
				if(!(usedIds.Contains(fields[0]))){
					// A null name keeps only five-field lines, a region name keeps lines whose
					// sixth field equals it, and "any" keeps every line that has a region.
					if(name==null && fields.Length==5 || (fields.Length>5 && name!=null && name!="" && fields[5]==name || fields.Length>5 && name=="any")){
						if(fields.Length>=4 && fields[0]!="" && fields[1]!="" && fields[2]!="" && fields[3]!="" && fields[4]!=""){
							Question q;
							if(fields.Length == 5){
								q = new Question(fields[0], fields[1], fields[2], fields[3], fields[4], null);
							}else{
								q = new Question(fields[0], fields[1], fields[2], fields[3], fields[4], fields[5]);
							}
							qs.Add(q);
						}
					}
				}
			}
		}
		lines.Clear ();
		// Fallback chain when no candidate is found. An exhausted region retries "any" and
		// remembers the name. An exhausted generic pool sets NoBonus and retries "any". An
		// exhausted "any" clears the used list and retries the remembered name. If none of these
		// apply, scene 1 is loaded.
		if (qs.Count>0) {
			int i = Random.Range (0, qs.Count);
			theQuestion = qs [i];
			qs.Clear ();
		} else if(name!=null && name!="any"){
			lastName = name;
			initRandomQuestion("any");
			return;
		} else if(name==null && usedIds!=""){
			PlayerPrefs.SetInt ("NoBonus", 1);
			initRandomQuestion("any");
			return;
		} else if(name=="any" && usedIds!=""){
			PlayerPrefs.DeleteKey(lang+"Refused");
			initRandomQuestion(lastName);
			lastName = null;
			return;
		}
		if (theQuestion == null) {
			SceneManager.LoadScene (1);
			return;
		}
		if (usedIds != "") {
			usedIds += ";" + theQuestion.id;
		} else {
			usedIds = theQuestion.id;
		}
		PlayerPrefs.SetString (lang + "Refused", usedIds);
		if (theQuestion.region != null && theQuestion.region != "") {
			refTitle.text = theQuestion.region;
		}
		// Text such as "[cat]Question" shows "Question" and uses "[cat]" as the reply key; text
		// without ']' uses the generic key.
		if (theQuestion.text.Contains ("]")) {
			string[] parts = theQuestion.text.Split (']');
			question.text = parts [1];
			category = parts [0] + "]";
		} else {
			question.text = theQuestion.text;
			category = language.refGeneric;
		}
		time.text = "" + Mathf.RoundToInt(maxTime);
		// The integer Random.Range excludes its maximum, so slot is 1 to 3 and the inner draw is 1
		// or 2. The question's var1 is always the correct answer and is placed in the chosen slot,
		// while the other two are shuffled into the remaining slots.
		int slot=Random.Range(1,4);
		if(slot==1){
			rightAnswer = 1;
			var1.text = theQuestion.var1;
			if(Random.Range(1,3)==1){
				var2.text = theQuestion.var2;
				var3.text = theQuestion.var3;
			}else{
				var2.text = theQuestion.var3;
				var3.text = theQuestion.var2;
			}
		}else if(slot==2){
			rightAnswer = 2;
			var2.text = theQuestion.var1;
			if(Random.Range(1,3)==1){
				var1.text = theQuestion.var2;
				var3.text = theQuestion.var3;
			}else{
				var1.text = theQuestion.var3;
				var3.text = theQuestion.var2;
			}
		}else{
			rightAnswer = 3;
			var3.text = theQuestion.var1;
			if(Random.Range(1,3)==1){
				var1.text = theQuestion.var2;
				var2.text = theQuestion.var3;
			}else{
				var1.text = theQuestion.var3;
				var2.text = theQuestion.var2;
			}
		}
		started = true;
	}

	/// <summary>
	/// Parsed question line; var1 holds the correct answer and region is null for five-field lines.
	/// </summary>
	public class Question {
		public string text;
		public string id;
		public string var1;
		public string var2;
		public string var3;
		public string region;
		public Question(string i, string t, string v1, string v2, string v3, string r){
			id = i;
			text = t;
			var1 = v1;
			var2 = v2;
			var3 = v3;
			region = r;
		}
	}
	/// <summary>
	/// Field names must match the keys in the Ref language file, since loadLanguage and getLanguage
	/// reach them by reflection.
	/// </summary>
	public class RefLanguage {
		public string refTitle;
		public string refCorrect;
		public string refWrong;
		public string refGeneric;
		public string refLoading;
		public string refCont;
	}
}
