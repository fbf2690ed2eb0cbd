/*
 * Cycles a background fan's sprites: Start takes team one's frames left of x = 0, else team two's,
 * and randomizes the first frame and the first delay so fans stay out of step; then every fps
 * seconds the next frame shows, wrapping at the end.
 */
using UnityEngine;
using DG.Tweening;

public class BGFanScript : MonoBehaviour {

  public Sprite[] teamOne;
  public Sprite[] teamTwo;
  Sprite[] currentTeam;

  public bool isTeamTwo;
  [Range(0, 1)]
  public float fps;
  float timeCounter;
  int currentFrame;
  SpriteRenderer sprRend;

  void Start () {
    currentTeam = (Sprite[]) (transform.position.x < 0 ? teamOne : teamTwo).Clone ();
    sprRend = GetComponent<SpriteRenderer> ();
    sprRend.sprite = currentTeam[Random.Range (0, 2)];
    timeCounter = Random.Range (0f, fps);

  }

  void FixedUpdate () {
    timeCounter -= Time.deltaTime;

    if (timeCounter <= 0) {
      currentFrame++;
      if (currentFrame >= currentTeam.Length) {
        currentFrame = 0;
      }

      sprRend.sprite = currentTeam[currentFrame];
      timeCounter = fps;

    }

  }
}
