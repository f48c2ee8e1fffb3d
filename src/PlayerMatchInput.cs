/*
 * Runs the lobby panel where the local player hosts as X or joins a listed room as O. Awake hooks
 * the match's announce and reject events and the room-list update, and RoomsListed rebuilds the
 * dropdown and reconciles the four buttons with the room count. The buttons' active flags are the
 * shared state: Play hidden with Cancel visible marks a side the player is waiting on. The Start
 * and Cancel methods forward to the match.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerMatchInput : MonoBehaviour {
    private const int MAX_ROOMS = 10;

    public GameObject playerMatchPanel;
    public Light spotLight;
    public Text statusText;
    public Button playXButton;
    public Button playOButton;
    public Button cancelXButton;
    public Button cancelOButton;
    public Dropdown roomsList;
    public PlayerNameInput playerNameInput;
    public XandOMatch match;

    public string playerXName;
    public string playerOName;

    /// <summary>
    /// Stores the name and hides this side's buttons. The panel closes and the light returns to
    /// full only once both names are non-null, so a host, whose playerOName StartAsPlayerX nulled,
    /// keeps the panel until O is announced.
    /// </summary>
    private void PlayerXAnnounced(XandOMatch match, string playerX)
    {
        statusText.text = "Player X found";
        playerXName = playerX;
        playXButton.gameObject.SetActive(false);
        cancelXButton.gameObject.SetActive(false);

        if (playerXName != null && playerOName != null)
        {
            playerMatchPanel.SetActive(false);
            spotLight.intensity = 1.0f;
        }
    }

    private void PlayerOAnnounced(XandOMatch match, string playerO)
    {
        statusText.text = "Player O found";
        playerOName = playerO;
        playOButton.gameObject.SetActive(false);
        cancelOButton.gameObject.SetActive(false);

        if (playerXName != null && playerOName != null)
        {
            playerMatchPanel.SetActive(false);
            spotLight.intensity = 1.0f;
        }
    }

    /// <summary>
    /// Re-shows this side's buttons, then runs RoomsListed so the other buttons again match the
    /// current room list.
    /// </summary>
    private void PlayerXRejected(XandOMatch match)
    {
        statusText.text = "Player X taken, please select player O to continue";
        
        playXButton.gameObject.SetActive(true);
        cancelXButton.gameObject.SetActive(true);
        RoomsListed(match.netManager);
    }

    private void PlayerORejected(XandOMatch match)
    {
        statusText.text = "Player O taken, please select player X to continue";
        
        playOButton.gameObject.SetActive(true);
        cancelOButton.gameObject.SetActive(true);
        RoomsListed(match.netManager);
    }

    /// <summary>
    /// Handlers stay attached while the object is disabled; OnDestroy removes the same five.
    /// </summary>
    private void Awake()
    {
        match.onPlayerXAnnounced += PlayerXAnnounced;
        match.onPlayerOAnnounced += PlayerOAnnounced;
        match.onPlayerXRejected += PlayerXRejected;
        match.onPlayerORejected += PlayerORejected;
        match.netManager.onRoomsListed += RoomsListed;
        playerMatchPanel.SetActive(false);
    }

    void OnEnable()
    {
        RoomsListed(match.netManager);        
    }

    void OnDisable()
    {
        // Unity's null test is also true for a destroyed light, so this skips restoring intensity
        // during teardown.
        if (spotLight != null)
        {
            spotLight.intensity = 1.0f;
        }        
    }

    void OnDestroy()
    {
        match.onPlayerXAnnounced -= PlayerXAnnounced;
        match.onPlayerOAnnounced -= PlayerOAnnounced;
        match.onPlayerXRejected -= PlayerXRejected;
        match.onPlayerORejected -= PlayerORejected;
        match.netManager.onRoomsListed -= RoomsListed;
    }

    public void Show()
    {
        statusText.text = "Hello " + playerNameInput.playerName;
        // Half of the full 1.0 that an announcement or OnDisable sets back, however often Clear and
        // CancelPlayerO call Show again.
        spotLight.intensity = 0.5f;
        playXButton.gameObject.SetActive( true );
        // The O buttons appear only when the dropdown holds at least one room, since joining reads
        // the selected entry.
        playOButton.gameObject.SetActive( roomsList.options.Count > 0 );
        cancelXButton.gameObject.SetActive( true );
        cancelOButton.gameObject.SetActive( roomsList.options.Count > 0 );
        playerMatchPanel.SetActive(true);
    }

    /// <summary>
    /// Runs on every room-list update, on enable and after a rejection. It refills the dropdown
    /// from netManager.Rooms, then sets each side's buttons by three cases: no rooms, MAX_ROOMS or
    /// more, or in between.
    /// </summary>
    private void RoomsListed(NetManager netManager)
    {
        roomsList.ClearOptions();
        List<string> options = netManager.Rooms;
        roomsList.AddOptions(options);

        // With no rooms there is nothing to join. A visible Cancel O triggers CancelJoin; if only
        // Play O shows, both O buttons are hidden; if neither shows, nothing changes.
        if (options.Count == 0)
        {
            if (!playOButton.gameObject.activeInHierarchy)
            {
                if (cancelOButton.gameObject.activeInHierarchy)
                {
                    match.CancelJoin();
                }
            }
            else if (cancelOButton.gameObject.activeInHierarchy)
            {
                match.CancelJoin();
            }
            else
            {
                playOButton.gameObject.SetActive(false);
                cancelOButton.gameObject.SetActive(false);
            }

            // On the X side, a visible Play X gets its Cancel X back. A waiting host, with Play X
            // hidden and Cancel X visible, is cancelled through CancelHost. With both hidden, both
            // are shown again.
            if (playXButton.gameObject.activeInHierarchy)
            {
                cancelXButton.gameObject.SetActive(true);
            }
            else if (cancelXButton.gameObject.activeInHierarchy)
            {
                match.CancelHost();
            }
            else
            {
                playXButton.gameObject.SetActive(true);
                cancelXButton.gameObject.SetActive(true);
            }
        }
        else if (netManager.Rooms.Count >= MAX_ROOMS)
        {
            if (playOButton.gameObject.activeInHierarchy)
            {
                cancelOButton.gameObject.SetActive(true);
            }
            else if (cancelOButton.gameObject.activeInHierarchy)
            {
                match.CancelJoin();
            }
            else
            {
                playOButton.gameObject.SetActive(true);
                cancelOButton.gameObject.SetActive(true);
            }

            if (playXButton.gameObject.activeInHierarchy)
            {
                playXButton.gameObject.SetActive(false);
                cancelXButton.gameObject.SetActive(false);
            }
        }
        else
        {
            // Between 1 and MAX_ROOMS - 1 rooms both sides are offered again. A side with Play
            // hidden and Cancel visible is left waiting, untouched.
            if (playOButton.gameObject.activeInHierarchy)
            {
                cancelOButton.gameObject.SetActive(true);
            }
            else if (!cancelOButton.gameObject.activeInHierarchy)
            {
                playOButton.gameObject.SetActive(true);
                cancelOButton.gameObject.SetActive(true);
            }

            if (playXButton.gameObject.activeInHierarchy)
            {
                cancelXButton.gameObject.SetActive(true);
            }
            else if (!cancelXButton.gameObject.activeInHierarchy)
            {
                playXButton.gameObject.SetActive(true);
                cancelXButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Refuses at MAX_ROOMS or more. Otherwise it records the local name and hides Play X and both
    /// O buttons, leaving Cancel X so the host can withdraw, then asks the match to host.
    /// </summary>
    public void StartAsPlayerX()
    {
        int roomsCount = match.netManager.Rooms.Count;
        if (roomsCount >= MAX_ROOMS)
        {
            statusText.text = "Many games are already present, please Play as O";
            return;
        }

        statusText.text = "Player X selected, waiting for Player O";
        playerXName = playerNameInput.playerName;
        playerOName = null;
        playXButton.gameObject.SetActive(false);
        playOButton.gameObject.SetActive(false);
        cancelOButton.gameObject.SetActive(false);

        // On a false return the name is cleared and the buttons are restored from roomsCount,
        // which was read before hosting; the O buttons return only if rooms existed.
        if (!match.HostGame(playerXName))
        {
            //host failed
            playerXName = null;
            playXButton.gameObject.SetActive(true);
            playOButton.gameObject.SetActive(roomsCount > 0);
            cancelOButton.gameObject.SetActive(roomsCount > 0);
            statusText.text = "Could not start game as Player X";
        }
    }

    public void CancelPlayerX()
    {
        match.CancelHost();
        Clear();
    }

    public void StartAsPlayerO()
    {
        statusText.text = "Player O selected, waiting for Player X";
        
        int roomsCount = match.netManager.Rooms.Count;
        if (roomsCount == 0)
        {
            statusText.text = "No rooms available, please Start as X";
            return;
        }

        playerXName = null;
        playerOName = playerNameInput.playerName;
        playXButton.gameObject.SetActive(false);
        playOButton.gameObject.SetActive(false);
        cancelXButton.gameObject.SetActive(false);

        string roomName = roomsList.options[roomsList.value].text;
        if (!match.JoinGame(roomName, playerOName))
        {
            //join failed
            playerOName = null;
            playXButton.gameObject.SetActive(true);
            playOButton.gameObject.SetActive(roomsCount > 0);
            cancelXButton.gameObject.SetActive(true);
            statusText.text = "Could not join game as Player O";
        }
    }

    /// <summary>
    /// Unlike Clear, this keeps the stored names and only reopens the panel through Show.
    /// </summary>
    public void CancelPlayerO()
    {
        match.CancelJoin();
        Show();
    }

    public void Clear()
    {
        playerXName = null;
        playerOName = null;
        statusText.text = "Start as player X or as player O";
        Show();
    }
}
