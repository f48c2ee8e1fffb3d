// Stands in for Photon PUN (classic API), which can't be had here: the calls that NetManager makes
// and the callbacks that it overrides. It talks to the server stand-in (stubs/PhotonServer) over
// TCP at the setting PHOTON_SERVER (host:port, default 127.0.0.1:5055), and runs the callbacks on
// the main thread from the frame loop. Not Photon's code.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Photon {

	//! @brief A script that gets the network callbacks
	public class PunBehaviour : UnityEngine.MonoBehaviour {
		public virtual void OnConnectedToPhoton() {}
		public virtual void OnDisconnectedFromPhoton() {}
		public virtual void OnJoinedLobby() {}
		public virtual void OnReceivedRoomListUpdate() {}
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) {}
		public virtual void OnJoinedRoom() {}
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) {}
		public virtual void OnLeftRoom() {}
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {}
	}
}

namespace ExitGames.Client.Photon {

	public class Hashtable : System.Collections.Generic.Dictionary<object, object> {
	}
}

public class TypedLobby {
}

public class RoomOptions {
	public byte MaxPlayers;
}

public class RoomInfo {
	public string Name { get; private set; }
	public int PlayerCount { get; private set; }

	public RoomInfo(string name, int playerCount) {
		Name = name;
		PlayerCount = playerCount;
	}
}

public class PhotonPlayer {
	public int ID;

	public PhotonPlayer(int id) {
		ID = id;
	}
}

public enum ReceiverGroup {
	Others,
	All,
	MasterClient
}

public class RaiseEventOptions {
	//! @brief Sends to the other players in the room
	public static readonly RaiseEventOptions Default = new RaiseEventOptions();

	public ReceiverGroup Receivers;
}

public static class PhotonNetwork {
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	//! @brief Called for each event that reaches this client
	public static EventCallback OnEventCall;
	public static TypedLobby lobby = new TypedLobby();

	private static TcpClient socket;
	private static ConcurrentQueue<string[]> inbox = new ConcurrentQueue<string[]>();
	private static PhotonHandler handler;
	private static bool connected;
	private static bool inRoom;
	private static RoomInfo[] rooms = new RoomInfo[0];

	//! @brief Connects in the background; OnConnectedToPhoton follows, then the lobby
	public static bool ConnectUsingSettings(string gameVersion) {
		string server = Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055";
		ConcurrentQueue<string[]> queue = inbox = new ConcurrentQueue<string[]>();
		TcpClient tcp = socket = new TcpClient();
		if (handler == null || handler.destroyed) {
			handler = new GameObject("PhotonHandler").AddComponent<PhotonHandler>();
		}
		new Thread(() => {
			try {
				string[] address = server.Split(':');
				tcp.Connect(address[0], int.Parse(address[1]));
			}
			catch (Exception e) {
				Console.WriteLine("Photon: cannot reach the server at " + server + ": " + e.Message);
				return;
			}
			queue.Enqueue(new string[] { "connected" });
			try {
				BinaryReader reader = new BinaryReader(tcp.GetStream());
				while (true) {
					queue.Enqueue(PhotonWire.Read(reader));
				}
			}
			catch (Exception) {
				queue.Enqueue(new string[] { "disconnected" });
			}
		}) { IsBackground = true }.Start();
		return true;
	}

	public static void Disconnect() {
		connected = false;
		inRoom = false;
		rooms = new RoomInfo[0];
		if (socket != null) {
			socket.Close();
		}
	}

	public static bool JoinLobby() {
		return Send("joinlobby");
	}

	//! @brief The rooms last listed in the lobby
	public static RoomInfo[] GetRoomList() {
		return rooms;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		return Send("create", roomName, roomOptions.MaxPlayers.ToString());
	}

	public static bool JoinRoom(string roomName) {
		return Send("join", roomName);
	}

	public static bool LeaveRoom(bool becomeInactive) {
		return Send("leave");
	}

	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options) {
		return inRoom && Send("event", eventCode.ToString(), Convert.ToString(eventContent), options.Receivers.ToString());
	}

	private static bool Send(params string[] message) {
		if (!connected) {
			return false;
		}
		try {
			PhotonWire.Write(socket.GetStream(), message);
			return true;
		}
		catch (Exception) {
			return false;
		}
	}

	//! @brief Runs the callbacks for what the server sent since the last frame
	internal static void Dispatch() {
		string[] m;
		while (inbox.TryDequeue(out m)) {
			switch (m[0]) {
			case "connected":
				connected = true;
				Callback(b => b.OnConnectedToPhoton());
				JoinLobby();
				break;
			case "disconnected":
				connected = false;
				inRoom = false;
				Callback(b => b.OnDisconnectedFromPhoton());
				break;
			case "lobby":
				rooms = new RoomInfo[0];
				Callback(b => b.OnJoinedLobby());
				break;
			case "rooms":
				rooms = Enumerable.Range(0, m.Length / 2).Select(i => new RoomInfo(m[2 * i + 1], int.Parse(m[2 * i + 2]))).ToArray();
				Callback(b => b.OnReceivedRoomListUpdate());
				break;
			case "createfailed":
				Callback(b => b.OnPhotonCreateRoomFailed(new object[] { short.Parse(m[1]), m[2] }));
				break;
			case "joinfailed":
				Callback(b => b.OnPhotonJoinRoomFailed(new object[] { short.Parse(m[1]), m[2] }));
				break;
			case "joined":
				inRoom = true;
				Callback(b => b.OnJoinedRoom());
				break;
			case "left":
				inRoom = false;
				Callback(b => b.OnLeftRoom());
				break;
			case "otherleft":
				Callback(b => b.OnPhotonPlayerDisconnected(new PhotonPlayer(int.Parse(m[1]))));
				break;
			case "event":
				if (OnEventCall != null) {
					OnEventCall(byte.Parse(m[1]), m[2], int.Parse(m[3]));
				}
				break;
			}
		}
	}

	private static void Callback(Action<Photon.PunBehaviour> call) {
		foreach (Photon.PunBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>()) {
			call(behaviour);
		}
	}
}

//! @brief The hidden script that pumps the network from the frame loop
internal class PhotonHandler : MonoBehaviour {
	private void Update() {
		PhotonNetwork.Dispatch();
	}
}
