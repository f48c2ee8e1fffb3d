/*
 * Obtains the player's display name, either from the Facebook SDK or typed into the input field,
 * and then opens the match panel. Show initializes the SDK if needed, and both InitCallback and
 * Show lead to LoginFB. LoginFB logs in when required and reaches GetFBName, directly or through
 * AuthCallback. FBNameCallback stores the name from the Graph "/me" reply and swaps panels.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerNameInput : MonoBehaviour {
    public GameObject playerInputPanel;
    public InputField playerInput;
    public Button playerButton;
    public Text statusText;
    public PlayerMatchInput playerMatchInput;

    public string playerName;

    private IDictionary<string, string> fields = new Dictionary<string, string>();

    void Awake()
    {
        playerInputPanel.SetActive(false);
    }

    //using FB name
    private void FBNameCallback(IGraphResult result)
    {
        // Both id and name must be present. Any error, cancel or empty reply leaves the panel open
        // for typed input.
        if (result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled && !string.IsNullOrEmpty(result.RawResult))
        {
            string id = null;
            string name = null;

            Utilities.TryGetValue(result.ResultDictionary, "id", out id);
            Utilities.TryGetValue(result.ResultDictionary, "name", out name);

            if (id != null && name != null)
            {
                playerName = name;
                Hide();
                playerMatchInput.Show();
            }                        
        }
    }

    private void GetFBName()
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }
        // The dictionary is reused across requests, so it is cleared first; Add would throw on a
        // second "fields" key.
        fields.Clear();
        fields.Add("fields", "id,name");
        FB.API("/me", HttpMethod.GET, FBNameCallback, fields);
    }

    private void AuthCallback(ILoginResult result)
    {
        if (result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled && !string.IsNullOrEmpty(result.RawResult))
        {
            GetFBName();
        }
    }

    private void LoginFB()
    {
        if (FB.IsLoggedIn)
        {
            GetFBName();
        }
        else
        {
            List<string> perms = new List<string>() { "public_profile", "email" };
            FB.LogInWithReadPermissions(perms, AuthCallback);
        }
    }

    private void InitCallback ()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            LoginFB();
        }
    }

    /// <summary>
    /// Freezes game time while the SDK hides the game and resumes normal speed when the game is
    /// shown again.
    /// </summary>
    private void OnHideUnity (bool isGameShown)
    {
        if (isGameShown)
        {
            Time.timeScale = 1.0f;
        }
        else
        {
            Time.timeScale = 0.0f;
        }
    }

    public void Hide()
    {
        playerInputPanel.SetActive(false);
    }

    public void Show()
    {
        playerInputPanel.SetActive(true);
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
            LoginFB();
        }        
    }

    /// <summary>
    /// Resets the typed name and retries the SDK login, which on success hands over to the match
    /// panel again.
    /// </summary>
    public void Clear()
    {
        playerName = null;
        playerInput.text = string.Empty;
        playerButton.gameObject.SetActive(true);
        statusText.text = string.Empty;
        LoginFB();
    }

    public void ContinueClicked()
    {
        statusText.text = "Name entered";
        // The typed text is taken as it is, including an empty string.
        playerName = playerInput.text;
        playerButton.gameObject.SetActive(false);
        playerMatchInput.Show();
        playerInputPanel.SetActive(false);
    }
}
