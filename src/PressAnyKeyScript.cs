/*
 * Blinks a sprite between white and clear every blinkingRate seconds while isOn; timeCounter
 * starts at -1 so the first step toggles at once.
 */
using UnityEngine;

public class PressAnyKeyScript : MonoBehaviour {
  public SpriteRenderer renderer;
  public float blinkingRate;
  float timeCounter = -1;
  public bool isOn = true;
  void FixedUpdate () {
		if (!isOn){
			return;
		}
    if (timeCounter < 0) {
      timeCounter = blinkingRate;
      renderer.color = renderer.color == Color.white ? Color.clear : Color.white;
    }
    timeCounter -= Time.fixedDeltaTime;
  }
}
