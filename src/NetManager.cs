using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/**
 * @brief Multi player game service
 */
public class NetManager : PunBehaviour {

	//! @brief Package version for matching
	private const string GAME_VERSION = "1.0";

	//! @brief Room Opts
	private RoomOptions XANDO_INTERNET_ROOMOPTS;

	//! @brief User's X name
	private string playerXName;
	//! @brief User's O name
	private string playerOName;
	//! @brief User's If is X player
	private bool isX;

	//! @brief State indication
	private bool connectedToPhoton;
	//! @brief Player X wins
	private int playerXWins;
	//! @brief Player O wins
	private int playerOWins;
	//! @brief Match draws
	private int playerDraws;
	//! @brief Matches played
	private int playerTotal;
	//! @brief Match state
	private bool matchInProgress;
	//! @brief Players ready
	private int playersReady;
	//! @brief Available rooms to join
	private RoomList roomList;

	#region Events
	public delegate void NetCallback(NetManager netmanager);
	public delegate void NetNameCallback(NetManager netmanager, string name);
	public delegate void NetScoreCallback(NetManager netmanager, int scoreX, int scoreO, int scoreDraw, int scoreTotal);

	//! @brief Networking connection service is ready
	public event NetCallback onReady;
	//! @brief Host game Match request
	public event NetCallback onAnnouncePreGame;
	//! @brief Match started
	public event NetCallback onMatchBegin;
	//! @brief Host announce his X
	public event NetNameCallback onPlayerHost;
	//! @brief Client announce his O
	public event NetNameCallback onPlayerJoin;
	//! @brief Player X turn
	public event NetNameCallback onPlayerXTurn;
	//! @brief Player O turn
	public event NetNameCallback onPlayerOTurn;
	//! @brief X won event
	public event NetScoreCallback onPlayerXWon;
	//! @brief O won event
	public event NetScoreCallback onPlayerOWon;
	//! @brief Match end
	public event NetScoreCallback onMatchEnd;
	//! @brief Player hosting failed
	public event NetCallback onPlayerHostFailed;
	//! @brief Player joining failed
	public event NetCallback onPlayerJoinFailed;
	//! @brief Match ended
	public event NetCallback onGameEnded;
	//! @brief Find for rooms
	public event NetCallback onRoomsListed;
	#endregion

	#region Properties
	//! @brief Verify if current game client is player X
	public bool IsPlayerX {
		get {
			return isX;
		}
	}
	//! @brief Verify if current game client is player O
	public bool IsPlayerO {
		get {
			return !isX;
		}
	}
	//! @brief Available rooms to join
	public List<string> Rooms {
		get {
			// Find rooms
			if (roomList.RoomNames.Count == 0) {
				RoomInfo[] rooms = PhotonNetwork.GetRoomList();
				if(rooms != null) {
					roomList.Clear ();
					foreach(RoomInfo room in rooms) {
						// Full rooms are left out here too, as in OnReceivedRoomListUpdate.
						if (room.PlayerCount == XANDO_INTERNET_ROOMOPTS.MaxPlayers) {
							continue;
						}
						roomList.Add (room.Name);
					}
				}
			}
			return roomList.RoomNames;
		}
	}
	#endregion

	//! @brief Setup room options
	private void Awake() {
		XANDO_INTERNET_ROOMOPTS = new RoomOptions { MaxPlayers = 2 };
		roomList = new RoomList ();
	}
	//! @brief Connect PUN
	private void Start() {
		PhotonNetwork.ConnectUsingSettings(GAME_VERSION);
	}
	//! @brief PUN disconnect
	private void OnDestroy() {
		PhotonNetwork.OnEventCall -= GameEventHandler;
		PhotonNetwork.Disconnect ();
	}
	//! @brief Hosts a new game seesion
	/**
	 * Attach to the event:
	 * @see NetManager.onReady
	 */
	private bool MakeRoom() {
		if (!connectedToPhoton) {
			return false;
		}
		if (playerXName == null) {
			return false;
		}
		// The host's name becomes the room name, so two hosts with the same name cannot both
		// create a room.
		if (!PhotonNetwork.CreateRoom (playerXName, XANDO_INTERNET_ROOMOPTS, PhotonNetwork.lobby)) {
			return false;
		}
		return true;
	}
	//! @brief Joins a game seesion
	/**
	 * Attach to the event:
	 * @see NetManager.onReady
	 */
	private bool JoinRoom(string roomName) {
		if (!connectedToPhoton) {
			return false;
		}
		if (playerOName == null) {
			return false;
		}
		if (roomName == null) {
			return false;
		}
		if (!PhotonNetwork.JoinRoom (roomName)) {
			return false;
		}
		return true;
	}
	//! @brief Hosts a new game seesion
	//! @param playerXName this player name as X
	//! @return False if the network service is not available
	/**
	 * Attach to the event:
	 * @see NetManager.onReady
	 */
	public bool HostGame(string playerXName) {
		this.playerXName = playerXName;
		isX = true;
		if (!MakeRoom ()) {
			this.playerXName = null;
			isX = false;
			return false;
		}
		return true;
	}
	//! @brief Joins a game seesion
	//! @param playerOName this player name as O
	//! @return False if the network service is not available
	public bool JoinGame(string roomName, string playerOName) {
		this.playerOName = playerOName;
		isX = false;
		if (!JoinRoom (roomName)) {
			this.playerOName = null;
			isX = false;
			return false;
		}
		return true;
	}

	//! @brief Setup handlers for game comunication
	private void GameEventHandler(byte eventCode, object content, int senderId) {
		GameCommands.parse (this, eventCode, content, senderId);
	}

	#region PhotonNetworkingCallbacks
	#region OverridePUN
	//! @brief PUN connect event handler
	public override void OnConnectedToPhoton() {
		connectedToPhoton = true;
		// Removed first, so that a reconnect leaves one handler and events are parsed once.
		PhotonNetwork.OnEventCall -= GameEventHandler;
		PhotonNetwork.OnEventCall += GameEventHandler;
		// Trigger event
		if (onReady != null) {
			onReady(this);
		}
	}
	//! @brief PUN disconnect event handler
	public override void OnDisconnectedFromPhoton() {
		connectedToPhoton = false;
		// Scores and names are reset when both players were known, during a match or between two.
		if (playerXName != null && playerOName != null) {
			isX = false;
			playerXName = null;
			playerOName = null;
			playerXWins = 0;
			playerOWins = 0;
			playerDraws = 0;
			playerTotal = 0;
			playersReady = 0;
			matchInProgress = false;
			// Trigger end game
			if (onGameEnded != null) {
				onGameEnded(this);
			}
		}
	}
	//! @brief PUN room creation fail event
	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
		base.OnPhotonCreateRoomFailed(codeAndMsg);
		// Trigger event
		if (onPlayerHostFailed != null) {
			onPlayerHostFailed(this);
		}
	}
	//! @brief PUN room enter
	public override void OnJoinedRoom() {
		playersReady = 0;
		// Announce player X
		if (isX) {
			if(playerXName != null) {
				GameCommands.AnnounceX(playerXName);
			}
		}
		// Announce player O
		else {
			if(playerOName != null) {
				GameCommands.AnnounceO(playerOName);
			}
		}
	}
	//! @brief PUN leave room
	public override void OnLeftRoom() {
		base.OnLeftRoom ();
		// Reset and the end event happen when either name was set, as in Clear; returning to the
		// lobby always follows.
		if (playerXName != null || playerOName != null)
		{
			isX = false;
			playerXName = null;
			playerOName = null;
			playerXWins = 0;
			playerOWins = 0;
			playerDraws = 0;
			playerTotal = 0;
			playersReady = 0;
			matchInProgress = false;
			// Trigger end game
			if(onGameEnded != null) {
				onGameEnded(this);
			}
		}
		PhotonNetwork.JoinLobby ();
	}
	//! @brief PUN join room failed event
	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		base.OnPhotonJoinRoomFailed(codeAndMsg);
		if (onPlayerJoinFailed != null) {
			onPlayerJoinFailed(this);
		}
	}
	//! @brief PUN join lobby event
	public override void OnJoinedLobby() {
		base.OnJoinedLobby ();
		roomList.Clear ();
		if (onRoomsListed != null) {
			onRoomsListed(this);
		}
	}
	//! @brief PUN player disconnected
	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		base.OnPhotonPlayerDisconnected (otherPlayer);
		// When the other player leaves, this device leaves too, which triggers OnLeftRoom and its
		// reset.
		if (playerXName != null || playerOName != null) {
			if(connectedToPhoton) {
				PhotonNetwork.LeaveRoom(true);
			}
		}
	}
	public override void OnReceivedRoomListUpdate() {
		base.OnReceivedRoomListUpdate ();
		roomList.Clear ();
		foreach (RoomInfo room in PhotonNetwork.GetRoomList()) {
			// Rooms already holding two players are left out so only joinable games are listed.
			if (room.PlayerCount == XANDO_INTERNET_ROOMOPTS.MaxPlayers) {
				continue;
			}
			roomList.Add(room.Name);
		}
		if (onRoomsListed != null) {
			onRoomsListed (this);
		}
	}
	#endregion
	#endregion

	#region Player Actions

	//! @brief Send X play cell action
	//! @param cellName the cell X request to play on
	public bool PlayX(string cellName) {
		if (!connectedToPhoton) {
			return false;
		}
		if (!isX || playerXName == null || playerOName == null) {
			return false;
		}
		return GameCommands.PlayerXPlay (cellName);
	}
	//! @brief Send O play cell action
	//! @param cellName the cell O request to play on
	public bool PlayO(string cellName) {
		if (!connectedToPhoton) {
			return false;
		}
		if (isX || playerXName == null || playerOName == null) {
			return false;
		}
		return GameCommands.PlayerOPlay (cellName);
	}
	//! @brief Start a match, host player
	/**
	 * Attach to the event:
	 * @see NetManager.onPlayerJoin 
	 */
	public bool MatchStart() {
		if (!connectedToPhoton) {
			return false;
		}
		if (playerXName == null || playerOName == null) {
			return false;
		}
		return GameCommands.MatchStart ();

	}
	//! @brief Send X win event
	public bool PlayerXWins() {
		if (!connectedToPhoton) {
			return false;
		}
		if (!isX || playerXName == null || playerOName == null) {
			return false;
		}
		return GameCommands.PlayerXWins (playerXWins, playerOWins, playerDraws, playerTotal);
	}
	//! @brief Send O won event
	public bool PlayerOWins() {
		if (!connectedToPhoton) {
			return false;
		}
		if (isX || playerXName == null || playerOName == null) {
			return false;
		}
		return GameCommands.PlayerOWins (playerXWins, playerOWins, playerDraws, playerTotal);
	}
	//! @brief Send draw event, O player
	public bool DrawGame() {
		if (!connectedToPhoton) {
			return false;
		}
		if (playerXName == null || playerOName == null) {
			return false;
		}
		// Only O sends the draw result, so the draw is counted once on both devices.
		if (isX) {
			return false;
		}
		return GameCommands.MatchEnd (playerXWins, playerOWins, playerDraws, playerTotal);
	}

	//! @brief Request a next match
	public bool NextMatch() {
		if (!connectedToPhoton) {
			return false;
		}
		if (playerXName == null || playerOName == null) {
			return false;
		}
		if (matchInProgress) {
			return false;
		}
		return GameCommands.MatchStart();
	}
	#endregion

	#region LocalMethods
	//! @brief Clear state, exit the game session and recycle resources
	//! @note Call before leaving the game
	public void Clear() {
		if (connectedToPhoton) {
			PhotonNetwork.LeaveRoom (true);
		} else {
			if(playerXName != null || playerOName != null) {
				isX = false;
				playerXName = null;
				playerXWins = 0;
				playerOName = null;
				playerOWins = 0;
				playerDraws = 0;
				playerTotal = 0;
				playersReady = 0;
				matchInProgress = false;
				// Clears the cached room list so the next read of Rooms queries Photon again.
				Rooms.Clear ();
				// Trigger end game
				if (onGameEnded != null) {
					onGameEnded (this);
				}
			}
		}
	}
	#endregion

	//! @brief Handler objects for client-server and server-client commands
	private class GameCommands {
		public static bool AnnounceX(string playerXName) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.PlayerX, playerXName, true, RaiseEventOptions.Default);
		}

		public static bool AnnounceO(string playerOName) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.PlayerO, playerOName, true, RaiseEventOptions.Default);
		}
		
		public static bool AnnouncePreGame() {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.PreGame, string.Empty, true, eventOptions);
		}
		
		public static bool MatchStart() {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.PreMatch, string.Empty, true, eventOptions);
		}
		
		public static bool PlayerXPlay(string cellName) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.XPlay, cellName, true, eventOptions);
		}
		
		public static bool PlayerOPlay(string cellName) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.OPlay, cellName, true, eventOptions);
		}
		
		public static bool PlayerXWins(int scoreX, int scoreO, int scoreDraws, int scoreTotal) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.XWins, scoreX + "," + scoreO + "," + scoreDraws + "," + scoreTotal, true, eventOptions);
		}
		
		public static bool PlayerOWins(int scoreX, int scoreO, int scoreDraws, int scoreTotal) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.OWins, scoreX + "," + scoreO + "," + scoreDraws + "," + scoreTotal, true, eventOptions);
		}
		
		public static bool MatchEnd(int scoreX, int scoreO, int scoreDraws, int scoreTotal) {
			return PhotonNetwork.RaiseEvent ((byte)common.enClientServerCommands.PostGame, scoreX + "," + scoreO + "," + scoreDraws + "," + scoreTotal, true, eventOptions);
		}
		
		public static void parse(NetManager netManager, byte eventcode, object content, int senderId) {
			switch ((common.enClientServerCommands)eventcode) {
			case common.enClientServerCommands.PlayerX:
				if(!netManager.matchInProgress) {
					// store player X name
					netManager.playerXName = (string)content;
					// These handlers are called without null checks, so listeners must be attached
					// before events arrive.
					netManager.onPlayerHost(netManager, netManager.playerXName);
					// O replies to the host's name with PreGame once both names are known,
					// completing the exchange.
					if(!netManager.isX) {
						if(netManager.playerXName != null && netManager.playerOName != null) {
							// Message from player X
							AnnouncePreGame();
						}
					}
				}
				break;
			case common.enClientServerCommands.PlayerO:
				if(!netManager.matchInProgress) {
					// store player O name
					netManager.playerOName = (string)content;
					netManager.onPlayerJoin(netManager, netManager.playerOName);
					// The host answers O's announcement by sending its name again, so a late
					// joiner still learns it.
					if(netManager.isX) {
						// Message to player O
						if(netManager.playerXName != null) {
							AnnounceX (netManager.playerXName);
						}
					}
				}
				break;
			case common.enClientServerCommands.PreGame:
				if(!netManager.matchInProgress) {
					// client enters pre-match 
					netManager.onAnnouncePreGame(netManager);
				}
				break;
			case common.enClientServerCommands.PreMatch:
				if(!netManager.matchInProgress) {
					// match started
					netManager.playersReady++;
					// Each device sends PreMatch to all receivers, so the match starts only once
					// both players have asked; a third request before the reset is ignored because
					// matchInProgress is then true.
					if(netManager.playersReady == 2) {
						netManager.matchInProgress = true;
						// trigger event
						netManager.onMatchBegin(netManager);
					}
				}
				break;
			case common.enClientServerCommands.XPlay:
				// Moves are relayed only during a match; moves before the start or after a result
				// are dropped.
				if(netManager.matchInProgress) {
					// X player on game with O player
					netManager.onPlayerXTurn(netManager, (string)content);
				}
				break;
			case common.enClientServerCommands.OPlay:
				if(netManager.matchInProgress) {
					// O player on game with X player
					netManager.onPlayerOTurn(netManager, (string)content);
				}
				break;
			case common.enClientServerCommands.XWins:
				if(netManager.matchInProgress) {
					netManager.matchInProgress = false;
					// X player score on game with O player
					string[] scores = ((string)content).Split(new char[]{','}, System.StringSplitOptions.None);
					// The sender passes its own counts from before this match, and every receiver
					// adds the win and the played match itself, so both devices reach the same
					// totals. Example: "2,1,0,3" becomes X 3, O 1, draws 0, total 4.
					netManager.playerXWins = System.Convert.ToInt32(scores[0]) + 1;
					netManager.playerOWins = System.Convert.ToInt32(scores[1]);
					netManager.playerDraws = System.Convert.ToInt32(scores[2]);
					netManager.playerTotal = System.Convert.ToInt32(scores[3]) + 1;
					netManager.playersReady = 0;
					netManager.onPlayerXWon(netManager, netManager.playerXWins, netManager.playerOWins, netManager.playerDraws,netManager.playerTotal);
				}
				break;
			case common.enClientServerCommands.OWins:
				if(netManager.matchInProgress) {
					netManager.matchInProgress = false;
					// O player score on game with X player
					string[] scores = ((string)content).Split(new char[]{','}, System.StringSplitOptions.None);
					netManager.playerXWins = System.Convert.ToInt32(scores[0]);
					netManager.playerOWins = System.Convert.ToInt32(scores[1]) + 1;
					netManager.playerDraws = System.Convert.ToInt32(scores[2]);
					netManager.playerTotal = System.Convert.ToInt32(scores[3]) + 1;
					netManager.playersReady = 0;
					netManager.onPlayerOWon(netManager, netManager.playerXWins, netManager.playerOWins, netManager.playerDraws,netManager.playerTotal);
				}
				break;
			case common.enClientServerCommands.PostGame:
				if(netManager.matchInProgress) {
					netManager.matchInProgress = false;
					// scores multiplayer
					string[] scores = ((string)content).Split(new char[]{','}, System.StringSplitOptions.None);
					netManager.playerXWins = System.Convert.ToInt32(scores[0]);
					netManager.playerOWins = System.Convert.ToInt32(scores[1]);
					netManager.playerDraws = System.Convert.ToInt32(scores[2]) + 1;
					netManager.playerTotal = System.Convert.ToInt32(scores[3]) + 1;
					netManager.playersReady = 0;
					netManager.onMatchEnd(netManager, netManager.playerXWins, netManager.playerOWins, netManager.playerDraws, netManager.playerTotal);
				}
				break;
			}

		}

		//! @brief Options sending events to all players
		private static RaiseEventOptions eventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.All };
					
	}

	//! @brief Find games available to join
	//! @note Full rooms are skipped in NetManager.Rooms and NetManager.OnReceivedRoomListUpdate
	private class RoomList {
		private List<string> roomNames = new List<string>();
		public List<string> RoomNames {
			get { return roomNames;}
		}
		public void Clear() {
			roomNames.Clear ();
		}
		public bool Add(string roomName) {
			// Duplicate names are kept out, so Add returns false for a name already listed.
			if (roomNames.Contains (roomName)) {
				return false;
			}
			roomNames.Add (roomName);
			return true;
		}
	}
}
