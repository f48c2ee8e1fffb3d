// The start: does the Unity engine's part for the game. Builds the scene, runs about 30 frames a
// second with the real time since the last as the step, takes one typed command from standard input
// between frames and prints the screen's text whenever it changes. End of input or quit ends it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

XandOScene scene = XandOScene.Build();
ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
new Thread(() => {
	string line;
	while ((line = Console.ReadLine()) != null) {
		commands.Enqueue(line.Trim());
	}
	commands.Enqueue("quit");
}) { IsBackground = true }.Start();

Stopwatch clock = Stopwatch.StartNew();
string shown = null;
while (true) {
	string command;
	if (commands.TryDequeue(out command) && command.Length > 0) {
		if (command == "quit") {
			break;
		}
		try {
			string answer = scene.Command(command);
			if (answer != null) {
				Console.WriteLine(answer);
			}
		}
		catch (Exception e) {
			Console.Error.WriteLine(e);
		}
	}
	Engine.Frame((float)clock.Elapsed.TotalSeconds);
	clock.Restart();
	string screen = scene.Screen();
	if (screen != shown) {
		Console.Write(screen + "----\n");
		shown = screen;
	}
	Thread.Sleep(33);
}
