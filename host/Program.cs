// The start: plays Unity's part for the game. Usage: Host [COMMAND_FILE] [--data DIR] [--fast] [--intro (new players start with the intro combat tutorial)]
// Commands (one a line, # comments): touch [FINGERS], click NAME (or its text), send NAME METHOD [ARG], key NAME, wait SECONDS,
// tap X Z (a finger on grid tile X Z), drag X1 Z1 X2 Z2 ..., screen, offline, online, quit.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string file = null, data = null;
		bool fast = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--fast")
			{
				fast = true;
			}
			else if (args[i] == "--intro")
			{
				GameSparks.Core.GameServer.NewPlayersPlayIntro = true;
			}
			else if (args[i] == "--data" && i + 1 < args.Length)
			{
				data = args[++i];
			}
			else
			{
				file = args[i];
			}
		}
		Launcher.Boot(data, fast);

		// Lines come from a reader thread, so frames keep running while the player types.
		var lines = new BlockingCollection<string>();
		TextReader input = file != null ? new StreamReader(file) : Console.In;
		new Thread(() =>
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				lines.Add(line);
			}
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		while (!EngineHost.QuitRequested && !lines.IsCompleted)
		{
			if (lines.TryTake(out string line, fast ? 100 : 0))
			{
				if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
				{
					Console.WriteLine("> " + line.Trim());
				}
				Launcher.Execute(line);
			}
			else
			{
				Launcher.Frame();
			}
		}
		if (!EngineHost.QuitRequested)
		{
			EngineHost.Quit();
		}
		Launcher.Frame();
		return 0;
	}
}
