// The rules that the jobs rest on, run in the start's scene in this process: the board, the scores
// that a result carries, the game-over countdown, a dropped connection, the lobby's buttons and the
// start's error path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using Command = common.enClientServerCommands;

/// <summary>
/// Checks the rules beneath the jobs in this process. Each test builds its scene through Game and
/// may open raw server connections through Room. Both are kept in owned and disposed after the
/// test, and closing a raw connection also drops the rooms it made. The board tests drive
/// BoardController directly, while the match tests host as Ann and play Bob by raising his events
/// to the room. Game time advances in 0.02 second frames, so countdowns and growth are measured
/// with Run.
/// </summary>
public class RuleTests : IDisposable {
	private readonly PhotonServer server = Harness.Server();
	private readonly List<IDisposable> owned = new List<IDisposable>();

	public void Dispose() {
		owned.ForEach(o => o.Dispose());
	}

	private Scene Game() {
		Scene game = new Scene(server);
		owned.Add(game);
		return game;
	}

	private void Room(params string[] message) {
		owned.Add(Harness.Raw(server, message));
		// The pause lets the server handle the message before the test goes on.
		Thread.Sleep(100);
	}

	//! @brief A cleared board with no move listeners, played through its own moves
	private BoardController Board(Scene game, string moves) {
		game.Run(1.0f);
		BoardController board = game.scene.board;
		board.Clear();
		board.onPlacedX = board.onPlacedO = null;
		string[] cells = moves.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < cells.Length; i++) {
			// Moves alternate, starting with X: 1 4 2 5 3 puts X on 1, 2 and 3 and O on 4 and 5.
			if (i % 2 == 0) {
				board.PlaceX(board.GetCell("Cell" + cells[i]));
			}
			else {
				board.PlaceO(board.GetCell("Cell" + cells[i]));
			}
		}
		return board;
	}

	/// <summary>
	/// The rows cover a row, a column and a diagonal: X's top row, O's right column 3 6 9 and X's
	/// diagonal 3 5 7. Each comes with the win line's local x, z and turn about y.
	/// </summary>
	[Theory]
	[InlineData("1 4 2 5 3", BoardController.enPlayer.PLAYER_X, -5.0f, 0.0f, 90.0f)]
	[InlineData("1 3 2 6 4 9", BoardController.enPlayer.PLAYER_O, 0.0f, 5.0f, 0.0f)]
	[InlineData("3 1 5 2 7", BoardController.enPlayer.PLAYER_X, 0.0f, 0.0f, 45.0f)]
	public void Board_ALineWinsForItsPlayerWithTheWinLineAlongIt(string moves, BoardController.enPlayer winner, float x, float z, float turn) {
		BoardController board = Board(Game(), moves);
		Assert.Equal(winner, board.playerWon);
		Assert.True(board.winLine.activeSelf);
		Assert.Equal(x, board.winLine.transform.localPosition.x, 3);
		Assert.Equal(z, board.winLine.transform.localPosition.z, 3);
		// A turn about y alone leaves the quaternion's x and z at zero, so y and w decide it. For
		// example, 90 degrees gives about 0.7071 for both, and 45 gives 0.3827 and 0.9239.
		Quaternion expected = Quaternion.Euler(0.0f, turn, 0.0f);
		Assert.Equal(expected.y, board.winLine.transform.localRotation.y, 3);
		Assert.Equal(expected.w, board.winLine.transform.localRotation.w, 3);
	}

	[Fact]
	public void Board_NineMovesWithoutALineAreADraw() {
		Scene game = Game();
		bool drawn = false;
		BoardController board = Board(game, "1 3 2 4 6 5 7 8");
		// Added after eight moves, the listener can only be fired by the ninth, X on 9, which
		// fills the board as X X O, O O X, X O X with no line.
		board.onMatchEnded += b => drawn = true;
		Assert.False(drawn);
		board.PlaceX(board.GetCell("Cell9"));
		Assert.True(drawn);
		Assert.Equal(BoardController.enPlayer.PLAYER_NONE, board.playerWon);
		Assert.DoesNotContain("win line", game.Screen);
	}

	[Fact]
	public void Board_RefusesAMoveOutOfTurnOrOnABusyCellAndGrowsThePiece() {
		Scene game = Game();
		BoardController board = Board(game, "");
		List<string> refused = new List<string>();
		board.onPlaceONotAllowed += (b, cell) => refused.Add(cell);
		// X moves first, so O on 5 is out of turn; after X takes 5, O's second try finds it busy.
		board.PlaceO(board.GetCell("Cell5"));
		board.PlaceX(board.GetCell("Cell5"));
		board.PlaceO(board.GetCell("Cell5"));
		Assert.Equal(new string[] { "Cell5", "Cell5" }, refused);
		Transform[] cell = board.GetCell("Cell5").GetComponentsInChildren<Transform>();
		Assert.Equal(2, cell.Length);
		Assert.Equal(BoardController.enPlayer.PLAYER_O, board.nextPlayer);
		Assert.Equal(0.0f, cell[1].localScale.x);
		game.Run(0.6f);
		Assert.Equal(1.0f, cell[1].localScale.x);
	}

	[Fact]
	public void Scores_EachReceiverAddsTheResultToTheCountsItCarries() {
		Scene game = Game().MatchAsX();
		// The content is X wins, O wins, draws and total, and the receiver adds the result to it.
		// So 2,1,0,3 for an X win shows 3, 1, 0 and 4.
		game.Raise(Command.XWins, "2,1,0,3");
		game.WaitFor("Ann has WON", "Ann: 3 wins, Bob: 1 wins", "Draws: 0, Total matches: 4");
		game.Raise(Command.PreMatch);
		game.Raise(Command.PreMatch);
		game.Raise(Command.OWins, "3,1,0,4");
		game.WaitFor("Bob has WON", "Ann: 3 wins, Bob: 2 wins", "Draws: 0, Total matches: 5");
		game.Raise(Command.PreMatch);
		game.Raise(Command.PreMatch);
		// PostGame counts a draw: 3,2,0,5 shows 3, 2, 1 and 6.
		game.Raise(Command.PostGame, "3,2,0,5");
		game.WaitFor("Match ended in a draw", "Ann: 3 wins, Bob: 2 wins", "Draws: 1, Total matches: 6");
	}

	[Fact]
	public void GameOver_CountsDownThenReturnsToTheLobbyWithTheScoresReset() {
		Scene game = Game().MatchAsX();
		game.Raise(Command.XWins, "0,0,0,0");
		game.WaitFor("Game over (10s)", "Ann: 1 wins");
		// At 8.5 seconds on from 10s the countdown reads 2s, and the waits below run further
		// frames until the lobby appears.
		Assert.Contains("Game over (2s)", game.Run(8.5f));
		string lobby = game.WaitFor("Hello Ann", "[Play X]");
		Assert.DoesNotContain("GameOverPanel", lobby);
		Assert.DoesNotContain("StatsPanel", lobby);
		game.Settle();
		game.Say("click Play X");
		game.Raise(Command.PlayerO, "Bob");
		game.Raise(Command.PreMatch);
		game.Raise(Command.PreMatch);
		// Zero wins for both show that the scores were reset when the countdown ended.
		game.WaitFor("Ann your turn", "Ann: 0 wins, Bob: 0 wins");
	}

	[Fact]
	public void GameOver_PlayAgainStopsTheCountdownAndKeepsTheScores() {
		Scene game = Game().MatchAsX();
		game.Raise(Command.XWins, "0,0,0,0");
		game.WaitFor("Game over (10s)");
		Assert.Null(game.Say("click Play again"));
		// Twelve seconds outlast the countdown, yet the device stays waiting; one raised PreMatch
		// then starts the match with the scores kept.
		string waiting = game.Run(12.0f);
		Assert.DoesNotContain("GameOverPanel", waiting);
		Assert.DoesNotContain("PlayerMatchPanel", waiting);
		game.Raise(Command.PreMatch);
		game.WaitFor("Ann your turn", "Ann: 1 wins, Bob: 0 wins", "Total matches: 1");
	}

	[Fact]
	public void OpponentGone_AConnectionDropBetweenMatchesReturnsToTheLobby() {
		Scene game = Game().MatchAsX();
		game.Raise(Command.XWins, "0,0,0,0");
		game.WaitFor("Game over (10s)");
		game.Say("click Play again");
		PhotonNetwork.Disconnect();
		Assert.DoesNotContain("StatsPanel", game.WaitFor("Hello Ann", "[Play X]"));
	}

	[Fact]
	public void Lobby_ButtonsFollowTheJoinableRooms() {
		Scene game = Game().Lobby("Ann");
		Assert.DoesNotContain("[Play O]", game.Screen);
		// Full holds two connections of two and is not listed, so Open is entry 0, picked, and
		// Play O appears.
		Room("create", "Full", "2");
		Room("join", "Full");
		Room("create", "Open", "2");
		Assert.Contains("[Play O]", game.WaitFor("Rooms: 0=Open(picked)" + Environment.NewLine, "[Play X]"));
		// The last raw connection created Open, so closing it empties the list.
		owned.Last().Dispose();
		game.WaitFor("Rooms:" + Environment.NewLine);
		game.Say("click Play O");
		game.WaitFor("No rooms available, please Start as X");
		for (int i = 0; i < 10; i++) {
			Room("create", "Room" + i, "2");
		}
		Assert.DoesNotContain("[Play X]", game.WaitFor("9=Room9"));
		game.Say("click Cancel O");
		game.Say("click Play X");
		game.WaitFor("Many games are already present, please Play as O");
	}

	[Fact]
	public void Lobby_RefusesATakenNameAndARoomThatFilled() {
		// A room already named Ann makes X taken, and once a raw client joins that room, O is
		// taken too.
		Room("create", "Ann", "2");
		Scene game = Game().Lobby("Ann");
		game.Say("click Play X");
		game.WaitFor("Player X taken, please select player O to continue");
		game.WaitFor("0=Ann(picked)");
		Room("join", "Ann");
		game.Say("click Play O");
		game.WaitFor("Player O taken, please select player X to continue");
	}

	[Fact]
	public void Start_OpensTheNamePanelOnceWhenTheServerAnswersBeforeTheSplashEnds() {
		Assert.DoesNotContain("PlayerNamePanel", Game().Lobby("Ann").Run(3.0f));
	}

	[Fact]
	public void Start_WithoutAServerSaysSoAndStaysOnTheSplash() {
		TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		int port = ((IPEndPoint)closed.LocalEndpoint).Port;
		closed.Stop();
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			Scene game = Game();
			// This is set after Game, whose constructor writes the running server's address, so
			// the awaited message must name the closed port.
			Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + port);
			game.Until(() => output.ToString().Contains("cannot reach the server at 127.0.0.1:" + port), "message");
			Assert.DoesNotContain("PlayerNamePanel", game.WaitFor("== SplashPanel =="));
			Assert.Contains("== SplashPanel ==", game.Run(3.0f));
		}
		finally {
			Console.SetOut(console);
		}
	}
}
