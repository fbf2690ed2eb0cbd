// Small working replacement of DOTween (DG.Tweening): not DOTween. The tweens the scripts start,
// interpolated for real with their eases.
using System;
using UnityEngine;

namespace DG.Tweening {

  public enum Ease {
    OutCubic,
    InCubic,
    OutBounce,
    InQuad
  }

  /// <summary>
  /// A tween lives on an object of its own, so it dies with its level; it starts from the value it
  /// finds, advances by Time.deltaTime each frame, ends exactly on the target at its duration and
  /// then runs its callback once.
  /// </summary>
  public class Tweener : MonoBehaviour {
    float duration;
    float elapsed;
    Ease ease;
    Action<float> apply;
    Action complete;

    internal static Tweener Run (float duration, Action<float> apply) {
      var tween = new GameObject ("tween").AddComponent<Tweener> ();
      tween.duration = duration;
      tween.apply = apply;
      return tween;
    }

    public Tweener SetEase (Ease ease) {
      this.ease = ease;
      return this;
    }

    public Tweener OnComplete (Action callback) {
      complete = callback;
      return this;
    }

    void Update () {
      elapsed += Time.deltaTime;
      // The sum of frame times falls a hair short of the duration they make up.
      if (elapsed < duration - 0.001f) {
        apply (Evaluate (ease, elapsed / duration));
        return;
      }
      apply (1);
      Destroy (gameObject);
      complete?.Invoke ();
    }

    static float Evaluate (Ease ease, float t) {
      switch (ease) {
        case Ease.InCubic:
          return t * t * t;
        case Ease.InQuad:
          return t * t;
        case Ease.OutBounce:
          // Four falling arcs of one parabola, each lower than the last, landing on 1.
          float[] starts = { 0, 1.5f, 2.25f, 2.625f };
          float[] lifts = { 0, 0.75f, 0.9375f, 0.984375f };
          int arc = t < 1 / 2.75f ? 0 : t < 2 / 2.75f ? 1 : t < 2.5f / 2.75f ? 2 : 3;
          float x = t - starts[arc] / 2.75f;
          return 7.5625f * x * x + lifts[arc];
        default:
          return 1 - (1 - t) * (1 - t) * (1 - t);
      }
    }

    internal static float Lerp (float from, float to, float k) {
      return from * (1 - k) + to * k;
    }
  }

  public static class ShortcutExtensions {
    public static Tweener DOMoveX (this Transform target, float to, float duration) {
      float from = target.position.x;
      return Tweener.Run (duration, k => target.position = target.position with { x = Tweener.Lerp (from, to, k) });
    }

    public static Tweener DOMoveY (this Transform target, float to, float duration) {
      float from = target.position.y;
      return Tweener.Run (duration, k => target.position = target.position with { y = Tweener.Lerp (from, to, k) });
    }

    public static Tweener DOColor (this SpriteRenderer target, Color to, float duration) {
      Color from = target.color;
      return Tweener.Run (duration, k => target.color = new Color (Tweener.Lerp (from.r, to.r, k), Tweener.Lerp (from.g, to.g, k), Tweener.Lerp (from.b, to.b, k), Tweener.Lerp (from.a, to.a, k)));
    }
  }
}
