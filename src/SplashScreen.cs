using System.Collections;
using UnityEngine;

public class SplashScreen : MonoBehaviour {
    public GameObject splashPanel;
    public PlayerNameInput playerNameInput;
    public NetManager netManager;

    private bool netReady;

    /// <summary>
    /// Shows the splash, then after two seconds opens the name panel if the network is already
    /// ready and the splash still shows.
    /// </summary>
    private IEnumerator ShowPanel()
    {
        splashPanel.SetActive(true);
        yield return new WaitForSeconds(2);

        if (netReady && splashPanel.activeInHierarchy)
        {
            playerNameInput.Show();
            splashPanel.SetActive(false);
        }
    }

    private void Awake()
    {
        netManager.onReady += NetManager_onReady;
        StartCoroutine(ShowPanel());
    }

    private void OnDestroy ()
    {
        netManager.onReady -= NetManager_onReady;
    }

    /// <summary>
    /// Handles a network that becomes ready while the splash is up. The active-panel check skips
    /// the switch once the splash is hidden.
    /// </summary>
    private void NetManager_onReady(NetManager netmanager)
    {
        netReady = true;
        if (splashPanel.activeInHierarchy)
        {
            playerNameInput.Show();
            splashPanel.SetActive(false);
        }        
    }
}
