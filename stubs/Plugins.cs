// Stand-ins for the game's plug-ins, written from the scripts' calls, not the makers' code:
// FingerGestures (touch events, sent by the host as OnFingerDown / OnFingerUp / OnTap), NGUI (UILabel,
// UITexture), iTween (scales at once, no animation), the Chartboost ad SDK and the EtceteraAndroid web
// view (log the call), and the ad networks' wrapper objects (AdNetworkStandIn).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FingerDownEvent { public GameObject Selection; }
public class FingerUpEvent { public GameObject Selection; }
public class TapGesture { public GameObject Selection; }

public class UILabel : MonoBehaviour { public string text = ""; }
public class UITexture : MonoBehaviour { public Texture mainTexture; }

public static class iTween
{
	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void ScaleTo(GameObject target, Hashtable args) { target.transform.localScale = (Vector3)args["scale"]; }
}

public static class Chartboost
{
	public static void showMoreApps() { Debug.Log("Chartboost.showMoreApps()"); }
}

public static class EtceteraAndroid
{
	public static void showWebView(string url) { Debug.Log("EtceteraAndroid.showWebView(" + url + ")"); }
}

// Stands in for the ChartBoost, AppLovin, RevMob and AdMob wrapper scripts on tsChartBoost, tsAppLovin,
// tsRevMob and tsAdMob: logs each message it gets and keeps a list of them.
public class AdNetworkStandIn : MonoBehaviour
{
	public List<string> received = new List<string>();

	void Got(string message)
	{
		received.Add(message);
		Debug.Log(name + " got " + message);
	}

	void showChartBoost() { Got("showChartBoost"); }
	void showAppLovin() { Got("showAppLovin"); }
	void showRevMob() { Got("showRevMob"); }
	void revMobBannerAction(string action) { Got("revMobBannerAction " + action); }
	void adMobBannerAction(string action) { Got("adMobBannerAction " + action); }
	void appLovinBannerAction(string action) { Got("appLovinBannerAction " + action); }
}
