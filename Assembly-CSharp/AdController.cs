/*
 * Loads an ad-placement configuration, picks and triggers an ad for each placement, and shows a
 * house promo panel. Start reconciles the built-in config text with a PlayerPrefs copy and a
 * downloaded copy, keeping the highest MYVER, then parses it into per-placement settings. Game
 * code calls showAd (or the showAdX wrappers); showAd copies that placement's network list into
 * adNetwork for openAd, which asks isAdReady to display the first available network. The exit
 * callback then fires through adDone, either immediately, from Update after a 5-second timer, or
 * when another showAd call comes in. The promo flow runs as showPromo, which waits on getTexture
 * before revealing the panel.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class AdController : MonoBehaviour
{
	/// <summary>
	/// Built-in config, used until a stored or downloaded text has a higher MYVER. Each section is
	/// a five-letter key between "||" markers. For a placement, the first digit is how many
	/// requests must accumulate before an ad is shown, with 0 meaning off, and it is followed by
	/// comma-separated entries of a network code plus a one-digit weight. For example,
	/// BETLV:2CHART1,RVMOB2 shows an ad on every 2nd request and tries CHART (weight 1) and RVMOB
	/// (weight 2).
	/// </summary>
	private string configText = "_||MYVER:1.2||PROMO:0||SPLIT:0||OPGAM:0||MAINM:1APPLV1||BETLV:2CHART1,RVMOB2||INGAM:2CHART1,RVMOB2||GAMOV:0||";
	/// <summary>
	/// Overwritten in Start by the MYVER of whichever config text wins, so the inspector value has
	/// no lasting effect.
	/// </summary>
	public float myVersion = 1.0f;
	public string configFileUrl = "http://adconfig.example/progs/adcontroller/";
	public string gameName = "";
	public bool masterEnable = true;
	public bool splitTestEnable = false;
	public int splitTestType;
	/// <summary>
	/// Seconds that must pass between ads for the MainMenu, BetweenLevels and GameOver placements;
	/// see isDelayPassed.
	/// </summary>
	private float minDelayBetweenAds = 120.0f;
	/// <summary>
	/// Realtime at which the next delayed ad may show; it starts at 0, so the first check passes.
	/// </summary>
	private float delayBetweenAdsTimer;
	
	/// <summary>
	/// Moves through "none", "loading", then "ready", "failed" or "cancelled"; showPromo polls it
	/// while getTexture sets it.
	/// </summary>
	private string adMyPromoStatus = "none";
	private bool adMyPromoActive;
	private GameObject adMyPromoPanel;
	private string adMyPromoHeader = "NEW Game from our developers";
	private string adMyPromoBody = "Just out! Our latest, fun and addicting game";
	private string adMyPromoButtonDownload = "Download";
	private string adMyPromoButtonCancel = "No thanks";
	private int adMyPromoID;
	private string adMyPromoItunesID = "";
	private string adMyPromoAndroidID = "";
	private string adMyPromoImgUrl = "";
	/// <summary>
	/// Persisted in PlayerPrefs and capped at 5 by showPromo; it resets to 0 whenever a newer
	/// config is downloaded.
	/// </summary>
	private int adMyPromoDisplayedNumTimes = 0;
	
	public string promoExtFunc = "";
	public GameObject promoFuncTarget;
	
	private bool adOpenGameActive;
	public string[] adOpenGameAdNetwork;
	public int[] adOpenGameWeight;
	/// <summary>
	/// Each ShowAfter value comes from a single config digit, so its range is 1 to 9. The matching
	/// counter counts showAd requests since the last ad.
	/// </summary>
	private int adOpenGameShowAfter = 3;
	private int adOpenGameShowCounter;
	
	private bool adMainMenuActive;
	public string[] adMainMenuAdNetwork;
	public int[] adMainMenuWeight;
	private int adMainMenuShowAfter = 2;
	private int adMainMenuShowCounter;
	
	private bool adBetweenLevelsActive;
	public string[] adBetweenLevelsAdNetwork;
	public int[] adBetweenLevelsWeight;
	private int adBetweenLevelsShowAfter = 2;
	private int adBetweenLevelsShowCounter;
	
	private bool adInGameActive;
	public string[] adInGameAdNetwork;
	public int[] adInGameWeight;
	private int adInGameShowAfter = 1;
	private int adInGameShowCounter;
	
	private bool adGameOverActive;
	public string[] adGameOverAdNetwork;
	public int[] adGameOverWeight;
	private int adGameOverShowAfter = 1;
	private int adGameOverShowCounter;
	
	/// <summary>
	/// Holds the code of the banner currently shown ("ADMOB", "APPLB" or "RVMBA"), or "" when there
	/// is none; banner networks are only tried while it is "".
	/// </summary>
	private string displayingBanner = "";
	private bool bannerShowStatus;
	
	/// <summary>
	/// Working copy of the current placement's networks and weights, filled by showAd just before
	/// openAd reads it.
	/// </summary>
	public string[] adNetwork;
	public int[] adWeight;
	
	[System.NonSerialized]
	public static bool chartBoostReady;
	[System.NonSerialized]
	public static bool appLovinReady;

	private string revMobStatus = "";
	private float revMobTimer;
	
	public GameObject tsChartBoost;
	public GameObject tsAppLovin;
	public GameObject tsRevMob;
	public GameObject tsAdMob;
	
	/// <summary>
	/// The placement whose ad was last opened, or "" when no ad is pending; adDone passes it to the
	/// exit callback and then clears it.
	/// </summary>
	private string currentAdPlacement = "";
	
	public string adExitFunc = "adDoneFunction";
	public GameObject adExitFuncTarget;
	
	/// <summary>
	/// When true, Update calls adDone once realtime passes adDoneTimerEnd.
	/// </summary>
	private bool adDoneTimer;
	private float adDoneTimerEnd;
	
	private string pathToPromoImage;
	
	public IEnumerator Start()
	{
		// The cached promo image lives here; getTexture checks its byte length against the "ppb"
		// pref.
		pathToPromoImage = Application.persistentDataPath + "/promopic.png";
		
		bool saveConfig = false;
		int i = 0, j = 0;
		string alsPart = null;
		float ver;
		
		tsChartBoost = GameObject.Find("tsChartBoost");
		tsRevMob = GameObject.Find("tsRevMob");
		tsAdMob = GameObject.Find("tsAdMob");
		
		// Without gameName, the config download URL has no file name.
		if (gameName == "")
			Debug.LogError("AdController: gameName NOT set! Sjekk også de andre parametere.");
		
		if (gameName == "AdController")
			myDebug("AdController: gameName = 'AdController'");
		
		// Uses the built-in text's MYVER as the baseline version. Invariant culture makes "1.2"
		// parse the same on every device locale.
		i = configText.IndexOf("||MYVER:");
		j = configText.IndexOf("||", i+8);
		myVersion = System.Single.Parse(configText.Substring(i+8, j-(i+8)), System.Globalization.CultureInfo.InvariantCulture);
		
		// When the stored config is newer it replaces the built-in one. When it is older or
		// unreadable (getVersion returns 0), the built-in text is written over it. Equal versions
		// leave both as they are.
		if (PlayerPrefs.HasKey("configText"))
		{
			alsPart = PlayerPrefs.GetString("configText");
			ver = getVersion(alsPart);
			if (ver > 0)
			{
				if (ver > myVersion)
				{	// da overstyres den versjonen med denne
					configText = alsPart;
					myVersion = ver;
					myDebug("configText: lagret versjon er nyere enn default, oppdaterer configText");
				}
				else if (ver < myVersion)
				{	// hvis lokal versjon er nyere en lagret lagrer vi den lokale
					PlayerPrefs.SetString("configText", configText);
					saveConfig = true;
				}
			}
			else
			{
				PlayerPrefs.SetString("configText", configText);
				saveConfig = true;
				myDebug("configText: gammel config ugyldig");
			}
		}
		
		// 1 forces ads on and 2 forces them off; any other stored value keeps the inspector
		// setting. disableAds and setMasterEnableFalse write 2.
		if (PlayerPrefs.HasKey("mEnable_AdC"))
		{
			if (PlayerPrefs.GetInt("mEnable_AdC") == 1)
				masterEnable = true;
			if (PlayerPrefs.GetInt("mEnable_AdC") == 2)
				masterEnable = false;
		}

		if (PlayerPrefs.HasKey("adMyPromoDisplayedNumTimes"))
			adMyPromoDisplayedNumTimes = PlayerPrefs.GetInt("adMyPromoDisplayedNumTimes");
		
		// The request carries the current version so the server can tell which config the client
		// already has.
		var url = configFileUrl + gameName + ".txt";
		url = url + "?platform=android&ver=" + myVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);

		var www = new WWW(url);
		// Polls every 0.2 s with a 15-second realtime limit, so a slow network delays parsing by
		// at most about 15 s; on timeout or error the current configText is kept.
		var downloadStartTime = Time.realtimeSinceStartup;
		var downloadTimeoutSec = 15.0f;
		while (!www.isDone) {
		 	if (!string.IsNullOrEmpty (www.error) ||
		    	Time.realtimeSinceStartup - downloadStartTime > downloadTimeoutSec) {
		  		break;
		 	}
			
		 	// just wait for a little bit before checking again
		 	yield return new WaitForSeconds (.2f);
		}

		// if there's an error, show it
		if (!string.IsNullOrEmpty (www.error))
			myDebug("AdController www error: " + www.error);
		else if (!www.isDone)
			myDebug("AdController www timeout");
		else if (www.text != null) // no error, display text
		{
			myDebug("Server response: " + www.text);
			// A downloaded text is only adopted if it has a MYVER marker and a strictly higher
			// version. Adopting it resets the promo display count, so a new promo can be shown up
			// to 5 times again.
			if (!www.text.Contains("MYVER:"))
				myDebug("ERROR in loaded configText");
			else
			{	// her vurderes versjon i fil mot in memory text
				ver = getVersion(www.text);
				if (ver > myVersion)
				{	// ny versjon hentet fra fil
					configText = www.text;
					PlayerPrefs.SetString("configText", configText);
					saveConfig = true;
					myDebug("New ConfigText = " + configText);
					adMyPromoDisplayedNumTimes = 0;
					PlayerPrefs.SetInt("adMyPromoDisplayedNumTimes", adMyPromoDisplayedNumTimes);
				}
			}
		}
		else
			Debug.Log("www.text null");

		// If the digit after PROMO: is not 0, the section up to the next "||" is read, with a "|"
		// added so every key's value ends at a "|". PR_IMG0 is read directly; each other PR_ key
		// replaces its default text only when present.
		i = configText.IndexOf("||PROMO:");
		if (i > 0)
		{
			if (configText.Substring(i+8, 1) != "0")
			{
				adMyPromoActive = true;
				j = configText.IndexOf("||", i+8);
				alsPart = configText.Substring(i+8, j-(i+8))+"|";
				
				i = alsPart.IndexOf("PR_IMG0:");
				j = alsPart.IndexOf("|", i+8);
				adMyPromoImgUrl = alsPart.Substring(i+8, j-(i+8));
				
				i = alsPart.IndexOf("PR_TXTH:");
				if (i != -1)
				{
					j = alsPart.IndexOf("|", i+8);
					adMyPromoHeader = alsPart.Substring(i+8, j-(i+8));
				}
				
				i = alsPart.IndexOf("PR_TXTB:");
				if (i != -1)
				{
					j = alsPart.IndexOf("|", i+8);
					adMyPromoBody = alsPart.Substring(i+8, j-(i+8));
				}
				
				i = alsPart.IndexOf("PR_TXTD:");
				if (i != -1)
				{
					j = alsPart.IndexOf("|", i+8);
					adMyPromoButtonDownload = alsPart.Substring(i+8, j-(i+8));
				}
				
				i = alsPart.IndexOf("PR_TXTN:");
				if (i != -1)
				{
					j = alsPart.IndexOf("|", i+8);
					adMyPromoButtonCancel = alsPart.Substring(i+8, j-(i+8));
				}
				
				i = alsPart.IndexOf("PR_LNKI:");
				if (i != -1)
				{
					j = alsPart.IndexOf("|", i+8);
					adMyPromoItunesID = alsPart.Substring(i+8, j-(i+8));
				}
				
				i = alsPart.IndexOf("PR_LNKA:");
				if (i != -1)
				{
					j = alsPart.IndexOf("|", i+8);
					adMyPromoAndroidID = alsPart.Substring(i+8, j-(i+8));
				}
			}
		}
		
		// SPLIT is one digit. 0 turns split testing off; 1 uses one random value stored per
		// install; 2 draws a fresh random value on every openAd call.
		i = configText.IndexOf("||SPLIT:");
		if (configText.Substring(i+8, 1) == "0")
			splitTestEnable = false;
		else
			splitTestEnable = true;
		splitTestType = System.Int32.Parse (configText.Substring(i+8, 1));
		
		
		// Each placement is parsed the same way. With MAINM:1APPLV1, ShowAfter becomes 1 and the
		// rest splits into one entry, giving network "APPLV" with weight 1. Every entry must be at
		// least six characters: five for the code and one for the weight digit.
		i = configText.IndexOf("||OPGAM:");
		i += 8;
		if (configText.Substring(i, 1) != "0")
		{
			adOpenGameActive = true;
			adOpenGameShowAfter = System.Int32.Parse (configText.Substring(i, 1));
			i++;
			j = configText.IndexOf("||", i);
			alsPart = configText.Substring(i, j-i);
			string[] networkEntries = alsPart.Split(',');
			adOpenGameAdNetwork = new string[networkEntries.Length];
			adOpenGameWeight = new int[networkEntries.Length];
			for (j = 0; j < networkEntries.Length; j++)
			{
				adOpenGameAdNetwork[j] = networkEntries[j].Substring(0, 5);
				adOpenGameWeight[j] = System.Int32.Parse (networkEntries[j].Substring(5, 1));
			}
		}
		else
			adOpenGameActive = false;
		
		i = configText.IndexOf("||MAINM:");
		i += 8;
		if (configText.Substring(i, 1) != "0")
		{
			adMainMenuActive = true;
			adMainMenuShowAfter = System.Int32.Parse (configText.Substring(i, 1));
			i++;
			j = configText.IndexOf("||", i);
			alsPart = configText.Substring(i, j-i);
			string[] networkEntries = alsPart.Split(',');
			adMainMenuAdNetwork = new string[networkEntries.Length];
			adMainMenuWeight = new int[networkEntries.Length];
			for (j = 0; j < networkEntries.Length; j++)
			{
				adMainMenuAdNetwork[j] = networkEntries[j].Substring(0, 5);
				adMainMenuWeight[j] = System.Int32.Parse (networkEntries[j].Substring(5, 1));
			}
		}
		else
			adMainMenuActive = false;
		
		i = configText.IndexOf("||BETLV:");
		i += 8;
		if (configText.Substring(i, 1) != "0")
		{
			adBetweenLevelsActive = true;
			adBetweenLevelsShowAfter = System.Int32.Parse (configText.Substring(i, 1));
			i++;
			j = configText.IndexOf("||", i);
			alsPart = configText.Substring(i, j-i);
			string[] networkEntries = alsPart.Split(',');
			adBetweenLevelsAdNetwork = new string[networkEntries.Length];
			adBetweenLevelsWeight = new int[networkEntries.Length];
			for (j = 0; j < networkEntries.Length; j++)
			{
				adBetweenLevelsAdNetwork[j] = networkEntries[j].Substring(0, 5);
				adBetweenLevelsWeight[j] = System.Int32.Parse (networkEntries[j].Substring(5, 1));
			}
		}
		else
			adBetweenLevelsActive = false;
		
		i = configText.IndexOf("||INGAM:");
		i += 8;
		if (configText.Substring(i, 1) != "0")
		{
			adInGameActive = true;
			adInGameShowAfter = System.Int32.Parse (configText.Substring(i, 1));
			i++;
			j = configText.IndexOf("||", i);
			alsPart = configText.Substring(i, j-i);
			string[] networkEntries = alsPart.Split(',');
			adInGameAdNetwork = new string[networkEntries.Length];
			adInGameWeight = new int[networkEntries.Length];
			for (j = 0; j < networkEntries.Length; j++)
			{
				adInGameAdNetwork[j] = networkEntries[j].Substring(0, 5);
				adInGameWeight[j] = System.Int32.Parse (networkEntries[j].Substring(5, 1));
			}
		}
		else
			adInGameActive = false;
		
		i = configText.IndexOf("||GAMOV:");
		i += 8;
		if (configText.Substring(i, 1) != "0")
		{
			adGameOverActive = true;
			adGameOverShowAfter = System.Int32.Parse (configText.Substring(i, 1));
			i++;
			j = configText.IndexOf("||", i);
			alsPart = configText.Substring(i, j-i);
			string[] networkEntries = alsPart.Split(',');
			adGameOverAdNetwork = new string[networkEntries.Length];
			adGameOverWeight = new int[networkEntries.Length];
			for (j = 0; j < networkEntries.Length; j++)
			{
				adGameOverAdNetwork[j] = networkEntries[j].Substring(0, 5);
				adGameOverWeight[j] = System.Int32.Parse (networkEntries[j].Substring(5, 1));
			}
		}
		else
			adGameOverActive = false;
		
		// A stored split value of 0 counts as unset and is rerolled. Disabling split testing
		// resets any stored value to 0, so the next enable draws a new one.
		if (splitTestEnable)
		{
			if (splitTestType == 1)
			{
				if (PlayerPrefs.HasKey("splitTest"))
				{
					if (PlayerPrefs.GetFloat("splitTest") == 0)
					{
						PlayerPrefs.SetFloat("splitTest", Random.value);
						saveConfig = true;
					}
				}
				else
				{
					PlayerPrefs.SetFloat("splitTest", Random.value);
					saveConfig = true;
				}
			}
		}
		else
		{
			if (PlayerPrefs.HasKey("splitTest"))
			{
				PlayerPrefs.SetFloat("splitTest", 0f);
				saveConfig = true;
			}
		}
		
		// PlayerPrefs writes above are batched into a single Save.
		if (saveConfig)
			PlayerPrefs.Save();
		
		// start main process
		if (adMyPromoActive)
		{
			// The panel is parked far off screen (y = -5000) until showPromo has its image ready
			// and moves it to y = 0.
			adMyPromoPanel = GameObject.Find ("AdC_Panel-Promo");
			if (adMyPromoPanel == null)
				Debug.LogError("adMyPromoPanel: GameObject not found");
			else
			{
				Vector3 myPlace = adMyPromoPanel.transform.localPosition;
				myPlace.y = -5000;
				adMyPromoPanel.transform.localPosition = myPlace;
				
				StartCoroutine(showPromo());
			}
		}
	}
	
	public IEnumerator showPromo()
	{
		// The promo is skipped once it has been shown 5 times under the current config.
		if (adMyPromoDisplayedNumTimes < 5)
		{
			Debug.Log("adMyPromoDisplayedNumTimes=" + adMyPromoDisplayedNumTimes);
			adMyPromoStatus = "loading";
			StartCoroutine(getTexture());
			// Holds the start time; if the image is not ready within 240 s the promo is cancelled,
			// even though getTexture's own download limit is 300 s.
			float timeout = Time.realtimeSinceStartup;
			while (adMyPromoStatus == "loading")
			{
				if (timeout+240 < Time.realtimeSinceStartup)
				{
					adMyPromoStatus = "cancelled";
					Debug.Log("AdC Promo has been cancelled");
				}
				else
					yield return new WaitForSeconds(0.3f);
			}
			if (adMyPromoStatus == "ready")
			{
				setLabelText("AdC_Panel-Promo/Offset/Header/Label-Header", adMyPromoHeader);
				setLabelText("AdC_Panel-Promo/Offset/Description/Label-Description", adMyPromoBody);
				setLabelText("AdC_Panel-Promo/Offset/Buttons/Button-Download/Label", adMyPromoButtonDownload);
				setLabelText("AdC_Panel-Promo/Offset/Buttons/Button-NoThanks/Label", adMyPromoButtonCancel);
				// The display count is persisted right away, so the cap of 5 holds across
				// restarts.
				adMyPromoDisplayedNumTimes++;
				PlayerPrefs.SetInt("adMyPromoDisplayedNumTimes", adMyPromoDisplayedNumTimes);
				PlayerPrefs.Save();
				Vector3 myPlace = adMyPromoPanel.transform.localPosition;
				myPlace.y = 0;
				adMyPromoPanel.transform.localPosition = myPlace;
				// Tells the host game (promoExtFunc on promoFuncTarget) that the promo is open;
				// dismissPromo later sends false.
				promoExternalFunc(true);
				
				// Reveal sequence: the header shrinks from 50x horizontal scale over 0.6 s, then
				// the image from 5x over 0.4 s, and finally the buttons and description snap to y
				// = 0.
				GameObject myObj = GameObject.Find("AdC_Panel-Promo/Offset/Header");
				myObj.transform.localScale = new Vector3(50,1,1);
				iTween.ScaleTo(myObj, iTween.Hash("scale", Vector3.one, "easetype", "easeOutCubic", "time", 0.6f));
				yield return new WaitForSeconds(0.6f);
				
				myObj = GameObject.Find("AdC_Panel-Promo/Offset/Image");
				myPlace = myObj.transform.localPosition;
				myPlace.y = 0;
				myObj.transform.localPosition = myPlace;
				myObj.transform.localScale = new Vector3(5,5,1);
				iTween.ScaleTo(myObj, iTween.Hash("scale", Vector3.one, "easetype", "easeinQuad", "time", 0.4f));
				yield return new WaitForSeconds(0.4f);
				
				myObj = GameObject.Find("AdC_Panel-Promo/Offset/Buttons");
				myPlace = myObj.transform.localPosition;
				myPlace.y = 0;
				myObj.transform.localPosition = myPlace;
				
				myObj = GameObject.Find("AdC_Panel-Promo/Offset/Description");
				myPlace = myObj.transform.localPosition;
				myPlace.y = 0;
				myObj.transform.localPosition = myPlace;
			}
		}
	}
	
	public virtual void Update ()
	{
		// Realtime is used so the 5-second done timer also runs while timeScale is 0.
		if (adDoneTimer)
		{
			if (adDoneTimerEnd < Time.realtimeSinceStartup)
				adDone();
		}
	}

	/// <summary>
	/// Returns 0 if the marker is missing or sits at index 0, since it tests i &gt; 0; Start treats
	/// 0 as an invalid stored config. A text with the marker but no following "||" makes Substring
	/// throw.
	/// </summary>
	public virtual float getVersion(string ctext)
	{
		float retVal = 0;
		int i = 0, j = 0;
		i = ctext.IndexOf("||MYVER:");
		if (i > 0)
		{
			j = ctext.IndexOf("||", i+8);
			retVal = System.Single.Parse(ctext.Substring(i+8, j-(i+8)), System.Globalization.CultureInfo.InvariantCulture);
		}
		
		return retVal;
	}
	
	public virtual void promoExternalFunc(bool show)
	{
		// Does nothing unless both a target and a method name are set; a target without that
		// method is ignored.
		if (promoFuncTarget != null && promoExtFunc != "")
		{
			promoFuncTarget.SendMessage(promoExtFunc, show, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Called with the pressed button. Only "Button-Download" opens the store page for
	/// adMyPromoAndroidID; any button hides the panel and notifies the host.
	/// </summary>
	public virtual void dismissPromo(GameObject obj)
	{
		adMyPromoPanel.SetActive(false);
		if (obj.name == "Button-Download")
		{	
			EtceteraAndroid.showWebView ("http://play.google.com/store/apps/details?id=" + adMyPromoAndroidID);
			Debug.Log ("Downloading game...");
		}
		promoExternalFunc(false);
	}

	/// <summary>
	/// Has a side effect: a true result starts the next 120 s window. showAd checks the request
	/// counter first, so this only runs, and only resets the window, once the counter is reached.
	/// If it then fails, the counter is not reset and the next request checks again.
	/// </summary>
	public virtual bool isDelayPassed()
	{
		if (Time.realtimeSinceStartup > delayBetweenAdsTimer)
		{
			delayBetweenAdsTimer = Time.realtimeSinceStartup + minDelayBetweenAds;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Persists the off flag and disables ads in this instance at once, unlike
	/// setMasterEnableFalse, which only takes effect at the next Start.
	/// </summary>
	public virtual void disableAds()
	{
		PlayerPrefs.SetInt("mEnable_AdC", 2);
		PlayerPrefs.Save();
		masterEnable = false;
	}
	
	public virtual void showAd(string adPlacement)
	{
		myDebug("showAd Network=" + adPlacement);
		
		// OpenGame and InGame ignore the minimum delay between ads; MainMenu, BetweenLevels and
		// GameOver respect it. For MainMenu with ShowAfter 2, the first request only counts, and
		// the second opens an ad if 120 s have passed.
		if (masterEnable)
		{
			if (adPlacement == "OpenGame" && adOpenGameActive)
			{
				adOpenGameShowCounter++;
				if (adOpenGameShowAfter <= adOpenGameShowCounter)
				{
					adOpenGameShowCounter = 0;
					adNetwork = new string[adOpenGameAdNetwork.Length];
					adWeight = new int[adOpenGameAdNetwork.Length];
					for (int i = 0; i < adNetwork.Length; i++)
					{
						adNetwork[i] = adOpenGameAdNetwork[i];
						adWeight[i] = adOpenGameWeight[i];
					}
					openAd(adPlacement);
				}
			}
			if (adPlacement == "MainMenu" && adMainMenuActive)
			{
				adMainMenuShowCounter++;
				if (adMainMenuShowAfter <= adMainMenuShowCounter && isDelayPassed())
				{
					adMainMenuShowCounter = 0;
					adNetwork = new string[adMainMenuAdNetwork.Length];
					adWeight = new int[adMainMenuAdNetwork.Length];
					for (int i = 0; i < adNetwork.Length; i++)
					{
						adNetwork[i] = adMainMenuAdNetwork[i];
						adWeight[i] = adMainMenuWeight[i];
					}
					openAd(adPlacement);
				}
			}
			if (adPlacement == "BetweenLevels" && adBetweenLevelsActive)
			{
				adBetweenLevelsShowCounter++;
				if (adBetweenLevelsShowAfter <= adBetweenLevelsShowCounter && isDelayPassed())
				{
					adBetweenLevelsShowCounter = 0;
					adNetwork = new string[adBetweenLevelsAdNetwork.Length];
					adWeight = new int[adBetweenLevelsAdNetwork.Length];
					for (int i = 0; i < adNetwork.Length; i++)
					{
						adNetwork[i] = adBetweenLevelsAdNetwork[i];
						adWeight[i] = adBetweenLevelsWeight[i];
					}
					openAd(adPlacement);
				}
			}
			if (adPlacement == "InGame" && adInGameActive)
			{
				adInGameShowCounter++;
				if (adInGameShowAfter <= adInGameShowCounter)
				{
					adInGameShowCounter = 0;
					adNetwork = new string[adInGameAdNetwork.Length];
					adWeight = new int[adInGameAdNetwork.Length];
					for (int i = 0; i < adNetwork.Length; i++)
					{
						adNetwork[i] = adInGameAdNetwork[i];
						adWeight[i] = adInGameWeight[i];
					}
					openAd(adPlacement);
				}
			}
			if (adPlacement == "GameOver" && adGameOverActive)
			{
				adGameOverShowCounter++;
				if (adGameOverShowAfter <= adGameOverShowCounter && isDelayPassed())
				{
					adGameOverShowCounter = 0;
					adNetwork = new string[adGameOverAdNetwork.Length];
					adWeight = new int[adGameOverAdNetwork.Length];
					for (int i = 0; i < adNetwork.Length; i++)
					{
						adNetwork[i] = adGameOverAdNetwork[i];
						adWeight[i] = adGameOverWeight[i];
					}
					openAd(adPlacement);
				}
			}
		}

		// If openAd just opened this placement, the exit callback is held for 5 s (Update fires
		// it). Otherwise adDone runs at once: it reports and clears any earlier pending placement,
		// or does nothing when none is pending. The game therefore gets a callback even when no ad
		// is shown, as long as an earlier placement is pending.
		if (adPlacement != "" && currentAdPlacement == adPlacement)
		{	// hvis request annonse er den samme som allerede vises så settes midlertidig donetimer til 5 sekunder
			adDoneTimer = true;
			adDoneTimerEnd = Time.realtimeSinceStartup+5.0f;
		}
		else
		{
			adDoneTimer = true;
			adDone();
		}
	}
	
	/// <summary>
	/// Picks the starting network from the split value, then tries each network once in order,
	/// wrapping around. For example, a value of 0.6 with 2 networks starts at index 1, then tries
	/// 0. isAdReady displays the ad itself, so only the first ready network is asked. Weights are
	/// not read here.
	/// </summary>
	public virtual void openAd(string adPlacement)
	{
		int j = 0;
		float splitTestValue = 0;
		
		if (splitTestEnable)
		{
			if (splitTestType == 1)
				splitTestValue = PlayerPrefs.GetFloat("splitTest");
			if (splitTestType == 2)
				splitTestValue = Random.value;
		}
		
		j = (int)Mathf.Floor(splitTestValue*adNetwork.Length);
		bool adReady = false;
		for (int i = 0; i < adNetwork.Length; i++)
		{
			if (!adReady)
			{
				if (isAdReady(adNetwork[j]))
					adReady = true;
			}
			j++;
			if (j > adNetwork.Length-1)
				j = 0;
		}
		
		// currentAdPlacement is only set when a network actually displayed something; showAd
		// relies on this to choose between the timer and an immediate adDone.
		if (adReady)
			currentAdPlacement = adPlacement;
	}
	
	/// <summary>
	/// Each check both tests availability and shows the ad. An unknown code returns false. RVMOB
	/// counts as available unless its status is "disabled" or "pause". Banner codes are only
	/// available while no banner is shown.
	/// </summary>
	public virtual bool isAdReady(System.Object tNetwork)
	{
		bool adReady = false;
		if (Equals(tNetwork, "CHART"))
		{
			if (chartBoostReady)
			{
				displayChartBoostAd();
				adReady = true;
			}
		}
		if (Equals(tNetwork, "APPLV"))
		{
			if (appLovinReady)
			{
				displayAppLovinAd();
				adReady = true;
			}
		}
		if (Equals(tNetwork, "RVMOB"))
		{
			if (revMobStatus != "disabled" && revMobStatus != "pause")
			{
				displayRevMobAd();
				adReady = true;
			}
		}
		if (Equals(tNetwork, "ADMOB"))
		{
			if (displayingBanner == "")
			{
				displayAdMobAd();
				adReady = true;
			}
		}
		if (Equals(tNetwork, "APPLB"))
		{
			if (displayingBanner == "")
			{
				displayApplovinAdBanner();
				adReady = true;
			}
		}
		myDebug("tNetwork=" + tNetwork + ", ok=" + adReady);
		return adReady;
	}
	
	public virtual void adDone()
	{
		// The flag makes this run at most once per arming. showAd arms it before calling, and
		// Update only calls while it is set.
		if (adDoneTimer)
		{
			adDoneTimer = false;
			if (adExitFuncTarget != null && adExitFunc != "" && currentAdPlacement != "")
			{
				adExitFuncTarget.SendMessage(adExitFunc, currentAdPlacement, SendMessageOptions.DontRequireReceiver);
			}
			currentAdPlacement = "";
		}
	}
	
	public virtual void displayChartBoostAd()
	{
		myDebug("showChartBoost");
		tsChartBoost.SendMessage("showChartBoost");
	}
	
	public virtual void displayAppLovinAd()
	{
		myDebug("showAppLovin");
		tsAppLovin.SendMessage("showAppLovin");
	}
	
	public virtual void displayRevMobAd()
	{
		myDebug("showRevMob");
		// "pause" stops isAdReady from triggering the RVMOB network again until setRevMobStatus
		// changes the status.
		revMobStatus = "pause";
		revMobTimer = Time.realtimeSinceStartup;
		tsRevMob.SendMessage("showRevMob");
	}
	
	public virtual void displayRevMobAdBanner()
	{
		displayingBanner = "RVMBA";
		bannerShowStatus = true;
		myDebug("showRevMobBanner");
		revMobStatus = "pause";
		bannerAction("show");
	}
	
	public virtual void displayAdMobAd()
	{
		displayingBanner = "ADMOB";
		bannerShowStatus = true;
		myDebug("showAdMobBanner");
		bannerAction("show");
	}
	
	public virtual void displayApplovinAdBanner()
	{
		displayingBanner = "APPLB";
		bannerShowStatus = true;
		myDebug("showApplovinBanner");
		bannerAction("show");
	}
	
	/// <summary>
	/// Logs the result with the time since displayRevMobAd was called, then clears the status,
	/// which makes RVMOB available again.
	/// </summary>
	public virtual void setRevMobStatus(string myStatus)
	{
		revMobStatus = myStatus;
		float time = Time.realtimeSinceStartup - revMobTimer;
		myDebug("revMobStatus=" + revMobStatus+" in "+time+" s");
		
		revMobStatus = "";
		
		if (displayingBanner != "" && myStatus == "ok")
			bannerShowStatus = true;
	}
	
	/// <summary>
	/// "hide" and "show" keep displayingBanner, so the banner can be toggled. "remove" tells the
	/// network to remove it and clears displayingBanner, so a banner network can be tried again.
	/// Other action strings are ignored.
	/// </summary>
	public virtual void bannerAction(string action)
	{
		if (action == "hide")
		{
			bannerShowStatus = false;
			if (displayingBanner == "RVMBA")
				tsRevMob.SendMessage("revMobBannerAction", "hide");
			if (displayingBanner == "ADMOB")
				tsAdMob.SendMessage("adMobBannerAction", "hide");
			if (displayingBanner == "APPLB")
				tsAppLovin.SendMessage("appLovinBannerAction", "hide");
		}
		else if (action == "show")
		{
			bannerShowStatus = true;
			if (displayingBanner == "RVMBA")
				tsRevMob.SendMessage("revMobBannerAction", "show");
			if (displayingBanner == "ADMOB")
				tsAdMob.SendMessage("adMobBannerAction", "show");
			if (displayingBanner == "APPLB")
				tsAppLovin.SendMessage("appLovinBannerAction", "show");
		}
		else if (action == "remove")
		{
			bannerShowStatus = false;
			if (displayingBanner == "RVMBA")
				tsRevMob.SendMessage("revMobBannerAction", "remove");
			if (displayingBanner == "ADMOB")
				tsAdMob.SendMessage("adMobBannerAction", "remove");
			if (displayingBanner == "APPLB")
				tsAppLovin.SendMessage("appLovinBannerAction", "remove");
			
			displayingBanner = "";
		}
	}
	
	/// <summary>
	/// Static, so it can be used without an instance. It only writes the pref; a running instance
	/// keeps its masterEnable until its next Start reads the pref.
	/// </summary>
	public static void setMasterEnableFalse()
	{
		PlayerPrefs.SetInt("mEnable_AdC", 2);
		PlayerPrefs.Save();
	}

	public IEnumerator getTexture()
	{
		bool textureLoaded = false;
		
		GameObject myObj = GameObject.Find ("AdC_Panel-Promo/Offset/Image/Texture");
		Texture2D myTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
		UITexture nguiTexture = myObj.GetComponent("UITexture") as UITexture;
		
		System.IO.FileStream fs = null;
		// The cached image is only reused if the promo was already shown under this config, the
		// file exists, and its size equals the "ppb" length saved after the last write. A new
		// config resets the display count, so its image is always downloaded fresh.
		if (adMyPromoDisplayedNumTimes > 0 && System.IO.File.Exists(pathToPromoImage) && PlayerPrefs.HasKey("ppb"))
		{
			fs = new System.IO.FileStream(pathToPromoImage, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			
			if (fs.Length == PlayerPrefs.GetInt("ppb"))
			{
				byte[] result = new byte[fs.Length];
				fs.Read(result, 0, result.Length);
				fs.Close();
				
				myTexture.LoadImage(result);
				nguiTexture.mainTexture = myTexture;
				
				adMyPromoStatus = "ready";
				textureLoaded = true;
			}
			else
				fs.Close();
		}
		
		if (textureLoaded == false)
		{
			// Downloads from PR_IMG0 with a 300-second realtime limit; on error or timeout the
			// status becomes "failed", and showPromo then shows nothing.
			WWW www = new WWW(adMyPromoImgUrl);
			
			var downloadStartTime = Time.realtimeSinceStartup;
			var downloadTimeoutSec = 300.0f;
			
			while (!www.isDone) {
		 		if (!string.IsNullOrEmpty (www.error) ||
		    		Time.realtimeSinceStartup - downloadStartTime > downloadTimeoutSec) {
		  			break;
		 		}
				
		 		// just wait for a little bit before checking again
		 		yield return new WaitForSeconds (.2f);
			}
			
			// if there's an error or a timeout, show it
			if (!www.isDone || !string.IsNullOrEmpty (www.error)) {
				myDebug("AdController Texture www error: " + www.error);
				adMyPromoStatus = "failed";
				yield break;
			}
			
			myTexture = www.texture;
			nguiTexture.mainTexture = myTexture;
			adMyPromoStatus = "ready";
			
			//save it
			byte[] bytes = myTexture.EncodeToPNG();
			
			fs = new System.IO.FileStream(pathToPromoImage, System.IO.FileMode.Create);
			fs.Write(bytes, 0, bytes.Length);
			fs.Close();
			PlayerPrefs.SetInt("ppb", bytes.Length);
			PlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Thin parameterless wrappers so UI events or SendMessage can request a placement or banner
	/// action by method name.
	/// </summary>
	public virtual void showAdOpenGame() {
		showAd("OpenGame");
	}
	
	public virtual void showAdMainMenu() {
		showAd("MainMenu");
	}
	
	public virtual void showAdBetweenLevels() {
		showAd("BetweenLevels");
	}
	
	public virtual void showAdInGame() {
		showAd("InGame");
	}
	
	public virtual void showAdGameOver() {
		showAd("GameOver");
	}
	
	public virtual void guiShowBanner() {
		bannerAction("show");
	}
	
	public virtual void guiHideBanner() {
		bannerAction("hide");
	}
	
	public virtual void guiRemoveBanner() {
		bannerAction("remove");
	}
	
	public virtual void guiQuitApp() {
		Application.Quit();
	}
	
	public virtual void myDebug(string txt)
	{
		Debug.Log(txt);
		
		// When gameName is "AdController", the log is also added to a "LabelDebug" UILabel in the
		// scene, which must then exist.
		if (gameName == "AdController")
		{
			UILabel label = GameObject.Find("LabelDebug").GetComponent("UILabel") as UILabel;
			label.text += (txt + "\n");
		}
	}

	/// <summary>
	/// objectName is a hierarchy path for GameObject.Find, and that object must have a UILabel.
	/// </summary>
	public virtual void setLabelText(string objectName, string myText)
	{
		UILabel label = GameObject.Find(objectName).GetComponent("UILabel") as UILabel;
		label.text = myText;
	}
}
