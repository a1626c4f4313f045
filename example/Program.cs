/*
 * Reads the --test-build and --data options, boots the host, then passes each input line to
 * Host.Command until a quit, a quit request from the engine, or end of input. Redirected input is
 * echoed.
 */
using System;
using UnityEngine;

static class Program {
	static void Main(string[] args) {
		bool test = false;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--test-build")
				test = true;
			else if (args[i] == "--data" && i + 1 < args.Length)
				Application.SetDataPath(args[++i]);
		}
		Host.Boot(test);
		string line;
		while (!Host.Quit && !EngineLoop.QuitRequested && (line = Console.ReadLine()) != null) {
			if (Console.IsInputRedirected)
				Console.WriteLine("> " + line);
			Host.Command(line);
		}
	}
}
