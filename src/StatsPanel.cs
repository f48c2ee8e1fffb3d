/*
 * Shows the turn prompt and score line for the running match, reading player names from
 * PlayerMatchInput. Scores are never counted here. The win and draw methods overwrite the four
 * totals with the values passed in and rebuild the text, while Clear zeroes them.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsPanel : MonoBehaviour {
    public GameObject playerStatsPanel;
    public Text playerPrompt;
    public Text totalScore;
    public PlayerMatchInput playerMatchInput;
    public BoardController board;

    public int playerXWins;
    public int playerOWins;
    public int playerDraws;
    public int playerTotals;

    // Use this for initialization
    void Start () {
        playerStatsPanel.SetActive(false);
    }

    /// <summary>
    /// After X places, it is O's turn, so the prompt names player O; PlacedO does the reverse.
    /// </summary>
    public void PlacedX ()
    {
        playerPrompt.text = playerMatchInput.playerOName + " your turn";
    }

    public void PlacedO ()
    {
        playerPrompt.text = playerMatchInput.playerXName + " your turn";
    }

    public void Hide()
    {
        playerStatsPanel.SetActive(false);
    }

    /// <summary>
    /// If nextPlayer is neither X nor O, the previous prompt stays.
    /// </summary>
    public void ShowPrompt ()
    {
        UpdateScores();
        playerStatsPanel.SetActive(true);
        if (board.nextPlayer == BoardController.enPlayer.PLAYER_X)
        {
            playerPrompt.text = playerMatchInput.playerXName + " your turn";
        }
        else if (board.nextPlayer == BoardController.enPlayer.PLAYER_O)
        {
            playerPrompt.text = playerMatchInput.playerOName + " your turn";
        }
    }

    public void UpdateScores()
    {
        // For names "A" and "B" with scores 2, 1, 0 and 3 this gives "A: 2 wins, B: 1 wins", then
        // a second line "Draws: 0, Total matches: 3". A null name shows as empty.
        totalScore.text = playerMatchInput.playerXName + ": " + playerXWins + 
                            " wins, " +
                            playerMatchInput.playerOName + ": " + playerOWins + " wins" +
                            "\r\nDraws: " + playerDraws + ", Total matches: " + playerTotals;
    }

    public void ShowPlayerXWin (int scoreX, int scoreO, int scoreDraw, int scoreTotal)
    {
        playerPrompt.text = playerMatchInput.playerXName + " has WON";
        playerXWins = scoreX;
        playerOWins = scoreO;
        playerDraws = scoreDraw;
        playerTotals = scoreTotal;
        UpdateScores();
    }

    public void ShowPlayerOWin(int scoreX, int scoreO, int scoreDraw, int scoreTotal)
    {
        playerPrompt.text = playerMatchInput.playerOName + " has WON";
        playerXWins = scoreX;
        playerOWins = scoreO;
        playerDraws = scoreDraw;
        playerTotals = scoreTotal;
        UpdateScores();
    }

    public void ShowDrawGame(int scoreX, int scoreO, int scoreDraw, int scoreTotal)
    {
        playerPrompt.text = "Match ended in a draw";
        playerXWins = scoreX;
        playerOWins = scoreO;
        playerDraws = scoreDraw;
        playerTotals = scoreTotal;
        UpdateScores();
    }

    public void Clear()
    {
        // The score text is rebuilt after zeroing, so it reads zeros even while the panel is
        // hidden.
        playerPrompt.text = null;        
        playerXWins = 0;
        playerOWins = 0;
        playerDraws = 0;
        playerTotals = 0;
        UpdateScores();
    }
}
