/*
 * Runs the ad scene against a local HTTP server in xUnit tests. Each test sets config and picture,
 * starts the scene and drives AdController through Scenes commands. It then checks the saved
 * PlayerPrefs, the messages the network objects got and what GameSide was told. The constructor
 * binds the listener to a free loopback port and starts a thread that answers requests one at a
 * time, and Dispose closes the listener, which ends that thread. Fields are shared between the
 * test thread and the listener thread, so a test sets config or picture before it calls Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// An HttpListener on 127.0.0.1 stands for the config server: GAMENAME.txt gives config, any other path
// the picture (404 when null). While answer is reset it stays silent, and the clock moves past 15 s.
public class AdTests : SceneTest, IDisposable
{
	/// <summary>
	/// The tests expect this exact text in configText whenever the saved config is older or can't
	/// be read; from it, myVersion is 1.2 and the main-menu list is APPLV.
	/// </summary>
	const string BuiltIn = "_||MYVER:1.2||PROMO:0||SPLIT:0||OPGAM:0||MAINM:1APPLV1||BETLV:2CHART1,RVMOB2||INGAM:2CHART1,RVMOB2||GAMOV:0||";
	HttpListener server = new HttpListener();
	string url;
	string config;
	/// <summary>
	/// These bytes are served for any path not ending in .txt; setting picture to null makes the
	/// server answer 404.
	/// </summary>
	byte[] picture = { 1, 2, 3, 4, 5 };
	/// <summary>
	/// The listener thread writes this count and the test thread reads it once Start has returned.
	/// </summary>
	int pictureFetches;
	ManualResetEventSlim answer = new ManualResetEventSlim(true);

	public AdTests()
	{
		url = "http://127.0.0.1:" + FreePort() + "/";
		server.Prefixes.Add(url);
		server.Start();
		// IsBackground keeps the thread from holding the process open; GetContext throws once
		// Dispose closes the listener, and the empty catch ends the loop.
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					HttpListenerContext c = server.GetContext();
					// The clock is advanced before the thread blocks, so the jump has already
					// happened while the request still waits.
					if (!answer.IsSet)
						Time.Advance(16);
					answer.Wait();
					// GAMENAME.txt gets config, and a null config gives an empty body with status
					// 200; any other path gets picture.
					byte[] body = c.Request.Url.AbsolutePath.EndsWith(".txt") ? Encoding.UTF8.GetBytes(config ?? "") : picture;
					if (!c.Request.Url.AbsolutePath.EndsWith(".txt"))
						pictureFetches++;
					if (body == null)
						c.Response.StatusCode = 404;
					else
						c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
	}

	public void Dispose() { server.Close(); }

	static int FreePort()
	{
		// Port 0 lets the system pick a free loopback port, and the probe is stopped so the
		// listener can bind that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	static string Config(string version, string placements, string promo = "0")
	{
		// Config("2", "0||OPGAM:2CHART1||...") gives
		// "_||MYVER:2||PROMO:0||SPLIT:0||OPGAM:2CHART1||...||", so placements carries the SPLIT
		// value and every field after it.
		return "_||MYVER:" + version + "||PROMO:" + promo + "||SPLIT:" + placements + "||";
	}

	AdController controller { get { return target.GetComponent<AdController>(); } }
	GameSide game { get { return GameObject.Find("Game").GetComponent<GameSide>(); } }

	// Starts the ad scene against the test's server, or a closed port; keeps the saved values.
	void Start(bool serve = true, string gameName = "Mansion")
	{
		// With serve false, a fresh free port has no listener, so the config fetch fails.
		target = Scenes.Ads(serve ? url : "http://127.0.0.1:" + FreePort() + "/", gameName);
		// SendMessage runs any coroutine that Start returns to its end, so the config is in place
		// when this call returns.
		Scenes.Frame(false);
	}

	// The messages the ad networks got since the last call.
	static string Networks()
	{
		// Messages are joined by network in the fixed order ChartBoost, AppLovin, RevMob, AdMob,
		// not in send order, so AppLovin's "show" comes before AdMob's "remove" in the banner
		// test.
		AdNetworkStandIn[] networks = new[] { "tsChartBoost", "tsAppLovin", "tsRevMob", "tsAdMob" }.Select(n => GameObject.Find(n).GetComponent<AdNetworkStandIn>()).ToArray();
		string got = string.Join(",", networks.SelectMany(n => n.received));
		foreach (AdNetworkStandIn network in networks)
			network.received.Clear();
		return got;
	}

	[Fact]
	public void ConfigAtStartIsTheNewestOfBuiltInSavedAndServer()
	{
		string newer = Config("1.5", "0||OPGAM:0||MAINM:1CHART1||BETLV:0||INGAM:0||GAMOV:0");
		Fresh();
		Start(false);
		Assert.Equal(1.2f, controller.myVersion);
		Assert.Equal(new[] { "APPLV" }, controller.adMainMenuAdNetwork);
		Assert.False(PlayerPrefs.HasKey("configText"));

		Fresh();
		PlayerPrefs.SetString("configText", newer);
		Start(false);
		Assert.Equal(new[] { "CHART" }, controller.adMainMenuAdNetwork);
		// A saved config with version 1.0, or unreadable text, is replaced by the built-in one.
		foreach (string old in new[] { newer.Replace("1.5", "1.0"), "garbage" })
		{
			Fresh();
			PlayerPrefs.SetString("configText", old);
			Start(false);
			Assert.Equal(1.2f, controller.myVersion);
			Assert.Equal(BuiltIn, PlayerPrefs.GetString("configText"));
		}

		Fresh("adMyPromoDisplayedNumTimes=3");
		config = newer;
		Start();
		Assert.Equal(new[] { "CHART" }, controller.adMainMenuAdNetwork);
		Assert.Equal(newer, PlayerPrefs.GetString("configText"));
		Assert.Equal(0, PlayerPrefs.GetInt("adMyPromoDisplayedNumTimes"));
		Assert.Contains("configText=" + newer, File.ReadAllText("PlayerPrefs.txt"));
		// A server config older than the built-in one (1.1), or one without MYVER, is ignored: the
		// main menu stays APPLV and nothing is saved. masterEnable is false because mEnable_AdC=2
		// was seeded.
		foreach (string other in new[] { newer.Replace("1.5", "1.1"), newer.Replace("MYVER", "VER") })
		{
			Fresh("mEnable_AdC=2");
			config = other;
			Start();
			Assert.Equal(new[] { "APPLV" }, controller.adMainMenuAdNetwork);
			Assert.False(PlayerPrefs.HasKey("configText"));
			Assert.False(controller.masterEnable);
		}

		Fresh();
		// The server stays silent while the clock jumps 16 s, so the built-in config is used; Set
		// afterwards releases the blocked request.
		answer.Reset();
		Start();
		answer.Set();
		Assert.Equal(new[] { "APPLV" }, controller.adMainMenuAdNetwork);
	}

	[Fact]
	public void PlacementsCountUpToShowAfterAndWaitBetweenAds()
	{
		Fresh();
		AdController.chartBoostReady = true;
		config = Config("2", "0||OPGAM:2CHART1||MAINM:1CHART1||BETLV:0||INGAM:3CHART1||GAMOV:1CHART1");
		Start();
		// The assertions require a show on every second OpenGame call, and one show across the
		// next three calls.
		Do("send showAdOpenGame");
		Assert.Equal("", Networks());
		Do("send showAdOpenGame");
		Assert.Equal("showChartBoost", Networks());
		Do("send showAdInGame", "send showAdInGame", "send showAdMainMenu");
		Assert.Equal("showChartBoost", Networks());
		Do("send showAdInGame", "send showAdGameOver");
		Assert.Equal("showChartBoost", Networks());
		// 121 s later GameOver shows again, while MainMenu and BetweenLevels add nothing.
		Do("wait 121", "send showAdGameOver", "send showAdMainMenu", "send showAdBetweenLevels");
		Assert.Equal("showChartBoost", Networks());
		Do("send disableAds", "wait 121", "send showAdGameOver");
		Assert.Equal("", Networks());
	}

	[Fact]
	public void FirstReadyNetworkOfTheListGetsTheAd()
	{
		string placements = "||OPGAM:1CHART1,APPLV1,RVMOB1||MAINM:0||BETLV:0||INGAM:0||GAMOV:0";
		Fresh();
		AdController.appLovinReady = true;
		config = Config("2", "0" + placements);
		Start();
		Do("send showAdOpenGame");
		Assert.Equal("showAppLovin", Networks());
		AdController.appLovinReady = false;
		Do("send showAdOpenGame", "send showAdOpenGame");
		Assert.Equal("showRevMob", Networks());
		Do("send setRevMobStatus ok", "send showAdOpenGame");
		Assert.Equal("showRevMob", Networks());
		Assert.False(PlayerPrefs.HasKey("splitTest"));

		Fresh();
		AdController.chartBoostReady = AdController.appLovinReady = true;
		config = Config("2", "1" + placements);
		Start();
		// With SPLIT 1 a value in [0, 1] is saved, then 0.5 is set; after a SPLIT 0 config,
		// GetFloat gives 0 whether the key was deleted or set to 0.
		float split = PlayerPrefs.GetFloat("splitTest");
		Assert.InRange(split, 0f, 1f);
		PlayerPrefs.SetFloat("splitTest", 0.5f);
		Do("send showAdOpenGame");
		Assert.Equal("showAppLovin", Networks());
		config = Config("3", "0" + placements);
		Start();
		Assert.Equal(0f, PlayerPrefs.GetFloat("splitTest"));
	}

	[Fact]
	public void AdDoneIsToldOnceTheFirstFrameAfterFiveSeconds()
	{
		Fresh();
		AdController.chartBoostReady = true;
		config = Config("2", "0||OPGAM:1CHART1||MAINM:0||BETLV:0||INGAM:0||GAMOV:0");
		Start();
		// After 4 s nothing has been told; adDone comes once the waits pass 5 s, and the later 10
		// s wait does not repeat it.
		Do("send showAdOpenGame", "wait 4");
		Assert.Empty(game.told);
		Do("wait 2", "wait 10");
		Assert.Equal(new[] { "adDoneFunction OpenGame" }, game.told);
		AdController.chartBoostReady = false;
		Do("send showAdOpenGame", "wait 6");
		Assert.Single(game.told);
	}

	[Fact]
	public void BannersShowHideAndRemove()
	{
		Fresh();
		config = Config("2", "0||OPGAM:1ADMOB1||MAINM:0||BETLV:0||INGAM:1APPLB1||GAMOV:0");
		Start();
		Do("send showAdOpenGame", "send guiHideBanner", "send guiShowBanner", "send showAdInGame");
		// Hide and show reach AdMob while its banner is in use, and the later InGame request adds
		// no AppLovin message.
		Assert.Equal("adMobBannerAction show,adMobBannerAction hide,adMobBannerAction show", Networks());
		Do("send guiRemoveBanner", "send showAdInGame");
		Assert.Equal("appLovinBannerAction show,adMobBannerAction remove", Networks());
	}

	string PromoConfig()
	{
		// The picture URL points at the test server, so the promo image is fetched through the
		// non-.txt branch.
		return Config("2", "0||OPGAM:0||MAINM:0||BETLV:0||INGAM:0||GAMOV:0",
			"1|PR_IMG0:" + url + "promo.png|PR_TXTH:Head|PR_TXTB:Body|PR_TXTD:Get|PR_TXTN:No|PR_LNKA:com.example.game");
	}

	[Fact]
	public void PromoFetchesItsPictureShowsItsTextsAndCountsUpToFive()
	{
		Fresh();
		config = PromoConfig();
		Start();
		// The bytes come back unchanged because Texture2D keeps them, and promopic.png lands in
		// the working directory.
		Assert.Equal(picture, ((Texture2D)GameObject.Find("AdC_Panel-Promo/Offset/Image/Texture").GetComponent<UITexture>().mainTexture).EncodeToPNG());
		Assert.Equal(picture, File.ReadAllBytes("promopic.png"));
		Assert.Equal(5, PlayerPrefs.GetInt("ppb"));
		Assert.Equal("Head", GameObject.Find("Label-Header").GetComponent<UILabel>().text);
		Assert.Equal("No", GameObject.Find("AdC_Panel-Promo/Offset/Buttons/Button-NoThanks/Label").GetComponent<UILabel>().text);
		Assert.Equal(0, GameObject.Find("AdC_Panel-Promo").transform.localPosition.y);
		Assert.Equal(new[] { "promoShown True" }, game.told);

		// The scene is cleared but PlayerPrefs is kept; pictureFetches stays at 1 and the panel
		// still shows with picture null, so the second start does not use the picture from the
		// server.
		picture = null;
		GameObject.scene.Clear();
		Start();
		Assert.Equal(1, pictureFetches);
		Assert.Equal(2, PlayerPrefs.GetInt("adMyPromoDisplayedNumTimes"));
		Assert.Equal(0, GameObject.Find("AdC_Panel-Promo").transform.localPosition.y);

		foreach (string key in new[] { "ppb", "adMyPromoDisplayedNumTimes" })
		{
			// With ppb at 4 or the display count at 5, the panel is parked at y -5000 and the game
			// is told nothing.
			PlayerPrefs.SetInt(key, key == "ppb" ? 4 : 5);
			GameObject.scene.Clear();
			Start();
			Assert.Equal(-5000, GameObject.Find("AdC_Panel-Promo").transform.localPosition.y);
			Assert.Empty(game.told);
			picture = new byte[] { 1 };
		}
	}

	[Fact]
	public void DismissPromoHidesItAndDownloadOpensTheStorePage()
	{
		Fresh();
		config = PromoConfig();
		Start();
		Do("send dismissPromo Button-NoThanks");
		Assert.False(Shows("AdC_Panel-Promo"));
		Assert.Equal(new[] { "promoShown True", "promoShown False" }, game.told);
		Assert.DoesNotContain("showWebView", log.ToString());
		Start();
		Do("send dismissPromo Button-Download");
		Assert.Contains("EtceteraAndroid.showWebView(http://play.google.com/store/apps/details?id=com.example.game)", log.ToString());
	}

	[Fact]
	public void DisablingAdsIsSavedForTheNextStart()
	{
		Fresh();
		Start();
		Do("send disableAds");
		Assert.False(controller.masterEnable);
		Assert.Contains("mEnable_AdC=2", File.ReadAllText("PlayerPrefs.txt"));
		Fresh();
		// setMasterEnableFalse is static and is called before Start, so the new scene starts with
		// ads off.
		AdController.setMasterEnableFalse();
		Start();
		Assert.False(controller.masterEnable);
	}

	[Fact]
	public void DebugModeWritesToLabelDebug()
	{
		Fresh();
		Start();
		Do("send showAdMainMenu");
		Assert.Equal("", GameObject.Find("LabelDebug").GetComponent<UILabel>().text);
		Fresh();
		// The game name "AdController" makes the scene write its debug lines to LabelDebug.
		Start(true, "AdController");
		Do("send showAdMainMenu");
		Assert.Contains("AdController: gameName = 'AdController'\n", GameObject.Find("LabelDebug").GetComponent<UILabel>().text);
		Assert.Contains("showAd Network=MainMenu\n", GameObject.Find("LabelDebug").GetComponent<UILabel>().text);
	}

	[Fact]
	public void GuiQuitAppQuits()
	{
		Fresh();
		Start();
		Do("send guiQuitApp");
		Assert.True(Application.hasQuit);
	}
}
