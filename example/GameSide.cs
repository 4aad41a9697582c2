using System.Collections.Generic;
using UnityEngine;

// The game's side of the ad scene: prints what AdController tells it.
public class GameSide : MonoBehaviour
{
	public List<string> told = new List<string>();

	void adDoneFunction(string placement) { Tell("adDoneFunction " + placement); }
	void promoShown(bool show) { Tell("promoShown " + show); }

	void Tell(string what)
	{
		told.Add(what);
		Debug.Log("game told: " + what);
	}
}
