using UnityEngine;
using System;


/**
 * @brief Class defining the game board state and logic
 */
public class BoardController : MonoBehaviour {

	public delegate void BoardEvent(BoardController board);
	public delegate void BoardCellEvent(BoardController board, string cellName);
	
	//! @brief Array of game board cells
	public Transform[] cells;
	//! @brief X game piece
	public GameObject itemX;
	//! @brief O game piece
	public GameObject itemO;
	//! @brief Reference for placing the win line
	public GameObject itemLine;
	//! @brief Game win line
	public GameObject winLine;
	private Quaternion winRot;
	private Vector3 winPos;
	//! @brief Player turn indication
	public enPlayer nextPlayer;
	//! @brief Left turns
	private int turns;
	//! @brief Game ended
	private bool ended;


	
	// Events
	//! @brief Player X wins match
	public BoardEvent onPlayerXWon;
	//! @brief Player O wins match
	public BoardEvent onPlayerOWon;
	//! @brief Draw match - no moves left
	public BoardEvent onMatchEnded;
	//! @brief X played
	public BoardCellEvent onPlacedX;
	//! @brief O played
	public BoardCellEvent onPlacedO;
	//! @brief X play rejected 
	public BoardCellEvent onPlaceXNotAllowed;
	//! @brief O play rejected 
	public BoardCellEvent onPlaceONotAllowed;
	

	//! @brief Players
	public enum enPlayer {
		PLAYER_X=0,
		PLAYER_O=1,
		PLAYER_NONE=2,
		PLAYER_INVALID=3
	}

	//! @brief Match state
	public enPlayer playerWon = enPlayer.PLAYER_NONE;

	// Use this for initialization
	void Start () {
		winLine.SetActive (false);
	}

	//! @brief Query a cell by its index
	//! @param num integer in 1..9
	private GameObject GetCell(int num) {
		// Indices are 1-based; out-of-range values give null, which GetPlayer maps to
		// PLAYER_INVALID so it never matches a line.
		if (num < 1) {
			return null;
		}
		if (num > 9) {
			return null;
		}
		return cells [num-1].gameObject;
	}

	//! @brief Query the cell with the given name
	//! @param cellName name of the target gameObject
	//! @return GameObject if found, the last cell otherwise
	public GameObject GetCell(string cellName) {
		// When no name matches, the loop leaves target on the last cell, so callers get the last
		// cell rather than null; an empty array gives null.
		GameObject target = null;
		for(int i=0; i<cells.Length; i++) {
			target = cells [i].gameObject;
			if (target.name.Equals (cellName)) {
				break;
			}
		}
		return target;
	}

	//! @brief Return left associated player of the cell
	//! @param a cell
	//! @return Player state of the cell
	private enPlayer GetPlayer(GameObject cell) {
		if (cell == null) {
			return enPlayer.PLAYER_INVALID;
		}

		// GetComponentsInChildren includes the cell itself, so only child pieces whose names start
		// with Cross or Zero count as a mark.
		Transform[] level = cell.GetComponentsInChildren<Transform> ();

		foreach (Transform t in level) {
			if(t.gameObject.name.StartsWith("Cross")) {
				return enPlayer.PLAYER_X;
			}
			else if(t.gameObject.name.StartsWith("Zero")) {
				return enPlayer.PLAYER_O;
			}
		}
		return enPlayer.PLAYER_NONE;
	}

	//! @brief Process game state through all states
	//! @return True if the game has concluded
	private bool CheckEndGame() {

		if (ended) {
			return true;
		}
		
		GameObject cell1 = GetCell (1);
		GameObject cell2 = GetCell (2);
		GameObject cell3 = GetCell (3);
		enPlayer p1 = GetPlayer(cell1);
		enPlayer p2 = GetPlayer(cell2);
		enPlayer p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			// Rows sit 5 units apart on the x axis around the itemLine reference; the line is
			// turned 90 degrees to lie along the row.
			winPos = new Vector3 (-5.0f, 0.0f, 0.0f) + itemLine.transform.localPosition;
			winRot = Quaternion.Euler(0.0f, 90.0f, 0.0f);
		}

		cell1 = GetCell (4);
		cell2 = GetCell (5);
		cell3 = GetCell (6);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			winPos = Vector3.zero + itemLine.transform.localPosition;
			winRot = Quaternion.Euler (0.0f, 90.0f, 0.0f);
		}
		
		cell1 = GetCell (7);
		cell2 = GetCell (8);
		cell3 = GetCell (9);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			winPos = new Vector3 (5.0f, 0.0f, 0.0f) + itemLine.transform.localPosition;
			winRot = Quaternion.Euler (0.0f, 90.0f, 0.0f);
		}

		cell1 = GetCell (1);
		cell2 = GetCell (4);
		cell3 = GetCell (7);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			// Columns sit 5 units apart on the z axis; no rotation is needed for the line to run
			// along a column.
			winPos = new Vector3 (0.0f, 0.0f, -5.0f) + itemLine.transform.localPosition;
			winRot = Quaternion.identity;
		}

		cell1 = GetCell (2);
		cell2 = GetCell (5);
		cell3 = GetCell (8);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			winPos = Vector3.zero + itemLine.transform.localPosition;
			winRot = Quaternion.identity;
		}

		cell1 = GetCell (3);
		cell2 = GetCell (6);
		cell3 = GetCell (9);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			winPos = new Vector3 (0.0f, 0.0f, 5.0f) + itemLine.transform.localPosition;
			winRot = Quaternion.identity;
		}

		cell1 = GetCell (1);
		cell2 = GetCell (5);
		cell3 = GetCell (9);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			winPos = Vector3.zero + itemLine.transform.localPosition;
			// Diagonals pass through the centre, so only the rotation differs between the two.
			winRot = Quaternion.Euler (0.0f, -45.0f, 0.0f);
		}

		cell1 = GetCell (3);
		cell2 = GetCell (5);
		cell3 = GetCell (7);
		p1 = GetPlayer(cell1);
		p2 = GetPlayer(cell2);
		p3 = GetPlayer(cell3);
		if (p1 != enPlayer.PLAYER_NONE && p1 == p2 && p2 == p3) {
			playerWon = p1;
			winPos = Vector3.zero + itemLine.transform.localPosition;
			winRot = Quaternion.Euler(0.0f, 45.0f, 0.0f);
		}

		// Several lines can match in one pass; the last matching line in the order above sets
		// winPos and winRot, and X is checked before O.
		if (playerWon == enPlayer.PLAYER_X) {
			winLine.transform.localPosition = winPos;
			winLine.transform.localRotation = winRot;
			winLine.SetActive (true);
			ended = true;
			
			// Trigger event
			if(onPlayerXWon != null) {
				onPlayerXWon(this);
			}
			
			return true;
		}
		else if (playerWon == enPlayer.PLAYER_O) {
			winLine.transform.localPosition = winPos;
			winLine.transform.localRotation = winRot;
			winLine.SetActive (true);
			ended = true;
			
			// Trigger event
			if(onPlayerOWon != null) {
				onPlayerOWon(this);
			}
		
			return true;
		}
		else if(turns == 0) {
			ended = true;
			
			// Trigger event
			if(onMatchEnded != null) {
				onMatchEnded(this);
			}
			
			return true;
		}
		return false;
	}
	//! @brief Manage player selection request
	//! @param slection a view selection
	//! @return Selected cell
	public GameObject CellClicked(Ray selection) {
		RaycastHit[] hits = Physics.RaycastAll (selection);
		if (hits == null) {
			return null;
		}
		if (hits.Length == 0) {
			return null;
		}
		float minDist = float.MaxValue;
		GameObject cell = null;
		foreach (RaycastHit hit in hits) {
			// Keeps the nearest hit whose object name starts with Cell, so pieces or the line in
			// front of a cell do not block it.
			if ( (hit.distance<minDist) && hit.collider.gameObject.name.StartsWith("Cell")) {
				minDist = hit.distance;
				cell = hit.collider.gameObject;
			}
		}
		return cell;
	}
	//! @brief Player X request to play a cell
	//! @param a cell
	public void PlaceX(GameObject cell) {
		if (cell == null) {
			return;
		}
		if (!cell.name.StartsWith ("Cell")) {
			return;
		}
		
		Transform[] level = cell.GetComponentsInChildren<Transform> ();
		// The cell's own Transform is always in the result, so more than one entry means a piece
		// is already placed.
		if (level.Length > 1) {
			if(onPlaceXNotAllowed != null) {
				// trigger event
				onPlaceXNotAllowed(this, cell.name);
			}
			// cell busy
			return;
		}
		// A busy cell is rejected before the turn and end checks; the single bar evaluates both
		// operands, so CheckEndGame always runs here and can fire the end events on a finished
		// board.
		if (nextPlayer != enPlayer.PLAYER_X | CheckEndGame ()) {
			if(onPlaceXNotAllowed != null) {
				// trigger event
				onPlaceXNotAllowed(this, cell.name);
			}
			return;
		}
		
		
		GameObject piece = Instantiate (itemX, itemX.transform.position, itemX.transform.rotation);
		piece.transform.SetParent (cell.transform, false);
		
		// Trigger event
		if(onPlacedX != null) {
			onPlacedX(this, cell.name);
		}
		
		// O turn
		nextPlayer = enPlayer.PLAYER_O;
		
		turns--;
		
		// Runs after turns is decremented so that the ninth move with no line is reported as a
		// draw.
		CheckEndGame ();
		
	}

	//! @brief Player O request to play a cell
	//! @param a cell
	public void PlaceO(GameObject cell) {
		if (cell == null) {
			return;
		}
		if (!cell.name.StartsWith ("Cell")) {
			return;
		}
		
		Transform[] level = cell.GetComponentsInChildren<Transform>();
		if (level.Length > 1) {
			if(onPlaceONotAllowed != null) {
				// trigger event
				onPlaceONotAllowed(this, cell.name);
			}
			// cell busy
			return;
		}
		if (nextPlayer != enPlayer.PLAYER_O | CheckEndGame ()) {
			if(onPlaceONotAllowed != null) {
				// trigger event
				onPlaceONotAllowed(this, cell.name);
			}
			return;
		}
		
		GameObject piece = Instantiate (itemO, itemO.transform.position, itemO.transform.rotation);
		piece.transform.SetParent (cell.transform, false);
		
		// Trigger event
		if(onPlacedO != null) {
			onPlacedO(this, cell.name);
		}
		
		// X turn
		nextPlayer = enPlayer.PLAYER_X;
		
		turns--;
		
		CheckEndGame ();
		
	}
	//! @brief Reset the game state and clear the game board
	public void Clear() {
		foreach (Transform t in cells) {
			Transform[] level = t.GetComponentsInChildren<Transform> ();
			if (level == null) {
				return;
			}
			// Walks backwards and skips objects named Cell so the cell survives while its pieces
			// are destroyed.
			for (int i=level.Length-1; i>=0; i--) {
				if(level[i].gameObject.name.StartsWith("Cell")) {
					continue;
				}
				Destroy (level[i].gameObject);
			}
		}
		winLine.SetActive (false);
		playerWon = enPlayer.PLAYER_NONE;
		// Nine moves fill the board; the draw check relies on this count reaching zero.
		turns = 9;
		nextPlayer = enPlayer.PLAYER_X;
		ended = false;
	}

	void OnDestroy() {
		Clear ();
	}
}
