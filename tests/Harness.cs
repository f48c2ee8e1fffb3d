// Runs the game as the start does: a player is the start's own process, with its screen read from
// its output, or the start's scene built in this process and run frame by frame. The server
// stand-in runs in this process on a free port.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Harness {
	public static PhotonServer Server() {
		PhotonServer server = new PhotonServer(0);
		server.Start();
		return server;
	}

	//! @brief A client that speaks to the server directly, as another device would
	public static TcpClient Raw(PhotonServer server, params string[] message) {
		TcpClient client = new TcpClient("127.0.0.1", server.Port);
		PhotonWire.Write(client.GetStream(), message);
		return client;
	}

	public static void Until(Func<bool> done, string what, Func<string> screen) {
		Stopwatch clock = Stopwatch.StartNew();
		while (!done()) {
			Assert.True(clock.Elapsed.TotalSeconds < 20, "no " + what + " on the screen:\n" + screen());
			Thread.Sleep(10);
		}
	}
}

//! @brief A player's own process of the start
sealed class Player : IDisposable {
	private readonly Process process;
	private readonly StringBuilder block = new StringBuilder();
	private string screen = string.Empty;

	public Player(PhotonServer server, string facebookUser = null) {
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "XandO.dll")) {
			RedirectStandardInput = true,
			RedirectStandardOutput = true
		};
		start.Environment["PHOTON_SERVER"] = "127.0.0.1:" + server.Port;
		start.Environment["FACEBOOK_USER"] = facebookUser;
		process = Process.Start(start);
		process.OutputDataReceived += (sender, line) => {
			lock (block) {
				if (line.Data != "----") {
					block.AppendLine(line.Data);
					return;
				}
				screen = block.ToString();
				block.Clear();
			}
		};
		process.BeginOutputReadLine();
	}

	public string Screen {
		get { lock (block) { return screen; } }
	}

	public void Say(params string[] commands) {
		foreach (string command in commands) {
			process.StandardInput.WriteLine(command);
		}
	}

	public string WaitFor(params string[] texts) {
		Harness.Until(() => texts.All(Screen.Contains), string.Join(" and ", texts), () => Screen);
		return Screen;
	}

	//! @brief Types the name and continues to the lobby
	public Player Lobby(string name) {
		WaitFor("[Continue]");
		Say("type " + name, "click Continue");
		WaitFor("Hello " + name);
		return this;
	}

	public void Touch(params int[] cells) {
		Say(cells.Select(cell => "touch " + cell).ToArray());
	}

	public void Dispose() {
		process.Kill();
		process.WaitForExit();
	}
}

//! @brief The start's scene in this process, run frame by frame with short steps
sealed class Scene : IDisposable {
	public readonly XandOScene scene;

	public Scene(PhotonServer server) {
		Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + server.Port);
		Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
		scene = XandOScene.Build();
	}

	public string Screen {
		get { return scene.Screen(); }
	}

	public string Say(string command) {
		return scene.Command(command);
	}

	public void Until(Func<bool> done, string what) {
		Harness.Until(() => { Engine.Frame(0.02f); return done(); }, what, () => Screen);
	}

	public string WaitFor(params string[] texts) {
		Until(() => texts.All(Screen.Contains), string.Join(" and ", texts));
		return Screen;
	}

	//! @brief Runs frames for the given game time
	public string Run(float seconds) {
		for (float t = 0.0f; t < seconds; t += 0.02f) {
			Engine.Frame(0.02f);
		}
		return Screen;
	}

	//! @brief Runs frames for a while in real time, so that what the server answers comes in
	public void Settle() {
		for (int i = 0; i < 10; i++) {
			Thread.Sleep(30);
			Engine.Frame(0.02f);
		}
	}

	public Scene Lobby(string name) {
		WaitFor("[Continue]");
		Say("type " + name);
		Say("click Continue");
		WaitFor("Hello " + name);
		Settle();
		return this;
	}

	//! @brief Raises a game event to the whole room, as the other device's NetManager does
	public void Raise(common.enClientServerCommands command, string content = "") {
		Until(() => PhotonNetwork.RaiseEvent((byte)command, content, true, new RaiseEventOptions { Receivers = ReceiverGroup.All }), "room to raise " + command + " in");
	}

	//! @brief Hosts as Ann; Bob's device is played by raising his events
	public Scene MatchAsX() {
		Lobby("Ann");
		Say("click Play X");
		Raise(common.enClientServerCommands.PlayerO, "Bob");
		Raise(common.enClientServerCommands.PreMatch);
		Raise(common.enClientServerCommands.PreMatch);
		WaitFor("Ann your turn");
		return this;
	}

	public void Dispose() {
		foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) {
			UnityEngine.Object.Destroy(root.gameObject);
		}
	}
}
