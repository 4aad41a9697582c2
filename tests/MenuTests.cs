/*
 * Checks the menu scene's script against seeded saved progress. Each test seeds the saved keys,
 * builds the menu and runs a frame. It then drives taps, finger presses, keys and messages at the
 * menu object. It asserts which objects exist, their tags and positions, and the level or scene
 * that gets loaded.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
	/// <summary>
	/// Screen.height is set after Fresh, which resets it to 768, and before the menu is built, so
	/// the menu's layout sees the test's height.
	/// </summary>
	void Start(string saved = "", int screenHeight = 768)
	{
		Fresh(saved);
		Screen.height = screenHeight;
		// Do sends every command to this object, so it must be set before any Do.
		target = Scenes.Menu();
		Scenes.Frame(false);
	}

	[Fact]
	public void StartHidesExitShowsTheNewBadgeAndClampsTheSavedLevel()
	{
		// The badge shows from Level=14 up, including 20 and 25, or when Prison=1.
		// PrisonIsNotNew=1 hides it even at 20.
		foreach (var (saved, badge) in new[] { ("Level=14", true), ("Level=20", true), ("Prison=1", true), ("Level=13", false), ("Level=20 PrisonIsNotNew=1", false), ("Level=25", true) })
		{
			Start(saved);
			Assert.False(Shows("ExitButton"));
			Assert.Equal(badge, Shows("NewCornerPrison1"));
		}
		// A saved Level of 0 still leaves slot 1 tappable, so the level is raised to at least 1.
		Start("Level=0");
		Do("tap SelectLevelButton", "tap MensionButton");
		Assert.Equal("Button", GameObject.Find("Level1").tag);
		Assert.Equal("Untagged", GameObject.Find("Level2").tag);
	}

	[Fact]
	public void EscapeQuitsOnlyFromTheMainMenu()
	{
		Start();
		Do("tap SelectLevelButton", "key escape");
		Assert.False(Application.hasQuit);
		// After the MMenu message the main menu is showing again, so the same key now quits.
		Do("send MMenu", "key escape");
		Assert.True(Application.hasQuit);
	}

	[Fact]
	public void PlayLoadsTheSavedLevelTheTutorialOrPrison()
	{
		// An empty save plays level 1. Either prison key loads the scene by name, so loadedLevel
		// keeps Fresh's -1.
		foreach (var (saved, level, scene) in new[] { ("Level=7", 7, ""), ("", 1, ""), ("Level=7 Prison=1", -1, "Prison"), ("PrisonIsNotNew=1", -1, "Prison") })
		{
			Start(saved);
			Do("tap PlayButton");
			Assert.True(Shows("Loadingplane"));
			Assert.False(Shows("MainMenu"));
			Assert.Equal(level, Application.loadedLevel);
			Assert.Equal(scene, Application.loadedLevelName);
		}
	}

	[Fact]
	public void ThemeMenuLocksHorrorAndPrisonByProgress()
	{
		// Horror opens at Level 14 and Prison at 20. Prison=1 opens Prison at any level, and
		// PrisonIsNotNew=1 then hides its corner badge.
		foreach (var (saved, shown) in new[] {
			("Level=13", "HorrorUnActiveButton PrisonUnActiveButton"),
			("Level=14", "HorrorButton PrisonUnActiveButton"),
			("Level=20", "HorrorButton PrisonButton NewCornerPrison"),
			("Level=3 Prison=1 PrisonIsNotNew=1", "HorrorUnActiveButton PrisonButton") })
		{
			Start(saved);
			Do("tap SelectLevelButton");
			Assert.False(Shows("MainMenu"));
			foreach (string name in new[] { "HorrorButton", "HorrorUnActiveButton", "PrisonButton", "PrisonUnActiveButton", "NewCornerPrison" })
				Assert.Equal(shown.Split(' ').Contains(name), Shows(name));
		}
	}

	[Fact]
	public void MansionGridOpensSlotsBelowTheSavedLevelAndLoadsIndexPlusTwo()
	{
		// The taller 1536 screen lets 12 slots show. With Level=5, slots 1 to 4 are tagged Button.
		Start("Level=5", 1536);
		Do("tap SelectLevelButton", "tap MensionButton");
		Assert.True(Shows("Level12"));
		Assert.False(Shows("Level13"));
		for (int i = 1; i <= 12; i++)
			Assert.Equal(i <= 4 ? "Button" : "Untagged", GameObject.Find("Level" + i).tag);
		Assert.Equal("3", GameObject.Find("Level3").transform.FindChild("Text").GetComponent<TextMesh>().text);
		Transform first = GameObject.Find("Level1").transform, sixth = GameObject.Find("Level6").transform;
		Assert.Equal(-384, first.position.x);
		Assert.Equal(first.position.x, sixth.position.x);
		// Slot 6 starts a new row under slot 1, 128 + (1536 − 640) / 6 ≈ 277.333 lower, checked to
		// 3 places.
		Assert.Equal(first.position.y - 128 - (1536 - 640) / 6f, sixth.position.y, 3);
		Assert.Equal(2, first.localScale.x);
		Do("tap Level5");
		// Slot 5 is locked, so tapping it loads nothing and loadedLevel stays -1.
		Assert.Equal(-1, Application.loadedLevel);
		Do("tap Level3");
		Assert.Equal(4, Application.loadedLevel);

		// With BreackLevels=1, slot 3 is locked though Level=10 would open it, while slot 4 stays
		// open.
		Start("Level=10 BreackLevels=1");
		Do("tap SelectLevelButton", "tap MensionButton");
		Assert.Equal("Untagged", GameObject.Find("Level3").tag);
		Assert.Equal("Button", GameObject.Find("Level4").tag);
	}

	[Fact]
	public void HorrorGridRebasesProgressAndLoadsIndexPlusFourteen()
	{
		Start("Level=16 OpenedLevel=18");
		Do("tap SelectLevelButton", "tap HorrorButton");
		Assert.True(Shows("Level7"));
		Assert.False(Shows("Level8"));
		for (int i = 1; i <= 7; i++)
			Assert.Equal(i < 4 || i == 6 ? "Button" : "Untagged", GameObject.Find("Level" + i).tag);
		// Slots 1 to 3 and slot 6 are open. Slot 6 (zero-based index 5) loads 5 + 14 = 19.
		Do("tap Level6");
		Assert.Equal(19, Application.loadedLevel);
	}

	[Fact]
	public void FingerDownHighlightsButtonsAndFingerUpHidesBoth()
	{
		Start("Level=5");
		StartGame game = target.GetComponent<StartGame>();
		Do("down PlayButton");
		Assert.True(game.ActiveMenuButton.renderer.enabled);
		Assert.Equal("(0, 150, -2)", game.ActiveMenuButton.position.ToString());
		Do("up", "tap SelectLevelButton", "tap MensionButton", "down Level2");
		Assert.False(game.ActiveMenuButton.renderer.enabled);
		Assert.True(game.ActiveButton.renderer.enabled);
		// The highlight sits 2 units nearer along -z than the pressed slot.
		Assert.Equal(GameObject.Find("Level2").transform.position - Vector3.forward * 2, game.ActiveButton.position);
		Do("up");
		Assert.False(game.ActiveButton.renderer.enabled);
	}

	[Fact]
	public void MMenuReturnsToTheMainMenuAndChecksTheBadgeAgain()
	{
		Start("Level=14");
		Do("tap SelectLevelButton", "tap MensionButton");
		// The flag is set while the grid is showing, so the badge check must run again on MMenu.
		PlayerPrefs.SetInt("PrisonIsNotNew", 1);
		Do("send MMenu");
		Assert.True(Shows("PlayButton"));
		Assert.False(Shows("Level1"));
		Assert.False(Shows("LevelSelectFon"));
		Assert.False(Shows("NewCornerPrison1"));
	}

	[Fact]
	public void BackTutorialPrisonAndMoreGames()
	{
		Start("Level=20");
		Do("tap Tutorial");
		Assert.Equal(1, Application.loadedLevel);
		Do("tap MoreGames");
		// The MoreGames call is read from the console output that the base class captures.
		Assert.Contains("Chartboost.showMoreApps()", log.ToString());
		Do("tap SelectLevelButton", "tap MensionButton", "tap Back");
		Assert.Equal(0, Application.loadedLevel);
		Start("Level=20");
		Do("tap SelectLevelButton", "tap PrisonButton");
		Assert.Equal("Prison", Application.loadedLevelName);
		Assert.True(Shows("Loadingplane"));
		Assert.False(Shows("ThemeSelectMenu"));
	}

	[Fact]
	public void UIElementsAnchorToScreenEdgesByHalfSizeAndPadding()
	{
		Start();
		Assert.Equal("(472, 344, 0)", target.GetComponent<StartGame>().ExitButton.transform.position.ToString());
		Do("tap SelectLevelButton", "tap MensionButton");
		Assert.Equal("(-492, -369, 0)", GameObject.Find("Back").transform.position.ToString());
		foreach (UI_Element._Anchor anchor in Enum.GetValues(typeof(UI_Element._Anchor)))
		{
			GameObject g = new GameObject();
			g.transform.localPosition = new Vector3(1, 2, 3);
			g.transform.localScale = new Vector3(4, 1, 2);
			UI_Element element = g.AddComponent<UI_Element>();
			element.Anchor = anchor;
			element.Padding = new UI_Element._Padding { Top = 1, Right = 2, Bottom = 3, Left = 4 };
			g.SendMessage("Start");
			string name = anchor.ToString();
			// A 4×1×2 scale gives half sizes of 20 on x and 10 from z. Right is 512 − 20 − 2 = 490
			// and top is 384 − 10 − 1 = 373. Other axes keep local 1 and 2.
			Assert.Equal(name.Contains("Right") ? 490 : name.Contains("Left") ? -488 : 1, g.transform.position.x);
			Assert.Equal(name.Contains("Top") ? 373 : name.Contains("Bottom") ? -371 : 2, g.transform.position.y);
		}
	}
}
