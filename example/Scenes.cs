// The engine's part, for the example and the tests: builds each scene as the game's scene holds it
// (objects, components, Inspector fields) and plays one command and its frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Sets the parent first and the local position after it, because the parent setter keeps the
	/// world position; the object then lands at (x, y) from its parent, or at the root when parent
	/// is null.
	/// </summary>
	static GameObject Make(string name, GameObject parent, float x = 0, float y = 0)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent == null ? null : parent.transform;
		g.transform.localPosition = new Vector3(x, y, 0);
		return g;
	}

	/// <summary>
	/// isPrefab makes activeInHierarchy false, so Find, Frame and Show skip the template; Clone
	/// does not copy the flag, so a clone made by Instantiate takes part in the scene.
	/// </summary>
	static GameObject Prefab(string name)
	{
		GameObject g = new GameObject(name);
		g.isPrefab = true;
		return g;
	}

	/// <summary>
	/// Its Renderer starts disabled, so Show leaves the object out until something turns enabled
	/// on.
	/// </summary>
	static Transform Highlight(string name)
	{
		GameObject g = new GameObject(name);
		g.AddComponent<Renderer>().enabled = false;
		return g.transform;
	}

	/// <summary>
	/// All four paddings get the same value, and OnFBX is true only for a positive width; Back,
	/// passed an empty size, gets false.
	/// </summary>
	static void Anchor(GameObject g, UI_Element._Anchor anchor, int padding, Vector2 size)
	{
		UI_Element element = g.AddComponent<UI_Element>();
		element.Anchor = anchor;
		element.Padding = new UI_Element._Padding { Top = padding, Right = padding, Bottom = padding, Left = padding };
		element.OnFBX = size.x > 0;
		element.Size = size;
	}

	// The menu scene; returns its script object, "Menu".
	public static GameObject Menu()
	{
		// Program and the tests send the touch and send commands to this object.
		GameObject menu = new GameObject("Menu");
		StartGame game = menu.AddComponent<StartGame>();
		GameObject button = Prefab("LevelButton");
		// The level-button prefab is tagged "Button" and carries a TextMesh child named "Text", so
		// clones made from it bring both along.
		button.tag = "Button";
		Make("Text", button).AddComponent<TextMesh>();
		game.LevelButtonPrefab = button.transform;
		game.LockLevelButtonPrefab = Prefab("LockLevelButton").transform;
		game.ActiveButton = Highlight("ActiveButton");
		game.ActiveMenuButton = Highlight("ActiveMenuButton");

		game.MainMenu = new GameObject("MainMenu");
		string[] buttons = { "PlayButton", "SelectLevelButton", "MoreGames", "Tutorial" };
		// The four main buttons stack at y = 150 - 100 * i, that is 150, 50, -50 and -150.
		for (int i = 0; i < buttons.Length; i++)
			Make(buttons[i], game.MainMenu, 0, 150 - 100 * i).tag = "MainButton";
		game.ExitButton = Make("ExitButton", game.MainMenu);
		Anchor(game.ExitButton, UI_Element._Anchor._Top_Right, 8, new Vector2(64, 64));
		game.NewCornerPrison1 = Make("NewCornerPrison1", game.MainMenu, 60, 50);

		game.ThemeSelectMenu = new GameObject("ThemeSelectMenu");
		Make("MensionButton", game.ThemeSelectMenu, -300, 0);
		game.HorrorActiveButton = Make("HorrorButton", game.ThemeSelectMenu);
		game.HorrorUnActiveButton = Make("HorrorUnActiveButton", game.ThemeSelectMenu);
		game.PrisonActiveButton = Make("PrisonButton", game.ThemeSelectMenu, 300, 0);
		game.PrisonUnActiveButton = Make("PrisonUnActiveButton", game.ThemeSelectMenu, 300, 0);
		game.NewCornerPrison = Make("NewCornerPrison", game.ThemeSelectMenu, 360, 50);
		// These start inactive, so Frame's first pass sends them no Start; each gets its Start in
		// the first frame it is active.
		game.NewCornerPrison.SetActive(false);
		game.ThemeSelectMenu.SetActive(false);

		game.LevelSelectFon = new GameObject("LevelSelectFon");
		GameObject back = Make("Back", game.LevelSelectFon);
		// Back starts at scale (2, 1, 1), which Show prints.
		back.transform.localScale = new Vector3(2, 1, 1);
		Anchor(back, UI_Element._Anchor._Bottom_Left, 10, new Vector2());
		game.LevelSelectFon.SetActive(false);
		game.Loadingplane = new GameObject("Loadingplane").transform;
		game.Loadingplane.gameObject.SetActive(false);
		// tsFacebook and Hints are bare objects with no components, so a SendMessage to them finds
		// no receiver.
		new GameObject("tsFacebook");
		new GameObject("Hints");
		return menu;
	}

	// The ad scene; returns its script object, "AdController".
	public static GameObject Ads(string configFileUrl, string gameName)
	{
		GameObject ads = new GameObject("AdController");
		AdController controller = ads.AddComponent<AdController>();
		controller.gameName = gameName;
		controller.configFileUrl = configFileUrl;
		// One "Game" object takes both the ad-done and the promo messages; its GameSide records
		// each of them in told.
		controller.adExitFuncTarget = controller.promoFuncTarget = new GameObject("Game");
		controller.adExitFuncTarget.AddComponent<GameSide>();
		controller.promoExtFunc = "promoShown";
		// Each network object records the messages it gets; only tsAppLovin is also put into a
		// controller field.
		foreach (string network in new[] { "tsChartBoost", "tsAppLovin", "tsRevMob", "tsAdMob" })
			new GameObject(network).AddComponent<AdNetworkStandIn>();
		controller.tsAppLovin = GameObject.Find("tsAppLovin");

		// The promo panel is built as AdC_Panel-Promo/Offset/..., the paths the tests look up;
		// both button labels are named "Label", so only a path tells them apart.
		GameObject offset = Make("Offset", new GameObject("AdC_Panel-Promo"));
		Make("Label-Header", Make("Header", offset)).AddComponent<UILabel>();
		Make("Label-Description", Make("Description", offset)).AddComponent<UILabel>();
		GameObject buttons = Make("Buttons", offset);
		Make("Label", Make("Button-Download", buttons)).AddComponent<UILabel>();
		Make("Label", Make("Button-NoThanks", buttons)).AddComponent<UILabel>();
		Make("Texture", Make("Image", offset)).AddComponent<UITexture>();
		new GameObject("LabelDebug").AddComponent<UILabel>();
		return ads;
	}

	/// <summary>
	/// Holds the objects that have already had Start; it is static, so it lasts across scenes and
	/// is never cleared here.
	/// </summary>
	static HashSet<GameObject> started = new HashSet<GameObject>();

	// Start to each active object not yet started, as the engine does once the scene is built and
	// when an object first shows; then, in a frame, Update to every active object.
	public static void Frame(bool update = true)
	{
		// ToArray takes a snapshot, because Start may add objects to the scene list while it is
		// read. activeInHierarchy is tested before started.Add, so an inactive object is not
		// recorded and still gets Start later.
		foreach (GameObject g in GameObject.scene.Where(g => g.activeInHierarchy && started.Add(g)).ToArray())
			g.SendMessage("Start", null, SendMessageOptions.DontRequireReceiver);
		if (!update)
			return;
		// This runs after the Start pass of the same call, so an object shown by the last command
		// gets Start before its first Update.
		foreach (GameObject g in GameObject.scene.Where(g => g.activeInHierarchy).ToArray())
			g.SendMessage("Update", null, SendMessageOptions.DontRequireReceiver);
	}

	// One command of the example (see README), then one frame.
	public static void Command(GameObject target, string line)
	{
		// The line splits into at most three words, so for "send dismissPromo Button-NoThanks"
		// word[2] is "Button-NoThanks" and any later spaces stay in it; a command without a second
		// word throws, and Program's loop logs that.
		string[] word = line.Trim().Split(new[] { ' ' }, 3);
		SendMessageOptions options = SendMessageOptions.DontRequireReceiver;
		switch (word[0])
		{
			case "tap":
			case "down":
				// An unknown or inactive name gives null, and the events then carry a null
				// Selection.
				GameObject selection = GameObject.Find(word[1]);
				// tap sends OnFingerDown, OnFingerUp and OnTap in that order; down stops after the
				// first, and up sends its event with no selection.
				target.SendMessage("OnFingerDown", new FingerDownEvent { Selection = selection }, options);
				if (word[0] == "down")
					break;
				target.SendMessage("OnFingerUp", new FingerUpEvent { Selection = selection }, options);
				target.SendMessage("OnTap", new TapGesture { Selection = selection }, options);
				break;
			case "up":
				target.SendMessage("OnFingerUp", new FingerUpEvent(), options);
				break;
			case "key":
				// The key name is parsed ignoring case, so "key escape" works; the key stays held
				// for this one frame only.
				Input.held.Add((KeyCode)Enum.Parse(typeof(KeyCode), word[1], true));
				break;
			case "send":
				// This uses the default RequireReceiver, so a method that no behaviour has logs an
				// error instead of passing silently.
				target.SendMessage(word[1], word.Length > 2 ? Argument(word[2]) : null);
				break;
			case "wait":
				// The invariant culture lets "2.5" parse on any locale; the clock moves on first,
				// and the frame that follows lets Update see the new time.
				Time.Advance(float.Parse(word[1], CultureInfo.InvariantCulture));
				break;
			case "show":
				Show();
				break;
			default:
				// An unknown command returns here, so no frame runs for it.
				Debug.Log("unknown command: " + line);
				return;
		}
		// Every known command, show included, ends with one frame and then releases the held keys.
		Frame();
		Input.held.Clear();
	}

	// The active object of that name, else an int, else the text.
	static object Argument(string text)
	{
		int number;
		// A name is tried first, so an active object named "5" beats the number; otherwise "5"
		// gives the int 5 and "ok" stays text.
		return (object)GameObject.Find(text) ?? (int.TryParse(text, out number) ? (object)number : text);
	}

	// What a player sees: each active object, with a renderer on where it has one.
	static void Show()
	{
		// An object without a Renderer counts as seen; one with a Renderer is seen only while it
		// is enabled.
		foreach (GameObject g in GameObject.scene.Where(g => g.activeInHierarchy && (g.GetComponent<Renderer>() == null || g.GetComponent<Renderer>().enabled)))
		{
			TextMesh mesh = g.GetComponent<TextMesh>();
			UILabel label = g.GetComponent<UILabel>();
			// A TextMesh wins over a UILabel; label text is trimmed and its newlines print as " /
			// ", so "Head\nBody" shows as "Head / Body".
			string text = mesh != null ? mesh.text : label != null ? label.text.Trim().Replace("\n", " / ") : "";
			Console.WriteLine(g.name + " at " + g.transform.position + " scale " + g.transform.localScale + (text == "" ? "" : " \"" + text + "\""));
		}
	}
}
