// The example: plays the engine's part for one scene, reading commands from standard input (see README).
using System;
using UnityEngine;

GameObject target;
if (args.Length == 1 && args[0] == "menu")
	target = Scenes.Menu();
else if (args.Length == 3 && args[0] == "ads")
{
	AdController.chartBoostReady = AdController.appLovinReady = true;
	target = Scenes.Ads(args[1], args[2]);
}
else
{
	Console.Error.WriteLine("usage: example menu | example ads URL GAMENAME");
	return 2;
}

Scenes.Frame(false);
string line;
while (!Application.hasQuit && (line = Console.ReadLine()) != null)
{
	try
	{
		Scenes.Command(target, line);
	}
	catch (Exception e)
	{
		Debug.LogError(e.GetBaseException().Message);
	}
}
return 0;
