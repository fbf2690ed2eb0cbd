/*
 * Drives one fan: Update watches its key and reports the press to the scene's FanManager, which
 * calls back OnCorrectKey to jump and show success or OnWrongKey to show failure. Jump tweens the
 * body up and back down while UpdateSprite steps a frame-counted animation, and the tween
 * callbacks switch the animation phase.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class FanScript : MonoBehaviour {

  [Header ("Key Sprite")]
  public Sprite[] keys;
  public SpriteRenderer keyRenderer;

  [Header ("Stat Sprite")]
  public Sprite[] stats;
  public SpriteRenderer statRenderer;

  [Header ("Sprite Animation Stuff")]
  public int spriteIdleSpeed;
  public int spriteStartingJumpSpeed;

  public Animations currentAnimation;
  bool isJumping;

  int animationCounter;
  int currentFrame;

  public Sprite[] spriteIdle;
  public Sprite[] spriteStartingJump;
  public Sprite[] spriteGoingUp;
  public Sprite[] spriteGoingDown;

  public Sprite[] spriteTwoIdle;
  public Sprite[] spriteTwoStartingJump;
  public Sprite[] spriteTwoGoingUp;
  public Sprite[] spriteTwoGoingDown;

  public KeyCode key;
  public int id;

  public float jumpTime;
  public float jumpDistance;

  public int positionId;

  public SpriteRenderer renderer;

  [Header ("Sound")]
  public AudioClip[] sounds;
  public AudioSource soundSrc;

  public int getId () {
    return id;
  }

  public void setData (Sprite[] spriteSheet, KeyCode key, int id, float jumpTime, float jumpDistance, int positionId) {

    this.key = key;
    this.id = id;
    this.jumpTime = jumpTime;
    this.jumpDistance = jumpDistance;

    Debug.Log ("Soy " + id + " mi tecla es " + key);

    this.positionId = positionId;

    // The key sprite is picked by id, so keys needs an entry for each id 0–7; team two fans (id 4
    // and up) switch to copies of the team-two animation arrays.
    keyRenderer.sprite = keys[id];

    if (id >= 4) {
      renderer.sprite = spriteTwoIdle[0];
      spriteIdle = (Sprite[]) spriteTwoIdle.Clone ();
      spriteStartingJump = (Sprite[]) spriteTwoStartingJump.Clone ();
      spriteGoingUp = (Sprite[]) spriteTwoGoingUp.Clone ();
      spriteGoingDown = (Sprite[]) spriteTwoGoingDown.Clone ();
    }
  }

  public void OnCorrectKey () {
    Jump ();
    changeStat (true);
  }

  public void OnWrongKey () {
    changeStat (false);
  }

  void Update () {

    if (Input.GetKeyDown (key)) {
      FindObjectOfType<FanManager> ().OnFanJumped (id, () => {
        OnCorrectKey ();
      }, () => {
        OnWrongKey ();
      });
    }

  }

  public void Jump () {
    // Presses during a jump are ignored so tweens do not stack; startingY is captured so the fan
    // lands back at its own height.
    if (isJumping) {
      return;
    }
    isJumping = true;
    float startingY = transform.position.y;

    ChangeAnimation (Animations.StartingJump);

    // Up takes jumpTime, slowing toward the top, and down takes jumpTime again; the callbacks
    // switch to GoingDown at the peak and to Idle on landing.
    transform.DOMoveY (startingY + jumpDistance, jumpTime).SetEase (Ease.OutCubic).OnComplete (() => {
      ChangeAnimation (Animations.GoingDown);
      transform.DOMoveY (startingY, jumpTime).SetEase (Ease.InCubic).OnComplete (() => {
        isJumping = false;
        ChangeAnimation (Animations.Idle);
      });
    });

  }

  public void FixedUpdate () {
    UpdateSprite ();
  }

  void UpdateSprite () {

    animationCounter++;

    // Counts fixed steps, not seconds: with spriteIdleSpeed 5 an idle fan changes frame every
    // fifth step; every non-idle animation uses spriteStartingJumpSpeed.
    int currentMax = currentAnimation == Animations.Idle ? spriteIdleSpeed : spriteStartingJumpSpeed;

    if (animationCounter >= currentMax) {
      animationCounter = 0;
      currentFrame++;
      Sprite[] tmpSprites = new Sprite[] { };
      switch (currentAnimation) {
        case Animations.Idle:
          tmpSprites = spriteIdle;
          break;

        case Animations.StartingJump:
          tmpSprites = spriteStartingJump;
          break;

        case Animations.GoingUp:
          tmpSprites = spriteGoingUp;
          break;

        case Animations.GoingDown:
          tmpSprites = spriteGoingDown;
          break;
      }

      // Wraps after the last sprite in each array; the end of StartingJump moves on to GoingUp.
      if (currentFrame >= tmpSprites.Length) {
        currentFrame = 0;
        if (currentAnimation == Animations.StartingJump) {
          ChangeAnimation (Animations.GoingUp);
        }
      }

      renderer.sprite = tmpSprites[currentFrame];

    }

  }

  void ChangeAnimation (Animations anim) {
    currentAnimation = anim;
    currentFrame = 0;
  }

  /// <summary>
  /// null resets to stats[0]; false and true show stats[1] or stats[2] and play a sound.
  /// </summary>
  public void changeStat (bool ? status = null) {
    if (status == null) {
      statRenderer.sprite = stats[0];
    } else if (status == false) {
      statRenderer.sprite = stats[1];
      playSound (false);
    } else if (status == true) {
      statRenderer.sprite = stats[2];
      playSound (true);
    }

  }

  public void playSound (bool victory) {
    // Integer Random.Range excludes its upper bound, so victory always plays sounds[3] and a miss
    // sounds[1].
    soundSrc.clip = sounds[victory ? UnityEngine.Random.Range (3, 4) : UnityEngine.Random.Range (1, 2)];
    soundSrc.PlayOneShot (soundSrc.clip);
  }

  public enum Animations {
    Idle,
    StartingJump,
    GoingUp,
    GoingDown

  }

}
