/*
 * On enable, resets scale to startScale and tweens it with iTween to endScale; without bEveryYime,
 * it plays only while bTriggered is still false.
 */
using UnityEngine;

public class TweenPulse : MonoBehaviour {

	public float time = 1;
	public float startScale = 0.5f;
	public float endScale = 1.5f;
	public iTween.EaseType easeType = iTween.EaseType.easeInOutQuad;
	public float delay = 0;
	public iTween.LoopType loopType;
	public bool bEveryYime = false;
	public bool bTriggered = false;
	
	void OnEnable() {
		if (bEveryYime || !bTriggered) {
			transform.localScale = Vector3.one * startScale;
			iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", Vector3.one * endScale,
			"time", time,
			"easetype", easeType,
			"delay", delay,
			"looptype", loopType)
			);
			// Marks the pulse as played, so later enables skip it.
			bTriggered = true;
		}
	}
}
