/*
 * Grows the object from zero to the scale it has when enabled, in nine timed steps, each time it
 * is enabled.
 */
using UnityEngine;
using System.Collections;

/**
 * @brief Animate letter appearance 
 */
public class LetterEffects : MonoBehaviour {

	private const float EXPAND_TIME = 0.5f;
	private const float EXPAND_TIME_DELTA = 0.05f;

	private Vector3 initialScale;
	
	private IEnumerator AnimateExpand() {
		int i = 0;
		int len = 9;
		while(i<len) {
			// The factor goes 0, 1/9 up to 8/9, so the exact starting scale is set after the loop.
			transform.localScale = Vector3.Slerp(Vector3.zero, initialScale, (float)i/len);
			yield return new WaitForSeconds (EXPAND_TIME_DELTA);
			i++;
		}
		transform.localScale = initialScale;
		yield return null;
	}

	//! @brief Show game piece
	void OnEnable() {
		initialScale = transform.localScale;
		StartCoroutine (AnimateExpand ());
	}
}
