// One test for each job of the game, played as the program runs it: the server stand-in and the
// start's processes, one per device, worked by typed commands.
using System;
using Xunit;

public class JobTests {
	private readonly PhotonServer server = Harness.Server();

	private (Player, Player) Paired() {
		Player ann = new Player(server).Lobby("Ann");
		Player bob = new Player(server).Lobby("Bob");
		ann.Say("click Play X");
		bob.WaitFor("0=Ann");
		bob.Say("click Play O");
		// Both screens must show Ann's first turn before returning, so callers start inside a live
		// match with X to move.
		ann.WaitFor("Ann your turn");
		bob.WaitFor("Ann your turn");
		return (ann, bob);
	}

	[Fact]
	public void Start_ConnectsAndOpensTheNamePanelAfterTheSplash() {
		using Player player = new Player(server);
		player.WaitFor("== SplashPanel ==", "XandO");
		Assert.DoesNotContain("SplashPanel", player.WaitFor("== PlayerNamePanel ==", "[Continue]"));
	}

	[Fact]
	public void Name_TypedOrFacebookNameOpensTheLobbyAndClearEmptiesIt() {
		using Player typed = new Player(server);
		using Player signedIn = new Player(server, "Bob");
		typed.WaitFor("[Continue]");
		typed.Say("type Zed");
		typed.WaitFor("Name: Zed");
		typed.Say("click Clear");
		// Clear leaves nothing after the colon and space, so the line ends right there.
		typed.WaitFor("Name: " + Environment.NewLine);
		typed.Lobby("Ann");
		// A Facebook user from the environment skips the name panel and reaches the lobby under
		// that name.
		Assert.DoesNotContain("PlayerNamePanel", signedIn.WaitFor("Hello Bob", "[Play X]"));
	}

	[Fact]
	public void HostAsX_WaitsWithARoomInTheOthersListsUntilCancelled() {
		using Player ann = new Player(server).Lobby("Ann");
		using Player bob = new Player(server).Lobby("Bob");
		ann.Say("click Play X");
		Assert.DoesNotContain("[Play X]", ann.WaitFor("Player X selected, waiting for Player O", "[Cancel X]"));
		bob.WaitFor("Rooms: 0=Ann(picked)");
		ann.Say("click Cancel X");
		ann.WaitFor("Hello Ann", "[Play X]");
		// An empty room list prints nothing after Rooms:, so the line break shows that Ann's room
		// is gone.
		bob.WaitFor("Rooms:" + Environment.NewLine);
	}

	[Fact]
	public void JoinAsO_JoinsThePickedRoom() {
		using Player ann = new Player(server).Lobby("Ann");
		using Player cid = new Player(server).Lobby("Cid");
		using Player bob = new Player(server).Lobby("Bob");
		ann.Say("click Play X");
		bob.WaitFor("0=Ann");
		cid.Say("click Play X");
		bob.WaitFor("1=Cid");
		// Picking entry 1 joins Cid's room, while Ann, the host of entry 0, keeps waiting.
		bob.Say("pick 1", "click Play O");
		cid.WaitFor("== PreGamePanel ==", "Cid", "Bob");
		bob.WaitFor("== PreGamePanel ==", "Cid", "Bob");
		Assert.Contains("Player X selected, waiting for Player O", ann.Screen);
	}

	[Fact]
	public void Pairing_ShowsBothNamesOnBothDevicesThenBeginsTheMatch() {
		using Player ann = new Player(server).Lobby("Ann");
		using Player bob = new Player(server).Lobby("Bob");
		ann.Say("click Play X");
		bob.WaitFor("0=Ann");
		bob.Say("click Play O");
		foreach (Player player in new Player[] { ann, bob }) {
			string preGame = player.WaitFor("== PreGamePanel ==" + Environment.NewLine + "Ann" + Environment.NewLine + "Bob");
			Assert.DoesNotContain("PlayerMatchPanel", preGame);
		}
		DateTime shown = DateTime.Now;
		ann.WaitFor("Ann your turn");
		// The match begins four to eight seconds after the pre-game panel was seen.
		Assert.InRange((DateTime.Now - shown).TotalSeconds, 4.0, 8.0);
		Assert.DoesNotContain("PreGamePanel", bob.WaitFor("== StatsPanel ==", "Ann your turn"));
	}

	[Fact]
	public void Moves_PlaceOnBothDevicesOnlyOnAFreeCellInTurn() {
		(Player ann, Player bob) = Paired();
		using (ann)
		using (bob) {
			ann.Touch(1);
			bob.WaitFor("X . .", "Bob your turn");
			// Cells count row by row from the top left, as the expected board shows. Ann's touch
			// on 2 is out of turn and Bob's touch on 1 finds the cell taken, so only O on 5 is
			// added.
			ann.Touch(2);
			bob.Touch(1, 5);
			string board = "X . ." + Environment.NewLine + ". O ." + Environment.NewLine + ". . .";
			ann.WaitFor(board, "Ann your turn");
			bob.WaitFor(board, "Ann your turn");
		}
	}

	[Fact]
	public void Results_ThreeInARowWinsWithTheSameScoresOnBothDevices() {
		(Player ann, Player bob) = Paired();
		using (ann)
		using (bob) {
			ann.Touch(1);
			bob.WaitFor("Bob your turn");
			bob.Touch(4);
			ann.WaitFor("Ann your turn");
			ann.Touch(2);
			bob.WaitFor("Bob your turn");
			bob.Touch(5);
			ann.WaitFor("Ann your turn");
			ann.Touch(3);
			foreach (Player player in new Player[] { ann, bob }) {
				player.WaitFor("X X X", "win line", "Ann has WON", "Ann: 1 wins, Bob: 0 wins", "Draws: 0, Total matches: 1", "[Play again]");
			}
		}
	}

	[Fact]
	public void GameOver_PlayAgainKeepsTheScoresAndExitReturnsBothToTheLobby() {
		(Player ann, Player bob) = Paired();
		using (ann)
		using (bob) {
			// X takes 1, 2, 6, 7 and 9 and O takes 3, 4, 5 and 8, which fills the board as X X O,
			// O O X, X O X with no line.
			int[] draw = { 1, 3, 2, 4, 6, 5, 7, 8, 9 };
			for (int move = 0; move < draw.Length; move++) {
				Player mover = move % 2 == 0 ? ann : bob;
				mover.WaitFor(move % 2 == 0 ? "Ann your turn" : "Bob your turn");
				mover.Touch(draw[move]);
			}
			foreach (Player player in new Player[] { ann, bob }) {
				player.WaitFor("Match ended in a draw", "Draws: 1, Total matches: 1", "Game over (");
				player.Say("click Play again");
			}
			// Play again from both devices starts a fresh board with the draw still counted.
			ann.WaitFor(". . ." + Environment.NewLine + ". . ." + Environment.NewLine + ". . .", "Ann your turn", "Draws: 1, Total matches: 1");
			ann.Touch(1);
			bob.WaitFor("Bob your turn");
			bob.Touch(2);
			ann.WaitFor("Ann your turn");
			ann.Touch(4);
			bob.WaitFor("Bob your turn");
			bob.Touch(3);
			ann.WaitFor("Ann your turn");
			ann.Touch(7);
			bob.WaitFor("Ann has WON", "Ann: 1 wins, Bob: 0 wins", "Draws: 1, Total matches: 2", "[Exit]");
			// Exit on one device sends both devices back to the lobby, with no game-over or stats
			// panel.
			bob.Say("click Exit");
			foreach (Player player in new Player[] { ann, bob }) {
				string lobby = player.WaitFor("== PlayerMatchPanel ==", "[Play X]");
				Assert.DoesNotContain("GameOverPanel", lobby);
				Assert.DoesNotContain("StatsPanel", lobby);
			}
		}
	}

	[Fact]
	public void OpponentGone_EndsTheGameAndShowsTheLobby() {
		(Player ann, Player bob) = Paired();
		using (ann) {
			ann.Touch(1);
			bob.WaitFor("Bob your turn");
			// Killing Bob's process mid-match must bring Ann back to the lobby. Bob is disposed
			// here, so only Ann is in the using block.
			bob.Dispose();
			Assert.DoesNotContain("StatsPanel", ann.WaitFor("Hello Ann", "[Play X]"));
		}
	}
}
