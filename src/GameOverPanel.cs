using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/**
 * @brief Game Over panel GUI logic
 */
public class GameOverPanel : MonoBehaviour {
	public delegate void GameOverCallback(GameOverPanel gop);
	//! @brief Timeout in seconds for show replay
	private const int TIMEOUTSECS = 10;
	private const float TIMEOUT_WAITFORSECONDS = 0.1f; // in secs
	/// <summary>
	/// Ninety steps of 0.1 s give about nine seconds of waiting before the panel closes itself.
	/// </summary>
	private const int TIMEOUT_FRACSECS = 90; // about 90*0.1f=9secs
	//! @brief Panel GUI
	public GameObject gameOverPanel;
	//! @brief Panel header
	public Text headerText;
	//! @brief User replay required
	public bool playAgain;
	//! @brief User exit required
	private bool exit;
	//! @brief Timeout task
	private Coroutine inputTimeout;


	// Event
	//! @brief Panel timed out without user input
	public event GameOverCallback onTimeout;
	//! @brief User request to play again
	public event GameOverCallback onPlayAgain;
	//! @brief User request to exit
	public event GameOverCallback onExit;

	//! @brief Initialize panel state
	void Awake() {
		// Starting with playAgain true keeps a stray timer loop from closing a panel that was
		// never shown.
		playAgain = true;
		exit = false;
		gameOverPanel.SetActive (false);
	}

	//! @brief Set timer to close panel 
	private IEnumerator InputTimeout() {
		int i = 0;
		while (i<TIMEOUT_FRACSECS) {
			if (playAgain || exit) {
				break;
			}
			yield return new WaitForSeconds(TIMEOUT_WAITFORSECONDS);
			// Counts down from 10: after step i the header shows 10 minus i times 0.1 truncated,
			// e.g. step 25 shows 8s.
			headerText.text = "Game over (" + (TIMEOUTSECS-(int)(i*TIMEOUT_WAITFORSECONDS)) + "s)";
			i++;
		}
		// A click during the last wait stops the coroutine, so the timeout event fires only when
		// neither button was used.
		if (!playAgain && !exit) {
			gameOverPanel.SetActive(false);
			inputTimeout = null;
			if(onTimeout != null) {
				onTimeout(this);
			}
		}
		yield return null;
	}

	//! @brief User triggered play again
	public void PlayAgainClicked() {
		playAgain = true;
		if (inputTimeout != null) {
			StopCoroutine (inputTimeout);
			inputTimeout = null;
		}
		gameOverPanel.SetActive (false);
		if (onPlayAgain != null) {
			onPlayAgain(this);
		}
	}
	//! @brief User triggered exit
	public void ExitClicked() {
		exit = true;
		if (inputTimeout != null) {
			StopCoroutine (inputTimeout);
			inputTimeout = null;
		}
		gameOverPanel.SetActive (false);
		if (onExit != null) {
			onExit(this);
		}
	}
	//! @brief Show panel
	public void Show() {
		// A running timer means the panel is already shown; a second call does nothing.
		if (inputTimeout != null) {
			return;
		}
		playAgain = false;
		exit = false;
		gameOverPanel.SetActive (true);
		inputTimeout = StartCoroutine (InputTimeout ());
	}

	//! @brief Clear user input, stop the timer and hide the panel
	public void Clear() {
		playAgain = true;
		exit = false;
		if (inputTimeout != null) {
			StopCoroutine (inputTimeout);
			inputTimeout = null;
		}
		gameOverPanel.SetActive (false);
	}
}
