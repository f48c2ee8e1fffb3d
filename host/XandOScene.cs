// The start's scene: what a Unity scene file holds for the game scripts in src/. Builds the objects
// with the real classes, sets every script's public fields, wires the buttons as the scene does,
// and gives the screen as text and the typed commands that work it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scene objects with the real classes, fills in every script's public fields and
/// wires its buttons, then serves the host loop as a text screen and a command line. Build must run
/// before the first Engine.Frame. Components added here stay pending until that frame wakes them,
/// so all the wiring is in place by their Awake and OnEnable. Screen and Command both walk the
/// panels recorded by Panel, seeing only those active in the hierarchy, and use the board and
/// camera kept in the fields.
/// </summary>
public class XandOScene {
	public BoardController board;
	public Camera cam;
	/// <summary>
	/// Every panel made through Panel, in creation order, which is the order that Screen prints
	/// them and Command searches them.
	/// </summary>
	public List<GameObject> panels = new List<GameObject>();

	//! @brief Builds the scene; its scripts wake on the first frame
	public static XandOScene Build() {
		XandOScene scene = new XandOScene();
		NetManager netManager = new GameObject("NetManager").AddComponent<NetManager>();

		GameObject boardObject = new GameObject("Board");
		BoardController board = scene.board = boardObject.AddComponent<BoardController>();
		board.cells = new Transform[9];
		// Cells go in groups of three that share x, with z stepping within a group: n=1 sits at
		// (-5,0,-5), n=2 at (-5,0,0) and n=4 at (0,0,-5). Screen prints each group as one row.
		for (int n = 1; n <= 9; n++) {
			GameObject cell = Child(boardObject, "Cell" + n);
			cell.transform.localPosition = new Vector3(-5.0f + 5.0f * ((n - 1) / 3), 0.0f, -5.0f + 5.0f * ((n - 1) % 3));
			// A 5 by 5 collider matches the 5-unit spacing, so the nine cells tile a 15 by 15
			// square with no gaps.
			cell.AddComponent<BoxCollider>().size = new Vector3(5.0f, 1.0f, 5.0f);
			board.cells[n - 1] = cell.transform;
		}
		board.itemLine = Child(boardObject, "ItemLine");
		board.winLine = Child(boardObject, "WinLine");
		board.itemX = new GameObject("Cross");
		board.itemX.AddComponent<LetterEffects>();
		board.itemO = new GameObject("Zero");
		board.itemO.AddComponent<LetterEffects>();

		Camera cam = scene.cam = new GameObject("Main Camera").AddComponent<Camera>();
		// The camera looks straight down from 20 units up with an orthographic half-height of 10,
		// so the whole board stays in view for the touch projection in Command.
		cam.transform.position = new Vector3(0.0f, 20.0f, 0.0f);
		cam.transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
		cam.orthographicSize = 10.0f;
		PlayerInput playerInput = cam.gameObject.AddComponent<PlayerInput>();
		playerInput.cam = cam;
		playerInput.board = board;
		playerInput.netManager = netManager;
		Light spotLight = new GameObject("Spot Light").AddComponent<Light>();
		spotLight.intensity = 1.0f;

		GameObject canvas = new GameObject("Canvas");
		GameObject splashPanel = scene.Panel(canvas, "SplashPanel");
		Widget<Text>(splashPanel, "Title").text = "XandO";
		GameObject namePanel = scene.Panel(canvas, "PlayerNamePanel");
		InputField nameField = Widget<InputField>(namePanel, "Name");
		Button continueButton = Widget<Button>(namePanel, "Continue");
		Button clearButton = Widget<Button>(namePanel, "Clear");
		Text nameStatus = Widget<Text>(namePanel, "Status");
		GameObject matchPanel = scene.Panel(canvas, "PlayerMatchPanel");
		Text matchStatus = Widget<Text>(matchPanel, "Status");
		Button playXButton = Widget<Button>(matchPanel, "Play X");
		Button cancelXButton = Widget<Button>(matchPanel, "Cancel X");
		Button playOButton = Widget<Button>(matchPanel, "Play O");
		Button cancelOButton = Widget<Button>(matchPanel, "Cancel O");
		Dropdown roomsList = Widget<Dropdown>(matchPanel, "Rooms");
		GameObject preGamePanel = scene.Panel(canvas, "PreGamePanel");
		// One placeholder texture fills both photo slots until something replaces it.
		Texture noPhoto = new Texture();
		RawImage xPhoto = Widget<RawImage>(preGamePanel, "X Photo");
		RawImage oPhoto = Widget<RawImage>(preGamePanel, "O Photo");
		xPhoto.texture = noPhoto;
		oPhoto.texture = noPhoto;
		Text xName = Widget<Text>(preGamePanel, "X Name");
		Text oName = Widget<Text>(preGamePanel, "O Name");
		GameObject statsPanel = scene.Panel(canvas, "StatsPanel");
		Text prompt = Widget<Text>(statsPanel, "Prompt");
		Text score = Widget<Text>(statsPanel, "Score");
		GameObject gameOverPanel = scene.Panel(canvas, "GameOverPanel");
		Text header = Widget<Text>(gameOverPanel, "Header");
		header.text = "Game over";
		Button playAgainButton = Widget<Button>(gameOverPanel, "Play again");
		Button exitButton = Widget<Button>(gameOverPanel, "Exit");

		// All the scripts share the Canvas object, which is not a panel, so Screen never lists
		// them.
		SplashScreen splash = canvas.AddComponent<SplashScreen>();
		PlayerNameInput nameInput = canvas.AddComponent<PlayerNameInput>();
		PlayerMatchInput matchInput = canvas.AddComponent<PlayerMatchInput>();
		PlayerPreGameInput preGame = canvas.AddComponent<PlayerPreGameInput>();
		StatsPanel stats = canvas.AddComponent<StatsPanel>();
		GameOverPanel gameOver = canvas.AddComponent<GameOverPanel>();
		XandOMatch match = canvas.AddComponent<XandOMatch>();

		// These fields are set before any frame has run, so each script sees them from its first
		// message.
		splash.splashPanel = splashPanel;
		splash.playerNameInput = nameInput;
		splash.netManager = netManager;
		nameInput.playerInputPanel = namePanel;
		nameInput.playerInput = nameField;
		nameInput.playerButton = continueButton;
		nameInput.statusText = nameStatus;
		nameInput.playerMatchInput = matchInput;
		matchInput.playerMatchPanel = matchPanel;
		matchInput.spotLight = spotLight;
		matchInput.statusText = matchStatus;
		matchInput.playXButton = playXButton;
		matchInput.playOButton = playOButton;
		matchInput.cancelXButton = cancelXButton;
		matchInput.cancelOButton = cancelOButton;
		matchInput.roomsList = roomsList;
		matchInput.playerNameInput = nameInput;
		matchInput.match = match;
		preGame.playerNameInput = nameInput;
		preGame.playerMatchInput = matchInput;
		preGame.match = match;
		preGame.playerPreGamePanel = preGamePanel;
		preGame.playerXPhoto = xPhoto;
		preGame.playerOPhoto = oPhoto;
		preGame.playerXName = xName;
		preGame.playerOName = oName;
		stats.playerStatsPanel = statsPanel;
		stats.playerPrompt = prompt;
		stats.totalScore = score;
		stats.playerMatchInput = matchInput;
		stats.board = board;
		gameOver.gameOverPanel = gameOverPanel;
		gameOver.headerText = header;
		match.playerMatchInput = matchInput;
		match.playerPreGameInput = preGame;
		match.board = board;
		match.statsPanel = stats;
		match.gameOverPanel = gameOver;
		match.playerInput = playerInput;
		match.netManager = netManager;

		// These are the hooks a scene's button events would hold; "click NAME" in Command invokes
		// them by the button object's name.
		continueButton.onClick.AddListener(nameInput.ContinueClicked);
		clearButton.onClick.AddListener(nameInput.Clear);
		playXButton.onClick.AddListener(matchInput.StartAsPlayerX);
		cancelXButton.onClick.AddListener(matchInput.CancelPlayerX);
		playOButton.onClick.AddListener(matchInput.StartAsPlayerO);
		cancelOButton.onClick.AddListener(matchInput.CancelPlayerO);
		playAgainButton.onClick.AddListener(gameOver.PlayAgainClicked);
		exitButton.onClick.AddListener(gameOver.ExitClicked);
		return scene;
	}

	private static GameObject Child(GameObject parent, string name) {
		GameObject child = new GameObject(name);
		// With worldPositionStays false, the local position set afterwards is taken relative to
		// the parent.
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	private static T Widget<T>(GameObject panel, string name) where T : Component, new() {
		return Child(panel, name).AddComponent<T>();
	}

	private GameObject Panel(GameObject canvas, string name) {
		GameObject panel = Child(canvas, name);
		panels.Add(panel);
		return panel;
	}

	//! @brief The active panels with their visible widgets, then the board
	public string Screen() {
		StringBuilder screen = new StringBuilder();
		// Only panels active in the hierarchy show, and within them only active widgets, each
		// object's own components first and then its children depth first.
		foreach (GameObject panel in panels.Where(p => p.activeInHierarchy)) {
			screen.AppendLine("== " + panel.name + " ==");
			foreach (MonoBehaviour widget in panel.GetComponentsInChildren<MonoBehaviour>()) {
				Text text = widget as Text;
				InputField field = widget as InputField;
				Dropdown dropdown = widget as Dropdown;
				// A Text with empty text prints nothing, and a button shows as its object's name
				// in brackets.
				if (text != null && !string.IsNullOrEmpty(text.text)) {
					screen.AppendLine(text.text);
				}
				else if (widget is Button) {
					screen.AppendLine("[" + widget.gameObject.name + "]");
				}
				else if (field != null) {
					screen.AppendLine(widget.gameObject.name + ": " + field.text);
				}
				else if (dropdown != null) {
					// With options A and B and value 1, this prints "Rooms: 0=A 1=B(picked)".
					screen.AppendLine(widget.gameObject.name + ":" + string.Concat(dropdown.options.Select((o, i) => " " + i + "=" + o.text + (i == dropdown.value ? "(picked)" : ""))));
				}
			}
		}
		screen.AppendLine("== Board ==");
		for (int row = 0; row < 3; row++) {
			// Cells 0-2, 3-5 and 6-8 each make one printed row.
			screen.AppendLine(string.Join(" ", board.cells.Skip(3 * row).Take(3).Select(cell => Mark(cell))));
		}
		if (board.winLine.activeInHierarchy) {
			screen.AppendLine("win line");
		}
		return screen.ToString();
	}

	private static string Mark(Transform cell) {
		// A cell reads X if its own object or any active descendant has a name containing Cross,
		// so a clone named Cross(Clone) counts. Cross is checked before Zero, and a cell with
		// neither shows a dot.
		string names = string.Concat(cell.GetComponentsInChildren<Transform>().Select(t => t.gameObject.name));
		return names.Contains("Cross") ? "X" : names.Contains("Zero") ? "O" : ".";
	}

	//! @brief Runs a typed command: type TEXT, click NAME, pick N or touch N; returns what went wrong, if anything
	public string Command(string line) {
		// For "click Play X" the verb is click and the argument is "Play X", so button names with
		// spaces work.
		string verb = line.Split(' ')[0];
		string argument = line.Substring(verb.Length).Trim();
		MonoBehaviour[] visible = panels.Where(p => p.activeInHierarchy).SelectMany(p => p.GetComponentsInChildren<MonoBehaviour>()).ToArray();
		InputField field = visible.OfType<InputField>().FirstOrDefault();
		Button button = visible.OfType<Button>().FirstOrDefault(b => b.gameObject.name == argument);
		Dropdown dropdown = visible.OfType<Dropdown>().FirstOrDefault();
		int n;
		// n stays 0 when the argument is not a number, which puts touch out of its 1 to 9 range.
		int.TryParse(argument, out n);
		// type puts the whole argument into the first visible input field; with no field visible
		// it falls through to the final "cannot" answer.
		if (verb == "type" && field != null) {
			field.text = argument;
		}
		else if (verb == "click" && button != null) {
			button.onClick.Invoke();
		}
		else if (verb == "click") {
			return argument + " is not a visible button";
		}
		else if (verb == "pick" && dropdown != null && n >= 0 && n < dropdown.options.Count) {
			dropdown.value = n;
		}
		else if (verb == "touch" && n >= 1 && n <= 9) {
			// The cell's centre goes through the camera to screen coordinates, where a real touch
			// would land. Engine.Frame empties Input.touches at its end, so only the scripts of
			// the next frame see this touch.
			Vector3 point = cam.WorldToScreenPoint(board.cells[n - 1].position);
			Input.touches = new Touch[] { new Touch { position = new Vector2(point.x, point.y) } };
		}
		else {
			return "cannot " + line;
		}
		// null means the command was carried out, and the host prints only non-null answers.
		return null;
	}
}
