/*
 * Runs the main menu scene. Start reads saved progress from PlayerPrefs, clamps the last reached
 * level into 2..20 and works out grid spacing from GUISettings.MyScreen. Touch events from the
 * gesture system highlight pressed buttons, and taps are routed by tag or object name. Choosing a
 * theme sets Horror and LastOpenedLevel before LevelSelect builds a grid of level buttons under
 * the shared Levels object. A tapped level button is mapped through LevList to a scene index and
 * loaded by loadGameLevel.
 */
using UnityEngine;
using System.Collections.Generic;
        
public class StartGame : MonoBehaviour {
	public Transform LevelButtonPrefab;
	public Transform LockLevelButtonPrefab;
	public Transform ActiveButton;
	public Transform ActiveMenuButton;
	public GameObject LevelSelectFon;
	public GameObject MainMenu;
	public GameObject ThemeSelectMenu;
	public GameObject HorrorActiveButton;
	public GameObject HorrorUnActiveButton;
	public GameObject PrisonActiveButton;
	public GameObject PrisonUnActiveButton;
	public Transform Loadingplane;
	public GameObject NewCornerPrison;
	public GameObject NewCornerPrison1;
	/// <summary>
	/// The saved "Level" value, clamped to 2..20 in Start; it unlocks themes and is the scene that
	/// Play loads.
	/// </summary>
	int LastLevel;
	/// <summary>
	/// Set from LastLevel before each LevelSelect call; grid index i is unlocked while i &lt;
	/// LastOpenedLevel - 1.
	/// </summary>
	int LastOpenedLevel;
	int Level;
	/// <summary>
	/// Holds "OpenedLevel", or 0 when that key is absent, which leaves every locked Horror button
	/// locked.
	/// </summary>
	int BonusLevel;
	public GameObject ExitButton;
	float ButtonHeight = 128;
	float ButtonWidth = 128;
	/// <summary>
	/// Horizontal gap when five buttons and six equal gaps share the width; for a width of 1024
	/// this is (1024 - 640) / 6 = 64.
	/// </summary>
	float Delta_X;
	float Delta_Y;
	float ScreenWidth;
	float ScreenHeight;
	int Rows;
	int Columns;
	bool Horror=false;
	static Dictionary<string, int> n;
	/// <summary>
	/// Maps a button name to its grid index; the indexer overwrites an existing name instead of
	/// throwing on a duplicate.
	/// </summary>
	Dictionary<string, int> LevList = new Dictionary<string, int>();
	bool BreackLevels = false;
	
	Transform[] Buttons;
	
	/// <summary>
	/// An empty parent created in Start, so the whole grid shows or hides with one SetActive call.
	/// </summary>
	GameObject Levels;

	void Start()
	{
		ExitButton.SetActive(false);

		// Only the presence of the key matters, not its value; when it is set, LevelSelect shows
		// index 2 locked.
		if (PlayerPrefs.HasKey ("BreackLevels"))
			BreackLevels = true;

		LastLevel = PlayerPrefs.GetInt ("Level");
		print ("LastLevel " + LastLevel);

		PlayerPrefs.DeleteKey ("BL");

		if (PlayerPrefs.HasKey ("OpenedLevel"))
			BonusLevel = PlayerPrefs.GetInt ("OpenedLevel");
		else BonusLevel = 0;
				
		// A missing "Level" key reads as 0 and becomes 2; a saved 25 becomes 20.
		if (LastLevel < 2)
			LastLevel = 2;
		else 
			if (LastLevel > 20)
				LastLevel = 20;

		Buttons = new Transform[20];
		Levels = new GameObject ();
		ScreenWidth = GUISettings.MyScreen.x;
		ScreenHeight = GUISettings.MyScreen.y;

		Delta_X = (ScreenWidth - ButtonWidth * 5) / 6;		
		Delta_Y = (ScreenHeight - ButtonHeight * 5) / 6;

		// The prison badge shows when the "Prison" key exists or LastLevel is 20 or 14, unless
		// "PrisonIsNotNew" is already saved.
		if ((PlayerPrefs.HasKey ("Prison") || LastLevel == 20 || LastLevel == 14) && !PlayerPrefs.HasKey ("PrisonIsNotNew"))
			NewCornerPrison1.gameObject.SetActive (true);
		else NewCornerPrison1.gameObject.SetActive (false);
	}

	void Update()
	{
		if (MainMenu.activeSelf && Input.GetKey (KeyCode.Escape))
						Application.Quit ();
	}

	void MMenu()
	{
		MainMenu.SetActive (true);
		Levels.SetActive (false);
		LevelSelectFon.SetActive (false);
		
		if ((PlayerPrefs.HasKey ("Prison") || LastLevel == 20 || LastLevel == 14) && !PlayerPrefs.HasKey ("PrisonIsNotNew"))
			NewCornerPrison1.gameObject.SetActive (true);
		else NewCornerPrison1.gameObject.SetActive (false);


		// DontRequireReceiver means no error is raised if the found object has no showHideSocial
		// method.
		GameObject.Find ("tsFacebook").SendMessage ("showHideSocial", true, SendMessageOptions.DontRequireReceiver);
	}

	void LevelSelect(int levelCount)
	{
		ThemeSelectMenu.SetActive (false);
		LevelSelectFon.SetActive (true);
		Levels.SetActive (false);
		GameObject.Find ("tsFacebook").SendMessage ("showHideSocial", false, SendMessageOptions.DontRequireReceiver);

		// Columns and Rows carry across iterations and must start at 0; they are reset only at the
		// end of this method.
		for (int i=0;i<levelCount;i++)
		{

				// Five buttons fill each row. At i = 5, Columns reaches 6, so Rows becomes 1 and
				// Columns 1, and the sixth button starts the second row.
				Columns ++;
				if (Columns > 5)
				{
					Rows ++;
					Columns = 1;
				}
		
			// Mansion button i loads scene i + 2 and Horror button i loads i + 14, so either way a
			// button is open only when its scene is at or below LastLevel. For example, LastLevel
			// 5 opens Mansion indexes 0..3.
			if (i < (LastOpenedLevel - 1))
				{
				if (!BreackLevels)
				{
				Buttons[i]=(Transform)Instantiate(LevelButtonPrefab, Vector3.zero, Quaternion.identity);
				Buttons[i].FindChild("Text").GetComponent<TextMesh>().text = (i+1).ToString();
				}
				else {
					if (BreackLevels && i==2)
						Buttons[i]=(Transform)Instantiate(LockLevelButtonPrefab, Vector3.zero, Quaternion.identity);
					else
				{
					Buttons[i]=(Transform)Instantiate(LevelButtonPrefab, Vector3.zero, Quaternion.identity);
					Buttons[i].FindChild("Text").GetComponent<TextMesh>().text = (i+1).ToString();

				}
						}
				}				
			else {
				print(BonusLevel);
				if (BonusLevel == 0)
					Buttons[i]=(Transform)Instantiate(LockLevelButtonPrefab, Vector3.zero, Quaternion.identity);
				else
				if (BonusLevel - 13 == i && Horror)
				{								
				Buttons[i]=(Transform)Instantiate(LevelButtonPrefab, Vector3.zero, Quaternion.identity);
				Buttons[i].FindChild("Text").GetComponent<TextMesh>().text = (i+1).ToString();
				}	
				else  Buttons[i]=(Transform)Instantiate(LockLevelButtonPrefab, Vector3.zero, Quaternion.identity);
			}

			Buttons[i].eulerAngles += new Vector3(0,180,0);
			// OnTap looks up this name in LevList.
			Buttons[i].name = "Level" + (i+1);
			// The button scale follows screen height relative to a 768 reference, so on a
			// 1536-high screen the scale is 2.
			float scale = GUISettings.MyScreen.y / 768;
			Buttons[i].localScale = new Vector3(scale,scale,scale);
			// With Columns = 1, the left edge of the button sits Delta_X from the left edge of a
			// centred screen; each further column adds Delta_X + ButtonWidth.
			Buttons[i].position = new Vector3(Columns * Delta_X + (Columns - 1) * ButtonWidth- ScreenWidth/2 + ButtonWidth/2,
			                                  ScreenHeight/2 - ButtonHeight/2 - Delta_Y * (Rows + 1) - Rows * ButtonHeight - 125,
			                                  10);
			Buttons[i].parent = Levels.transform;
			LevList[Buttons[i].name] = i;
			
		}
		
		Levels.SetActive (true);

		MainMenu.SetActive(false);
		Columns=0;
		Rows=0;
	}

	void ThemeSelect()
	{
		ThemeSelectMenu.SetActive(true);
		// Horror opens at LastLevel 14 or more; Prison opens through its key or LastLevel 20.
		if (LastLevel < 14)
		{
			HorrorActiveButton.SetActive(false);
			HorrorUnActiveButton.SetActive(true);
		}
		else
		{
			HorrorActiveButton.SetActive(true);
			HorrorUnActiveButton.SetActive(false);
		}
		
		if (PlayerPrefs.HasKey ("Prison") || LastLevel == 20) {
			PrisonActiveButton.SetActive(true);
			PrisonUnActiveButton.SetActive(false);
			if (!PlayerPrefs.HasKey ("PrisonIsNotNew"))
				NewCornerPrison.SetActive (true);
			else
				NewCornerPrison.SetActive (false);
				}
		else {
			PrisonActiveButton.SetActive(false);
			PrisonUnActiveButton.SetActive(true);
		}
		
		MainMenu.SetActive(false);
	}
	
	void OnFingerDown(FingerDownEvent e)
	{
		if (e.Selection != null)
		{
		if (e.Selection.transform.tag == "Button")
			{
				ActiveButton.position = e.Selection.transform.position;
				// The highlight is placed at the pressed object and shifted 2 units along negative
				// z.
				ActiveButton.position -= Vector3 .forward*2;
				ActiveButton.renderer.enabled = true;
			}
			else
				if (e.Selection.transform.tag == "MainButton")
				{
				ActiveMenuButton.position = e.Selection.transform.position;
				ActiveMenuButton.position -= Vector3 .forward*2;
				ActiveMenuButton.renderer.enabled = true;
				}
		}
	}
	
	void OnFingerUp(FingerUpEvent e)
	{
		// Lifting any finger hides both highlights, whatever was pressed.
		ActiveButton.renderer.enabled = false;
		ActiveMenuButton.renderer.enabled = false;
	}
	
	void OnTap(TapGesture gesture)
	{
		if (gesture.Selection != null)
		{
			print(gesture.Selection.name);

		if (gesture.Selection.tag =="Button")
			{
			if (!Horror)
				Level = LevList[gesture.Selection.name] + 2;
			else Level = LevList[gesture.Selection.name] + 14;
			loadGameLevel(Level);
			}
		else 
				switch (gesture.Selection.name)
				{				
				case "SelectLevelButton":
				ThemeSelect();
				break;
				case "PlayButton": 
					MainMenu.SetActive(false);
					Loadingplane.gameObject.SetActive(true);
				// LastLevel or the tutorial is loaded only while neither prison key exists;
				// otherwise Play goes straight to the Prison scene.
				if (!PlayerPrefs.HasKey ("PrisonIsNotNew") && !PlayerPrefs.HasKey ("Prison"))	
				{
					if (PlayerPrefs.HasKey("Level"))
					loadGameLevel(LastLevel);
						else loadGameLevel(1);
					}
				else {
				Application.LoadLevel ("Prison");
				}
				break;
				case "Back":
				loadGameLevel(0);
				break;
				case "Tutorial":
				loadGameLevel(1);
				break;
				case "MoreGames":
					Chartboost.showMoreApps();
					break;
				case "MensionButton":
				Horror = false;
				LastOpenedLevel = LastLevel;
				LevelSelect(12);
				break;
				case "HorrorButton":
				Horror = true;
				LastOpenedLevel = LastLevel - 12;

				LevelSelect(7);
				break;
				case "PrisonButton":
					ThemeSelectMenu.SetActive(false);
					Loadingplane.gameObject.SetActive(true);
				Application.LoadLevel("Prison");
				break;
				case "ExitButton":
				Application.Quit();
				break;
				}
		}
	}
	
	/// <summary>
	/// Requests the scene by build index, then hides the social panel and shows the hints helper.
	/// </summary>
	void loadGameLevel (int lvl)
	{
		Application.LoadLevel(lvl);
		GameObject.Find ("tsFacebook").SendMessage ("showHideSocial", false, SendMessageOptions.DontRequireReceiver);
		GameObject.Find ("Hints").SendMessage ("showHideHelper", true, SendMessageOptions.DontRequireReceiver);

	}
	
}
