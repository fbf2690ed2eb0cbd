/*
 * Bounces the title down from y = 4 into place and loads scene 1 while any key is held.
 */
using UnityEngine;
using DG.Tweening;

public class MainMenuScript : MonoBehaviour {

  void Start () {
    float y = transform.position.y;
    transform.position = Vector3.up * 4;
    transform.DOMoveY (y, 2f).SetEase (Ease.OutBounce);
  }

  void Update () {
    if (Input.anyKey) {
      Application.LoadLevel (1);
    }
  }
}
