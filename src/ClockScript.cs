/*
 * Shows a countdown clock: StartClock reveals it and loads the time, each fixed step subtracts
 * from the time and shows the sprite matching the fraction left, and once it reaches zero EndClock
 * hides it and runs the callback.
 */
using UnityEngine;
using DG.Tweening;

public class ClockScript : MonoBehaviour {

  float maxTime;
  float timeCounter;
  System.Action callback;
  bool running = false;
  public Sprite[] sprites;
  public SpriteRenderer renderer;

  public void Awake () {
    renderer.color = Color.clear;
  }

  public void StartClock (float time, System.Action callback = null) {
    running = true;
    maxTime = timeCounter = time;
    this.callback = callback ?? (() => { });
    renderer.color = Color.white;

  }

  public void EndClock () {
    running = false;
    renderer.color = Color.clear;

    if (callback != null) {
      callback();
    }
  }
  public void FixedUpdate () {
    if (!running) {
      return;
    }

    if (timeCounter <= 0) {
      EndClock ();
      return;
    }

    timeCounter -= Time.fixedDeltaTime;
    // Example: with 8 sprites and 2.5 of 10 s left, the index is floor(8 × 0.25) = 2; Max keeps a
    // negative remainder at index 0.
    renderer.sprite = sprites[Mathf.Max (Mathf.FloorToInt (sprites.Length * (timeCounter / maxTime)), 0)];

  }
}
