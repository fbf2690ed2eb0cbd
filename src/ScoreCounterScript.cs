/*
 * Shows a score by using it directly as an index into numbers.
 */
using UnityEngine;

public class ScoreCounterScript : MonoBehaviour {

  public Sprite[] numbers;
  public SpriteRenderer renderer;

  public void ChangeNumber (int number) {
    renderer.sprite = numbers[number];
  }
}
