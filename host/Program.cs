// The start: plays Unity's part for the game's scripts. It builds the scene that is asked for, runs the
// frames on a clock and reads the player's taps and typing as commands on standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : "S00Top";
		Scenes.Setup();
		Debug.Log("Host started; type 'help' for the commands.");
		Scenes.Start(scene);

		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		// Frames run on the clock while the player thinks; a command runs, then one frame.
		while (!Runtime.QuitRequested)
		{
			if (lines.TryTake(out var command, 16))
			{
				if (!Commands.Execute(command)) break;
				Runtime.Frame();
			}
			else if (lines.IsCompleted) break;
			else Runtime.Frame();
		}
		return 0;
	}
}
