/*
 * Shows the end result: ShowWinner picks the banner for 1, -1 or 0 (team one, team two, draw),
 * starts the blinking prompt and drops the banner from y = 4 with a bounce; only after the bounce
 * ends does any key load scene 1.
 */
using UnityEngine;
using DG.Tweening;

public class WinnerScript : MonoBehaviour {

    public SpriteRenderer rend;
    public Sprite teamOneWins;
    public Sprite teamTwoWind;
    public Sprite draw;

    public PressAnyKeyScript anyKey;

    bool handleReset;

    public void ShowWinner(int who){
        switch (who)
        {
            case 1:
                rend.sprite = teamOneWins;
                break;
            case -1:
                rend.sprite = teamTwoWind;
                break;
            case 0:
                rend.sprite = draw;
                break;
        }

      anyKey.isOn = true;
      float y = transform.position.y;
    transform.position = Vector3.up * 4;
    transform.DOMoveY (y, 2f).SetEase (Ease.OutBounce).OnComplete (() => {handleReset = true;});

    }

  void Update () {
    if (handleReset && Input.anyKey) {
      Application.LoadLevel (1);
    }
  }
}
