using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the scripts in the example's scenes, on a fresh engine state and saved progress of the test's own.
public abstract class SceneTest
{
	protected StringWriter log = new StringWriter();
	protected GameObject target;

	protected SceneTest() { Console.SetOut(log); }

	// Empties the scene and the saved progress, then saves each "key=int" pair given.
	protected void Fresh(string saved = "")
	{
		GameObject.scene.Clear();
		Input.held.Clear();
		Screen.width = 1024;
		Screen.height = 768;
		Application.hasQuit = false;
		Application.loadedLevel = -1;
		Application.loadedLevelName = "";
		AdController.chartBoostReady = AdController.appLovinReady = false;
		PlayerPrefs.DeleteAll();
		foreach (string pair in saved.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			PlayerPrefs.SetInt(pair.Split('=')[0], int.Parse(pair.Split('=')[1]));
	}

	protected void Do(params string[] commands)
	{
		foreach (string command in commands)
			Scenes.Command(target, command);
	}

	protected static bool Shows(string name) { return GameObject.Find(name) != null; }
}
