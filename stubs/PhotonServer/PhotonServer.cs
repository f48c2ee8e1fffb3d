// Stands in for the Photon server, which can't be had here: it listens on 127.0.0.1, keeps the
// connected clients, the lobby and the rooms, and relays the clients' events in order. The clients
// are the PUN stand-in in stubs/Photon. Not Photon's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class PhotonServer {
	private class Client {
		public int id;
		public Stream stream;
		public bool inLobby;
		public Room room;
	}

	private class Room {
		public string name;
		public int maxPlayers;
		public List<Client> members = new List<Client>();
	}

	private readonly TcpListener listener;
	private readonly List<Client> clients = new List<Client>();
	private readonly List<Room> rooms = new List<Room>();
	private int lastId;

	//! @brief A server on the given port of 127.0.0.1; 0 takes a free one
	public PhotonServer(int port) {
		listener = new TcpListener(IPAddress.Loopback, port);
	}

	public int Port {
		get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
	}

	//! @brief Port from the argument, else from the setting PHOTON_SERVER (host:port), else 5055
	public static void Main(string[] args) {
		string setting = Environment.GetEnvironmentVariable("PHOTON_SERVER");
		int port = args.Length > 0 ? int.Parse(args[0]) : setting != null ? int.Parse(setting.Split(':')[1]) : 5055;
		PhotonServer server = new PhotonServer(port);
		server.Start();
		Console.WriteLine("listening on 127.0.0.1:" + server.Port);
		Thread.Sleep(Timeout.Infinite);
	}

	//! @brief Accepts clients in the background
	public void Start() {
		listener.Start();
		new Thread(() => {
			while (true) {
				TcpClient tcp = listener.AcceptTcpClient();
				new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
			}
		}) { IsBackground = true }.Start();
	}

	private void Serve(TcpClient tcp) {
		Client client = new Client { stream = tcp.GetStream() };
		lock (rooms) {
			client.id = ++lastId;
			clients.Add(client);
			Console.WriteLine("client " + client.id + " connected");
		}
		try {
			BinaryReader reader = new BinaryReader(client.stream);
			while (true) {
				string[] message = PhotonWire.Read(reader);
				lock (rooms) {
					Handle(client, message);
				}
			}
		}
		catch (IOException) {
		}
		lock (rooms) {
			clients.Remove(client);
			Leave(client, false);
			Console.WriteLine("client " + client.id + " disconnected");
		}
		tcp.Close();
	}

	private void Handle(Client client, string[] m) {
		Room room = m.Length > 1 ? rooms.Find(r => r.name == m[1]) : null;
		switch (m[0]) {
		case "joinlobby":
			client.inLobby = true;
			Send(client, "lobby");
			Send(client, RoomList());
			break;
		case "create":
			if (room != null) {
				Send(client, "createfailed", "32766", "A game named " + m[1] + " already exists");
				break;
			}
			room = new Room { name = m[1], maxPlayers = int.Parse(m[2]) };
			rooms.Add(room);
			Console.WriteLine("room " + room.name + " created by client " + client.id);
			Enter(client, room);
			break;
		case "join":
			if (room == null || room.members.Count >= room.maxPlayers) {
				Send(client, "joinfailed", room == null ? "32758" : "32765", room == null ? "No game named " + m[1] : "Game " + m[1] + " is full");
				break;
			}
			Enter(client, room);
			break;
		case "leave":
			Leave(client, true);
			break;
		case "event":
			if (client.room == null) {
				break;
			}
			IEnumerable<Client> receivers = client.room.members;
			if (m[3] == "MasterClient") {
				receivers = receivers.Take(1);
			}
			else if (m[3] != "All") {
				receivers = receivers.Where(c => c != client);
			}
			foreach (Client receiver in receivers) {
				Send(receiver, "event", m[1], m[2], client.id.ToString());
			}
			break;
		}
	}

	//! @brief The client leaves the lobby for the room
	private void Enter(Client client, Room room) {
		client.inLobby = false;
		client.room = room;
		room.members.Add(client);
		Send(client, "joined", room.name);
		Console.WriteLine("client " + client.id + " joined room " + room.name);
		SendRoomList();
	}

	//! @brief The client leaves its room, if any; the others there are told, an empty room goes
	private void Leave(Client client, bool reply) {
		Room room = client.room;
		if (room == null) {
			return;
		}
		client.room = null;
		room.members.Remove(client);
		if (reply) {
			Send(client, "left");
		}
		foreach (Client other in room.members) {
			Send(other, "otherleft", client.id.ToString());
		}
		Console.WriteLine("client " + client.id + " left room " + room.name);
		if (room.members.Count == 0) {
			rooms.Remove(room);
			Console.WriteLine("room " + room.name + " removed");
		}
		SendRoomList();
	}

	private string[] RoomList() {
		return new string[] { "rooms" }.Concat(rooms.SelectMany(r => new string[] { r.name, r.members.Count.ToString() })).ToArray();
	}

	private void SendRoomList() {
		foreach (Client client in clients.Where(c => c.inLobby)) {
			Send(client, RoomList());
		}
	}

	private void Send(Client client, params string[] message) {
		try {
			PhotonWire.Write(client.stream, message);
		}
		catch (IOException) {
		}
	}
}
