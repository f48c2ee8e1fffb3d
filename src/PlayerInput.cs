using UnityEngine;

/**
 * @brief Handle user interactions with the board in multiplayer game
 * @note Support only one player on each player device
 *
 */
public class PlayerInput : MonoBehaviour {
	//! @brief The view of the game board
	public Camera cam;
	//! @brief The game board
	public BoardController board;
	//! @brief The multiplayer logic
	public NetManager netManager;
	//! @brief Game in progress flag
	public bool gameInProgress;

	// Update is called once per frame
	void Update () {
		
		Touch[] touches = Input.touches;
		// Exactly one touch is handled per frame and nothing happens outside a game, so
		// multi-touch never places a piece.
		if(gameInProgress && touches != null)
		if (touches.Length == 1) {
			Touch t=touches[0];
			Ray selection = cam.ScreenPointToRay(t.position);
			GameObject cell = board.CellClicked(selection);
			// Only the local player's own turn is accepted; the other side's moves arrive through
			// the network events.
			if (board.nextPlayer == BoardController.enPlayer.PLAYER_X && netManager.IsPlayerX) {
				board.PlaceX(cell);
			}
			else if(board.nextPlayer == BoardController.enPlayer.PLAYER_O && netManager.IsPlayerO) {
				board.PlaceO(cell);
			}
		}

	}
}
