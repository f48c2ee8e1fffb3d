/*
 * Coordinates one match between the local board, the NetManager and the UI panels. Local moves and
 * results from BoardController are sent to the network. Network events place remote moves, show
 * scores and the game-over panel, and are re-raised as this class's own events for
 * PlayerMatchInput. Control runs through host or join, announcements, the pre-game panel,
 * MatchStart, a begin event, moves, and a win or draw with scores, then either another match or a
 * full reset.
 */
using UnityEngine;

public class XandOMatch : MonoBehaviour {
    public delegate void MatchPlayerCallback (XandOMatch match, string playerName);
    public event MatchPlayerCallback onPlayerXAnnounced;
    public event MatchPlayerCallback onPlayerOAnnounced;
    public delegate void MatchCallback(XandOMatch match);
    public event MatchCallback onMatchStarted;
    public event MatchCallback onMatchEnded;
    public event MatchCallback onPlayerXRejected;
    public event MatchCallback onPlayerORejected;
    public event MatchCallback onGameEnded;
    public PlayerMatchInput playerMatchInput;
    public PlayerPreGameInput playerPreGameInput;
    public BoardController board;
    public StatsPanel statsPanel;
    public GameOverPanel gameOverPanel;
    public PlayerInput playerInput;
    public NetManager netManager;

    void Start ()
    {
        // Handlers attach in Start, so anything the board, panels or network raise before this
        // Start runs is not handled here.
        board.onPlacedX += PlayerXPlayed;
        board.onPlacedO += PlayerOPlayed;
        board.onPlayerXWon += PlayerXWon;
        board.onPlayerOWon += PlayerOWon;
        board.onMatchEnded += MatchEnded;
        playerPreGameInput.onPreGameOver += PlayerPreGameInput_onPreGameOver;
        gameOverPanel.onPlayAgain += GameOverPanel_onPlayAgain;
        gameOverPanel.onTimeout += GameOverPanel_onTimeout;
        // Exit and timeout share one handler, so both return to the lobby in the same way.
        gameOverPanel.onExit += GameOverPanel_onTimeout;
        netManager.onPlayerHost += NetPlayerHost;
        netManager.onPlayerHostFailed += NetPlayerHostFailed;
        netManager.onPlayerJoin += NetPlayerJoin;
        netManager.onPlayerJoinFailed += NetPlayerJoinFailed;
        netManager.onAnnouncePreGame += NetManager_onAnnouncePreGame;
        netManager.onMatchBegin += NetMatchBegin;
        netManager.onPlayerXWon += NetPlayerXWon;
        netManager.onPlayerOWon += NetPlayerOWon;
        netManager.onMatchEnd += NetMatchEnd;
        netManager.onPlayerXTurn += NetPlayerXHasPlayed;
        netManager.onPlayerOTurn += NetPlayerOHasPlayed;
        netManager.onGameEnded += NetGameEnded;
    }

    void OnDestroy ()
    {
        // Removes exactly the subscriptions made in Start, so any handler added there needs its
        // removal here.
        board.onPlacedX -= PlayerXPlayed;
        board.onPlacedO -= PlayerOPlayed;
        board.onPlayerXWon -= PlayerXWon;
        board.onPlayerOWon -= PlayerOWon;
        board.onMatchEnded -= MatchEnded;
        playerPreGameInput.onPreGameOver -= PlayerPreGameInput_onPreGameOver;
        gameOverPanel.onPlayAgain -= GameOverPanel_onPlayAgain;
        gameOverPanel.onTimeout -= GameOverPanel_onTimeout;
        gameOverPanel.onExit -= GameOverPanel_onTimeout;
        netManager.onPlayerHost -= NetPlayerHost;
        netManager.onPlayerHostFailed -= NetPlayerHostFailed;
        netManager.onPlayerJoin -= NetPlayerJoin;
        netManager.onPlayerJoinFailed -= NetPlayerJoinFailed;
        netManager.onAnnouncePreGame -= NetManager_onAnnouncePreGame;
        netManager.onMatchBegin -= NetMatchBegin;
        netManager.onPlayerXWon -= NetPlayerXWon;
        netManager.onPlayerOWon -= NetPlayerOWon;
        netManager.onMatchEnd -= NetMatchEnd;
        netManager.onPlayerXTurn -= NetPlayerXHasPlayed;
        netManager.onPlayerOTurn -= NetPlayerOHasPlayed;
        netManager.onGameEnded -= NetGameEnded;
    }

    /// <summary>
    /// The board is cleared before input is enabled, and ShowPrompt then reads the board's next
    /// player for the turn prompt.
    /// </summary>
    private void Begin()
    {
        board.Clear();
        playerInput.gameInProgress = true;
        statsPanel.ShowPrompt();
    }

    /// <summary>
    /// Returns to the lobby: it stops input, zeroes and hides the stats, clears the NetManager and
    /// reopens the match panel through PlayerMatchInput.Clear.
    /// </summary>
    private void GameOverPanel_onTimeout (GameOverPanel gop)
    {
        playerInput.gameInProgress = false;
        statsPanel.Clear();
        statsPanel.Hide();
        netManager.Clear();
        playerMatchInput.Clear();
    }

    /// <summary>
    /// Playing again is left to the network. Here NextMatch is only requested, and the board
    /// restarts only when NetMatchBegin runs with playAgain set.
    /// </summary>
    private void GameOverPanel_onPlayAgain (GameOverPanel gop)
    {
        netManager.NextMatch();
    }

    private void PlayerPreGameInput_onPreGameOver (PlayerPreGameInput preGameInput)
    {
        netManager.MatchStart();
    }

    private void NetManager_onAnnouncePreGame (NetManager netmanager)
    {
        playerPreGameInput.Show(playerMatchInput.playerXName, playerMatchInput.playerOName);
    }

    private void NetPlayerHost(NetManager netManager, string playerXName)
    {
        // Each network announce or failure is re-raised only if there are subscribers;
        // PlayerMatchInput subscribes in its Awake.
        if (onPlayerXAnnounced != null)
        {
            onPlayerXAnnounced(this, playerXName);
        }        
    }

    private void NetPlayerHostFailed(NetManager netmanager)
    {
        if (onPlayerXRejected != null)
        {
            onPlayerXRejected(this);
        }        
    }

    private void NetPlayerJoin(NetManager netManager, string playerOName)
    {
        if (onPlayerOAnnounced != null)
        {
            onPlayerOAnnounced(this, playerOName);
        }
    }

    private void NetPlayerJoinFailed (NetManager netmanager)
    {
        if (onPlayerORejected != null)
        {
            onPlayerORejected(this);
        }        
    }

    private void NetPlayerXHasPlayed(NetManager netManager, string cellName)
    {
        // Unknown cell names from the network are ignored rather than placed.
        GameObject cell = board.GetCell(cellName);
        if (cell == null) return;

        board.PlaceX(cell);
    }

    private void NetPlayerOHasPlayed(NetManager netManager, string cellName)
    {
        GameObject cell = board.GetCell(cellName);
        if (cell == null) return;

        board.PlaceO(cell);
    }

    private void NetMatchBegin(NetManager netManager)
    {
        // The begin event starts the board only while gameOverPanel.playAgain is true; otherwise
        // it is ignored.
        if (gameOverPanel.playAgain)
        {
            Begin();
            if (onMatchStarted != null)
            {
                onMatchStarted(this);
            }
        }
    }

    private void NetPlayerXWon(NetManager netManager, int scoreX, int scoreO, int scoreDraw, int scoreTotal)
    {
        // Stats are updated from the network's totals before onMatchEnded is raised and the
        // game-over panel opens. The other two result handlers keep the same order.
        statsPanel.ShowPlayerXWin(scoreX, scoreO, scoreDraw, scoreTotal);
        if (onMatchEnded != null)
        {
            onMatchEnded(this);
        }
        gameOverPanel.Show();
    }

    private void NetPlayerOWon(NetManager netManager, int scoreX, int scoreO, int scoreDraw, int scoreTotal)
    {
        statsPanel.ShowPlayerOWin(scoreX, scoreO, scoreDraw, scoreTotal);
        if (onMatchEnded != null)
        {
            onMatchEnded(this);
        }
        gameOverPanel.Show();
    }

    private void NetMatchEnd(NetManager netManager, int scoreX, int scoreO, int scoreDraw, int scoreTotal)
    {
        statsPanel.ShowDrawGame(scoreX, scoreO, scoreDraw, scoreTotal);
        if (onMatchEnded != null)
        {
            onMatchEnded(this);
        }
        gameOverPanel.Show();
    }

    private void NetGameEnded (NetManager netManager)
    {
        // Unlike the timeout path, this also clears the board and the game-over panel but leaves
        // the NetManager alone, then raises onGameEnded.
        board.Clear();
        playerInput.gameInProgress = false;
        statsPanel.Clear();
        statsPanel.Hide();
        playerMatchInput.Clear();
        gameOverPanel.Clear();
        if (onGameEnded != null)
        {
            onGameEnded(this);
        }
    }

    private void PlayerXPlayed(BoardController board, string cellName)
    {
        // The prompt moves to O before the move is sent on.
        statsPanel.PlacedX();
        netManager.PlayX(cellName);
    }

    private void PlayerOPlayed(BoardController board, string cellName)
    {
        statsPanel.PlacedO();
        netManager.PlayO(cellName);
    }

    private void PlayerXWon(BoardController board)
    {
        // Input stops at once. The score display changes only in NetPlayerXWon, from the totals
        // the network supplies.
        playerInput.gameInProgress = false;
        netManager.PlayerXWins();
    }

    private void PlayerOWon (BoardController board)
    {
        playerInput.gameInProgress = false;
        netManager.PlayerOWins();
    }

    private void MatchEnded(BoardController board)
    {
        playerInput.gameInProgress = false;
        netManager.DrawGame();
    }

    public bool HostGame(string playerName)
    {
        return netManager.HostGame(playerName);
    }

    /// <summary>
    /// Cancelling a host and cancelling a join both clear the NetManager in the same way.
    /// </summary>
    public void CancelHost()
    {
        netManager.Clear();
    }

    public bool JoinGame(string roomName, string playerName)
    {
        return netManager.JoinGame(roomName, playerName);
    }

    public void CancelJoin ()
    {
        netManager.Clear();
    }
}
