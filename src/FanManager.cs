/*
 * Runs a two-team key-press relay: each round gives team one, then team two, a turn of a 180-step
 * countdown followed by a timed clock, during which that team must press its four fans' keys in
 * position order. FixedUpdate drives the countdown and the timeout, OnFanJumped judges presses,
 * and OnRoundFinish scores after team two's turn, advances the turn and, after waits, calls
 * OnRoundBegins to rearm it. cantmove and countdownCounter together gate input between turns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FanManager : MonoBehaviour {

  [Header ("Win/Lose/Draw")]
  public Sprite[] stat;

  public SpriteRenderer teamOneStatRenderer;
  public SpriteRenderer teamTwoStatRenderer;
  public SpriteRenderer drawRenderer;

  public int currentTeamRound = 1;

  [Header ("Score")]
  public int teamOneScore;
  public int teamTwoScore;
  public int roundNumber;
  /// <summary>
  /// +1 when team one finishes all four jumps, -1 when team two does; read after team two's turn,
  /// so 0 means both or neither finished.
  /// </summary>
  int currentRoundScore;

  [Header ("References")]
  public ClockScript clockOne;
  public ClockScript clockTwo;
  public WinnerScript winnerObj;
  public ScoreCounterScript counterOne;
  public ScoreCounterScript counterTwo;

  public GameObject fanPrefab;
  public List<GameObject> teamOne;
  public List<GameObject> teamTwo;

  public List<KeyCode> keysOne;
  public List<KeyCode> keysTwo;

  public List<Color> colors;

  public List<List<Sprite>> spritesOne;
  public List<List<Sprite>> spritesTwo;

  public AudioSource applauseSource;

  int haveJumpedOne; // 4 means all the people from the teamOne have jumped
  int haveJumpedTwo; // 4 means all the people from the teamTwo have jumped

  /// <summary>
  /// Per team, maps position index to the fan's local id 0–3; the fan at position i must be the
  /// i-th to jump.
  /// </summary>
  public int[] teamOneIds;
  public int[] teamTwoIds;

  public SpriteRenderer countdownRenderer;
  public Sprite[] countdownSprites;

  public float teamOneTime;
  public float teamTwoTime;

  [Header ("Times")]
  [Range (0,0.3f)]
  public float coolDown;
  float coolDownTimer;

  public List<float> roundTimes;
  float roundCounter;
  /// <summary>
  /// Counted in fixed steps, not seconds: it starts at 180 and drops by 1 per FixedUpdate, so 180,
  /// 120, 60 and 0 are hit exactly. Negative means the turn is live.
  /// </summary>
  float countdownCounter;
  [Range (0,3)]
  public float timeBetweenRounds;

  [Header ("Positions")]
  [Range (-10, 10)]
  public float heightOnScreen;
  [Range (0,10)]
  public float distanceBetweenTeams;
  [Range (0,5)]
  public float distanceBetweenFans;

  [Header ("Tweens")]
  [Range (0,1)]
  public float jumpTime;
  [Range (0,3)]
  public float jumpDistance;

  bool cantmove;

  void FixedUpdate () {

    if (countdownCounter == 180) {
      UpdateCountdownCounter (180);
    }
    if (countdownCounter == 120) {
      UpdateCountdownCounter (120);
    }
    if (countdownCounter == 60) {
      UpdateCountdownCounter (60);
    }
    if (countdownCounter == 0) {
      UpdateCountdownCounter (0);
      roundCounter = roundTimes[roundNumber];

      if (currentTeamRound == 1) {
        clockOne.StartClock (roundTimes[roundNumber]);
      } else {
        clockTwo.StartClock (roundTimes[roundNumber]);
      }

    }
    countdownCounter -= 1f;

    // The turn timer runs only after the countdown and while moves are allowed, so it freezes once
    // a turn ends.
    if (countdownCounter < 0 && !cantmove) {
      roundCounter -= Time.fixedDeltaTime;
    }

    if (roundCounter < 0) {
      // Parking the countdown far above its trigger values stops the sprites and clock from
      // restarting and makes OnFanJumped reject presses; roundCounter = 1 keeps this branch from
      // firing again.
      countdownCounter = 1e+10f;
      roundCounter = 1f;
      OnRoundFinish ();
      cantmove = true;

    }

    coolDownTimer -= Time.fixedDeltaTime;

  }
  public void OnFanJumped (int id, System.Action callback, System.Action error) {

    if (countdownCounter > 0 || cantmove) {
      return;
    }

    if (coolDownTimer > 0) {
      return;
    }

    // The cooldown is set before the team check, so a press from the idle team still blocks every
    // fan for coolDown seconds.
    coolDownTimer = coolDown;

    int fanPlace = -1;
    // Ids 0–3 are team one and 4–7 team two; team two's ids are shifted down by 4 before matching
    // teamTwoIds.
    int team = id < 4 ? 1 : 2;

    int[] ids = team == 1 ? teamOneIds : teamTwoIds;

    if (team != currentTeamRound) {
      return;
    }

    for (int i = 0; i < 4; i++) {
      if (ids[i] == (team == 1 ? id : id - 4)) {
        fanPlace = i;

      }
    }

    // The fan must sit at the position equal to how many teammates have jumped. Example: with
    // teamOneIds {2,0,3,1}, pressing id 0 first gives fanPlace 1, not 0, so the turn ends. An id
    // not found leaves fanPlace at -1 and also fails.
    if (fanPlace != (team == 1 ? haveJumpedOne : haveJumpedTwo)) {
      error ();

      OnRoundFinish ();
      cantmove = true;
      return;

    }

    if (team == 1) {
      haveJumpedOne++;
    } else {
      haveJumpedTwo++;
    }
    callback ();

    if (haveJumpedOne == 4) {
      currentRoundScore += 1;
      OnRoundFinish ();
      print ("Punto equipo 1");
      applauseSource.Play ();
      teamOneTime = roundTimes[roundNumber] - roundCounter;
    }

    if (haveJumpedTwo == 4) {
      currentRoundScore -= 1;
      // Recorded before OnRoundFinish, which scores team two's turn with it and may advance
      // roundNumber.
      teamTwoTime = roundTimes[roundNumber] - roundCounter;
      OnRoundFinish ();
      print ("Punto equipo 2");
      applauseSource.Play ();
    }

  }

  void Start () {
    teamOneStatRenderer.sprite = null;
    teamTwoStatRenderer.sprite = null;
    drawRenderer.sprite = null;

    teamOneIds = new int[] { 0, 1, 2, 3 };
    teamTwoIds = new int[] { 0, 1, 2, 3 };

    // Set up the counter time
    countdownCounter = 180;

    roundCounter = roundTimes[0];

    print ("Estoy en el start!");

    for (int i = 3; i >= 0; i--) {
      // Team one is placed left of centre and team two right, fan i stepping further out; each key
      // comes from the fan's id, so shuffling ids moves keys between positions.
      teamOne[i] = (GameObject) Instantiate (fanPrefab, new Vector3 (-distanceBetweenTeams - (distanceBetweenFans * i), heightOnScreen, 0), transform.rotation);
      FanScript fan = teamOne[i].GetComponent<FanScript> ();
      fan.setData (new Sprite[4], keysOne[teamOneIds[i]], teamOneIds[i], jumpTime, jumpDistance, i);
    }
    for (int i = 3; i >= 0; i--) {
      teamTwo[i] = (GameObject) Instantiate (fanPrefab, new Vector3 (distanceBetweenTeams + (distanceBetweenFans * i), heightOnScreen, 0), transform.rotation);
      FanScript fan = teamTwo[i].GetComponent<FanScript> ();
      fan.setData (new Sprite[4], keysTwo[teamTwoIds[i]], teamTwoIds[i] + 4, jumpTime, jumpDistance, i + 4);

    }

  }

  public void ScrambleFans (System.Action callback) {
    print ("Scrambling Fans");
    RemoveStats ();

    // In round 0 the starting order is kept; later, only the team whose turn comes next is
    // reshuffled and its fans get new ids and keys.
    if (roundNumber > 0) {
      Debug.LogWarning (currentTeamRound);
      if (currentTeamRound == 1) {
        ShuffleArray (teamOneIds);
        for (int i = 3; i >= 0; i--) {
          FanScript fan = teamOne[i].GetComponent<FanScript> ();
          fan.setData (new Sprite[4], keysOne[teamOneIds[i]], teamOneIds[i], jumpTime, jumpDistance, i);
        }
      } else {

        ShuffleArray (teamTwoIds);
        for (int i = 3; i >= 0; i--) {
          FanScript fan = teamTwo[i].GetComponent<FanScript> ();
          fan.setData (new Sprite[4], keysTwo[teamTwoIds[i]], teamTwoIds[i] + 4, jumpTime, jumpDistance, i + 4);

        }

      }
    }

    StartCoroutine (WaitAnd (timeBetweenRounds, () => {
      callback();
    }));

  }

  void ChangeFanAnimation (Transform transf, float endPos, float time, System.Action callback) {
    float startX = transf.position.x;
    transf.DOMoveX (endPos, time).SetEase (Ease.OutCubic).OnComplete (() => {
      callback ();
      transf.position = new Vector3 (startX, transf.position.y, 0);

    });

  }

  void RemoveStats () {
    foreach (GameObject fan in teamOne) {
      fan.GetComponent<FanScript> ().changeStat ();
    }
    foreach (GameObject fan in teamTwo) {
      fan.GetComponent<FanScript> ().changeStat ();
    }

  }

  public static void ShuffleArray<T> (T[] arr) {
    for (int i = arr.Length - 1; i > 0; i--) {
      int j = Random.Range (0, i + 1);
      T tmp = arr[i];
      arr[i] = arr[j];
      arr[j] = tmp;
    }
  }

  void OnRoundFinish () {

    // Points are awarded only when team two's turn ends: ±1 gives the point to the team that
    // finished, and 0 goes to the time comparison, where equal times give team two the point.
    if (currentTeamRound == 2) {
      switch (currentRoundScore) {
        case 1:
          teamOneScore += 1;
          break;
        case -1:
          teamTwoScore += 1;
          break;
        case 0:
          if (teamOneTime > teamTwoTime) {
            teamOneScore += 1;
          } else {
            teamTwoScore += 1;
          }
          break;
      }
    }
    counterOne.ChangeNumber (teamOneScore);
    counterTwo.ChangeNumber (teamTwoScore);

    clockOne.EndClock ();
    clockTwo.EndClock ();

    // After team two's turn in the last round the game ends and no next turn is scheduled.
    if (roundNumber == roundTimes.Count - 1 && currentTeamRound == 2) {
      // END OF GAME
      foreach (GameObject fan in teamOne) {
        fan.GetComponent<FanScript> ().changeStat ();
      }
      foreach (GameObject fan in teamTwo) {
        fan.GetComponent<FanScript> ().changeStat ();
      }

      if (teamOneScore > teamTwoScore) {
        winnerObj.ShowWinner (1);
      } else if (teamOneScore < teamTwoScore) {
        winnerObj.ShowWinner (-1);
      } else {
        winnerObj.ShowWinner (0);
      }

      cantmove = true;
      clockOne.EndClock ();
      clockTwo.EndClock ();
      return;
    }

    // A call while the turn is already stopped returns here, so it cannot reset counters or
    // schedule a second next turn.
    if (cantmove) {
      return;
    }

    haveJumpedOne = 0;
    haveJumpedTwo = 0;
    cantmove = true;

    if (currentTeamRound == 2) {
      // Set up stat sprites
      switch (currentRoundScore) {
        case 1:
          teamOneStatRenderer.sprite = stat[1];
          teamTwoStatRenderer.sprite = stat[2];
          break;
        case -1:
          teamOneStatRenderer.sprite = stat[2];
          teamTwoStatRenderer.sprite = stat[1];
          break;
        case 0:
          if (teamOneTime <= teamTwoTime) {
            teamOneStatRenderer.sprite = stat[2];
            teamTwoStatRenderer.sprite = stat[3];
          } else {
            teamOneStatRenderer.sprite = stat[3];
            teamTwoStatRenderer.sprite = stat[2];
          }
          break;
      }

    }
    // Turns go 1 then 2; after team two the turn wraps to 1 and roundNumber moves to the next
    // entry of roundTimes.
    currentTeamRound += 1;
    // When finishing a round

    if (currentTeamRound == 3) {
      currentTeamRound = 1;
      roundNumber += 1;
    }

    StartCoroutine (WaitAnd (1f, () => {
      ScrambleFans (() => {
        OnRoundBegins ();
      });
    }));

  }

  void OnRoundBegins () {
    // Results are cleared only at team one's turn, so team one's outcome and time survive into
    // team two's turn for scoring.
    if (currentTeamRound == 1) {
      teamOneTime = 0;
      teamTwoTime = 0;
      currentRoundScore = 0;
    }

    print ("On Round Begins");
    teamOneStatRenderer.sprite = null;
    teamTwoStatRenderer.sprite = null;
    drawRenderer.sprite = null;
    roundCounter = roundTimes[roundNumber];
    countdownCounter = 180;
    cantmove = false;
  }

  IEnumerator WaitAnd (float seconds, System.Action callback) {
    yield return new WaitForSeconds (seconds);
    callback ();
  }

  void UpdateCountdownCounter (float time) {
    // Chooses by countdownCounter itself: 180 shows countdownSprites[3] and makes the renderer
    // visible, 120 and 60 step down, and 0 shows [0] then fades alpha to zero over one second.
    if (countdownCounter == 180) {
      countdownRenderer.color = Color.white;
      countdownRenderer.sprite = countdownSprites[3];
    } else if (countdownCounter == 120) {
      countdownRenderer.sprite = countdownSprites[2];
    } else if (countdownCounter == 60) {
      countdownRenderer.sprite = countdownSprites[1];
    } else if (countdownCounter == 0) {
      countdownRenderer.sprite = countdownSprites[0];
      countdownRenderer.DOColor(new Color(255, 255, 255, 0), 1.0f).SetEase(Ease.InQuad);
    }

  }

}
