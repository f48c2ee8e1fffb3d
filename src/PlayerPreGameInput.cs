/*
 * Shows both player names on the pre-game panel for about five seconds. It then closes the panel,
 * restores the placeholder photos and raises onPreGameOver, which XandOMatch answers by calling
 * NetManager.MatchStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerPreGameInput : MonoBehaviour {
    public PlayerNameInput playerNameInput;
    public PlayerMatchInput playerMatchInput;
    public XandOMatch match;

    public delegate void PreGameCallback(PlayerPreGameInput preGameInput);
    public event PreGameCallback onPreGameOver;

    public GameObject playerPreGamePanel;
    public RawImage playerXPhoto;
    public RawImage playerOPhoto;
    public Text playerXName;
    public Text playerOName;

    private FBFriend playerX;
    private FBFriend playerO;
    private Texture noPhoto;

    private IDictionary<string, string> fields = new Dictionary<string, string>();
    // Use this for initialization
    void Awake () {
        // The photo set in the scene is kept as the placeholder that is restored after each
        // showing.
        noPhoto = playerXPhoto.texture;
        fields.Add("fields", "url");
        playerPreGamePanel.SetActive(false);
    }

    private IEnumerator ShowProfiles ()
    {
        // The deadline is wall-clock time checked about once a second, so closing lags it by under
        // a second.
        System.DateTime dtClose = System.DateTime.Now.Add(new System.TimeSpan(0, 0, 5));
        playerXName.text = playerX.name;
        playerOName.text = playerO.name;
        playerPreGamePanel.SetActive(true);

        yield return new WaitForSeconds(0.01f);

        while (dtClose > System.DateTime.Now)
        {
            yield return new WaitForSeconds(1);
        }
        yield return null;

        playerPreGamePanel.SetActive(false);
        playerXPhoto.texture = noPhoto;
        playerOPhoto.texture = noPhoto;
        if (onPreGameOver != null)
        {
            onPreGameOver(this);
        }
    }

    public void Show(string playerX, string playerO)
    {
        // Each name is wrapped in an FBFriend with an empty first argument.
        this.playerX = new FBFriend(string.Empty, playerX);
        this.playerO = new FBFriend(string.Empty, playerO);
        StartCoroutine(ShowProfiles());
    }
}
