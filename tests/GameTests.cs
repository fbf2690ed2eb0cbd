/*
 * Plays the match level through the engine frame by frame and checks sprites, colours, positions
 * and the console lines the game writes. Each test gets a fresh instance, whose constructor
 * redirects console output and loads level 1. Helpers find the live manager anew on every use, and
 * they wait for turns by watching the playing team's clock: white while its turn runs, clear once
 * it ends. Every wait is capped at 2000 frames, so a game that stalls fails the test instead of
 * hanging.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the example's levels through the engine stand-in, frame by frame, as a player would.
/// </summary>
public class GameTests {
  /// <summary>
  /// Collects every console write, including "(sound)" lines and the game's printed messages.
  /// </summary>
  readonly StringWriter output = new StringWriter ();

  /// <summary>
  /// The console redirect and the level load happen per test, so each test starts with empty output
  /// and a freshly built match whose Awake and Start have not run yet.
  /// </summary>
  public GameTests () {
    System.Console.SetOut (output);
    Levels.Start (1);
  }

  /// <summary>
  /// Looked up again on each use, because a level load builds a new manager. The result is null
  /// while the menu is loaded.
  /// </summary>
  static FanManager Manager => Object.FindObjectOfType<FanManager> ();

  static FanScript Fan (int team, int slot) => (team == 1 ? Manager.teamOne : Manager.teamTwo)[slot].GetComponent<FanScript> ();

  static ClockScript Clock (int team) => team == 1 ? Manager.clockOne : Manager.clockTwo;

  /// <summary>
  /// Frames with no keys down release every key, so a later press of the same key counts as a new
  /// one.
  /// </summary>
  static void Frames (int count) {
    for (int i = 0; i < count; i++) {
      Engine.Frame ();
    }
  }

  /// <summary>
  /// A press, then frames enough for the cool-down to pass.
  /// </summary>
  static void Press (KeyCode key) {
    // The key is down for one frame, then six empty frames follow. The 0.1 s cool-down is five
    // frames, so the next press lands after it.
    Engine.Frame (key);
    Frames (6);
  }

  /// <summary>
  /// The do-while always advances at least one frame, even when the condition already holds. The
  /// cap of 2000 frames is 40 s of game time.
  /// </summary>
  static void Until (System.Func<bool> done) {
    int frames = 0;
    do {
      Engine.Frame ();
      Assert.True (++frames < 2000);
    } while (!done ());
  }

  static void TurnStarts () => Until (() => Clock (Manager.currentTeamRound).renderer.color == Color.white);

  /// <summary>
  /// Waits for the next turn and plays it: "wave" presses the fans in slot order, "wrong" starts
  /// with slot 1, "wait" presses nothing; returns when the turn has ended.
  /// </summary>
  static void Turn (string play) {
    TurnStarts ();
    // The team is read only after its turn has started, so a wave presses that team's own slots.
    int team = Manager.currentTeamRound;
    if (play == "wrong") {
      Press (Fan (team, 1).key);
    }
    for (int slot = 0; play == "wave" && slot < 4; slot++) {
      Press (Fan (team, slot).key);
    }
    // The clock turning clear marks the end of the turn, whether by a finished wave, a wrong key
    // or the time running out.
    Until (() => Clock (team).renderer.color == Color.clear);
  }

  static HashSet<string> Watch (int frames, SpriteRenderer renderer) {
    var seen = new HashSet<string> ();
    for (int i = 0; i < frames; i++) {
      Engine.Frame ();
      // The sprite is sampled after each frame, so the set holds every frame shown in that span.
      seen.Add (renderer.sprite.name);
    }
    return seen;
  }

  [Fact]
  public void MenuTitleBouncesInThePromptBlinksAndAKeyLoadsTheMatch () {
    Levels.Start (0);
    var title = Object.FindObjectOfType<MainMenuScript> ().transform;
    var prompt = Object.FindObjectOfType<PressAnyKeyScript> ().renderer;
    var heights = new List<float> ();
    var alphas = new HashSet<float> ();
    // 101 frames is 2.02 s.
    for (int i = 0; i < 101; i++) {
      Engine.Frame ();
      heights.Add (title.position.y);
      alphas.Add (prompt.color.a);
    }
    Assert.True (heights[0] > 3.9f);
    // After the title first dips below 1.1 it climbs above 1.5 again, which shows a bounce rather
    // than a plain slide down.
    Assert.True (heights.Skip (heights.FindIndex (y => y < 1.1f)).Max () > 1.5f);
    Assert.Equal (1, heights[^1]);
    // The prompt's alpha takes only 0 or 1, so it blinks on and off without fading.
    Assert.Equal (new HashSet<float> { 0, 1 }, alphas);
    Assert.Null (Manager);
    // A level change asked for during a frame is loaded at the end of that same frame, so the
    // manager exists right after it.
    Engine.Frame (KeyCode.Q);
    Assert.NotNull (Manager);
  }

  [Fact]
  public void SetUpPlacesEightFansWithKeyIdAndKeySpriteSlotZeroNextToTheGap () {
    // One frame runs the manager's Awake and Start, which place the fans.
    Engine.Frame ();
    for (int team = 1; team <= 2; team++) {
      for (int slot = 0; slot < 4; slot++) {
        var fan = Fan (team, slot);
        Assert.Equal ("fan(Clone)", fan.gameObject.name);
        // Team one's ids run 0 to 3 and team two's run 4 to 7, following slot order before any
        // shuffle.
        Assert.Equal (slot + 4 * (team - 1), fan.id);
        Assert.Equal ((team == 1 ? Manager.keysOne : Manager.keysTwo)[slot], fan.key);
        Assert.Equal ("key " + fan.key, fan.keyRenderer.sprite.name);
        // The key renderer must be the clone's own child, which Instantiate's reference
        // redirection provides.
        Assert.Same (fan.gameObject, fan.keyRenderer.gameObject.parent);
        // distanceBetweenTeams 1 plus distanceBetweenFans 1.5 per slot: slot 0 sits at x ±1 and
        // slot 3 at ±5.5, with team one on the left.
        Assert.Equal ((team == 1 ? -1 : 1) * (1 + 1.5f * slot), fan.transform.position.x);
      }
    }
  }

  [Fact]
  public void CountdownStepsAtItsTicksFadesAndStartsTeamOnesClock () {
    var sprites = new List<string> ();
    for (int i = 0; i < 181; i++) {
      Engine.Frame ();
      sprites.Add (Manager.countdownRenderer.sprite.name);
    }
    // The countdown steps every 60 frames, that is 1.2 s, and "go" shows on frame 180.
    Assert.Equal (new[] { 0, 60, 120, 180 }, new[] { "countdown 3", "countdown 2", "countdown 1", "go" }.Select (s => sprites.IndexOf (s)));
    Assert.Equal (Color.white, Clock (1).renderer.color);
    Assert.Equal (Color.clear, Clock (2).renderer.color);
    Frames (25);
    Assert.InRange (Manager.countdownRenderer.color.a, 0.1f, 0.9f);
    Frames (25);
    // 25 frames after "go" the countdown is part-faded. After 50 frames, 1 s, it is fully
    // transparent.
    Assert.Equal (0, Manager.countdownRenderer.color.a);
  }

  [Fact]
  public void RoundClockStepsDownAndHidesWhenTheTurnEnds () {
    TurnStarts ();
    // Ten sprites over a 4 s turn is 0.4 s a step. After 100 frames, 2 s, five steps take it from
    // 9 down to 4.
    Assert.Equal ("clock 9", Clock (1).renderer.sprite.name);
    Frames (100);
    Assert.Equal ("clock 4", Clock (1).renderer.sprite.name);
    // Slot 1 before slot 0 is a wrong key, which ends the turn and hides the clock.
    Press (Fan (1, 1).key);
    Assert.Equal (Color.clear, Clock (1).renderer.color);
  }

  [Fact]
  public void RightKeyMakesTheFanJumpByTheJumpDistanceWithItsStatAndWinSound () {
    TurnStarts ();
    var fan = Fan (1, 0);
    float ground = fan.transform.position.y;
    var heights = new List<float> ();
    Engine.Frame (fan.key);
    for (int i = 0; i < 30; i++) {
      Engine.Frame ();
      heights.Add (fan.transform.position.y);
    }
    // Exact float equality holds because a tween's last step applies the target exactly.
    Assert.Equal (ground + Manager.jumpDistance, heights.Max ());
    Assert.Equal (ground, heights[^1]);
    Assert.Equal (FanScript.Animations.Idle, fan.currentAnimation);
    Assert.Equal ("right key", fan.statRenderer.sprite.name);
    Assert.Contains ("(sound) cheer 2", output.ToString ());
  }

  [Fact]
  public void WrongKeyShowsItsStatPlaysALoseSoundAndEndsTheTurnWithNoPoint () {
    Turn ("wrong");
    Assert.Equal ("wrong key", Fan (1, 1).statRenderer.sprite.name);
    Assert.Contains ("(sound) boo 2", output.ToString ());
    Assert.DoesNotContain ("applause", output.ToString ());
    Assert.DoesNotContain ("Punto", output.ToString ());
    Assert.Equal (2, Manager.currentTeamRound);
  }

  [Fact]
  public void FinishedWaveScoresTheTurnWithApplause () {
    Turn ("wave");
    Assert.Contains ("Punto equipo 1", output.ToString ());
    Assert.Contains ("(sound) applause", output.ToString ());
    Assert.Equal (2, Manager.currentTeamRound);
    Assert.True (Manager.teamOneTime > 0);
  }

  [Fact]
  public void TurnTimesOutWhenTheRoundTimeRunsOut () {
    TurnStarts ();
    // 195 frames is 3.9 s of the 4 s round; 10 more frames reach 4.1 s.
    Frames (195);
    Assert.Equal (1, Manager.currentTeamRound);
    Frames (10);
    Assert.Equal (2, Manager.currentTeamRound);
  }

  [Fact]
  public void RoundsAreScoredOnCountersAndStatsAfterTeamTwosTurn () {
    // A round is team one's turn followed by team two's. A wave against a timed-out wait gives
    // team one the round.
    Turn ("wave");
    Turn ("wait");
    Assert.Equal ("number 1", Manager.counterOne.renderer.sprite.name);
    Assert.Equal ("won", Manager.teamOneStatRenderer.sprite.name);
    Assert.Equal ("lost", Manager.teamTwoStatRenderer.sprite.name);
    Turn ("wave");
    Turn ("wait");
    Assert.Equal ("number 2", Manager.counterOne.renderer.sprite.name);
    Assert.Equal ("number 0", Manager.counterTwo.renderer.sprite.name);
  }

  [Theory]
  [InlineData ("wave")]
  [InlineData ("wrong")]
  public void TiedRoundGoesByTimeAndTheStatsShowWhoScored (string play) {
    // Both finished at the same pace, or both failed: equal times, measured on this round's time
    // and not the next one's, go to team two, and the stats show it.
    Engine.Frame ();
    // Index 1 is round two's time, raised from 4 to 8 s.
    Manager.roundTimes[1] = 8;
    Turn (play);
    Turn (play);
    Assert.Equal (Manager.teamOneTime, Manager.teamTwoTime);
    Assert.Equal (0, Manager.teamOneScore);
    Assert.Equal (1, Manager.teamTwoScore);
    Assert.Equal ("lost", Manager.teamOneStatRenderer.sprite.name);
    Assert.Equal ("tied", Manager.teamTwoStatRenderer.sprite.name);
  }

  [Fact]
  public void NextTurnClearsStatsAndReshufflesOnlyTheNextTeamFromRoundTwo () {
    Turn ("wrong");
    output.GetStringBuilder ().Clear ();
    TurnStarts ();
    // A fan's stat returns to "clear" when the next turn starts.
    Assert.Equal ("clear", Fan (1, 1).statRenderer.sprite.name);
    // No line starting "Soy" appears in round one. From round two, only the team about to play
    // prints such lines: ids 0 to 3 belong to team one and 4 to 7 to team two.
    Assert.DoesNotContain ("Soy", output.ToString ());
    Until (() => Manager.currentTeamRound == 1);
    output.GetStringBuilder ().Clear ();
    TurnStarts ();
    Assert.Contains ("Soy 0 ", output.ToString ());
    Assert.DoesNotContain ("Soy 4 ", output.ToString ());
  }

  [Fact]
  public void ShuffleKeepsEachTeamAPermutationWithKeysAndIdsFollowing () {
    Turn ("wait");
    Turn ("wait");
    Turn ("wait");
    // Three turns, then the start of round two's turn for team two, by which time both teams have
    // been shuffled.
    TurnStarts ();
    for (int team = 1; team <= 2; team++) {
      var ids = team == 1 ? Manager.teamOneIds : Manager.teamTwoIds;
      Assert.Equal (new[] { 0, 1, 2, 3 }, ids.OrderBy (id => id));
      for (int slot = 0; slot < 4; slot++) {
        var fan = Fan (team, slot);
        // A fan's id and key follow its original index ids[slot], not the slot it now holds.
        Assert.Equal (ids[slot] + 4 * (team - 1), fan.id);
        Assert.Equal ((team == 1 ? Manager.keysOne : Manager.keysTwo)[ids[slot]], fan.key);
        Assert.Equal ("key " + fan.key, fan.keyRenderer.sprite.name);
      }
    }
  }

  [Fact]
  public void EndOfMatchDropsTheWinnerInBlinksItsPromptAndAKeyAfterTheDropRestarts () {
    // Team one takes rounds one and two. In round three, team one waits and team two's turn is
    // left to run out.
    foreach (var play in new[] { "wave", "wait", "wave", "wait", "wait" }) {
      Turn (play);
    }
    TurnStarts ();
    var manager = Manager;
    var winner = manager.winnerObj;
    Until (() => winner.rend.sprite != null);
    Assert.Equal ("team one wins", winner.rend.sprite.name);
    Assert.True (winner.transform.position.y > 3.9f);
    // A key pressed while the winner is still dropping keeps the same match.
    Engine.Frame (KeyCode.Q);
    Assert.Same (manager, Manager);
    var alphas = new HashSet<float> ();
    for (int i = 0; i < 100; i++) {
      Engine.Frame ();
      alphas.Add (winner.anyKey.renderer.color.a);
    }
    Assert.Equal (0, winner.transform.position.y);
    Assert.Equal (new HashSet<float> { 0, 1 }, alphas);
    Engine.Frame (KeyCode.Q);
    Assert.NotSame (manager, Manager);
  }

  [Theory]
  [InlineData (3, "wait", "team two wins")]
  [InlineData (2, "wave", "draw")]
  public void WinnerSpriteFollowsTheFinalScore (int rounds, string firstPlay, string sprite) {
    Engine.Frame ();
    // Keeps only the first rounds entries of roundTimes: 3 keeps all of them, 2 drops the last.
    // Equal times go to team two, so all waits over three rounds end 0–3, while a wave and then
    // waits over two rounds end 1–1, a draw.
    Manager.roundTimes.RemoveRange (rounds, Manager.roundTimes.Count - rounds);
    Turn (firstPlay);
    for (int turn = 1; turn < rounds * 2; turn++) {
      Turn ("wait");
    }
    Assert.Equal (sprite, Manager.winnerObj.rend.sprite.name);
  }

  [Fact]
  public void FansAnimateAllFramesOfEachAnimationInTheirTeamsSprites () {
    Engine.Frame ();
    var idle = Enumerable.Range (0, 4).Select (i => "one idle " + i);
    Assert.Superset (new HashSet<string> (idle), Watch (40, Fan (1, 0).renderer));
    Assert.Superset (new HashSet<string> (idle.Select (s => s.Replace ("one", "two"))), Watch (40, Fan (2, 0).renderer));
    TurnStarts ();
    Engine.Frame (Fan (1, 0).key);
    var jump = Watch (30, Fan (1, 0).renderer);
    // Superset checks that starting-jump frames 1 to 3 were all seen, not that nothing else was.
    Assert.Superset (new HashSet<string> { "one starting jump 1", "one starting jump 2", "one starting jump 3" }, jump);
    Assert.Contains (jump, s => s.StartsWith ("one going up"));
    Assert.Contains (jump, s => s.StartsWith ("one going down"));
    Assert.StartsWith ("one idle", Fan (1, 0).renderer.sprite.name);
  }

  [Fact]
  public void BackgroundFansLeftOfCentreUseTeamOneAndCycleTheirFrames () {
    Engine.Frame ();
    // ToList takes a snapshot of the crowds before Watch runs frames.
    foreach (var crowd in Engine.objects.Select (o => o.GetComponent<BGFanScript> ()).Where (c => c != null).ToList ()) {
      string team = crowd.transform.position.x < 0 ? "crowd one" : "crowd two";
      // In 40 frames each crowd shows exactly its team's two sprites: the two at x -4 and -6 use
      // team one's, the two at 4 and 6 use team two's.
      Assert.Equal (new HashSet<string> { team + " 0", team + " 1" }, Watch (40, crowd.GetComponent<SpriteRenderer> ()));
    }
  }

  [Fact]
  public void PressesInTheCountdownWhileBlockedInTheCoolDownOrOffTurnAreIgnored () {
    Frames (10);
    // Frame 10 is well before "go" at frame 180, so the press sets no stat and it stays null.
    Press (Fan (1, 0).key);
    Assert.Null (Fan (1, 0).statRenderer.sprite);
    TurnStarts ();
    Press (Fan (2, 0).key);
    Assert.Null (Fan (2, 0).statRenderer.sprite);
    Engine.Frame (Fan (1, 0).key);
    // Slot 1 pressed the frame after slot 0 would be the right key, but it falls inside the
    // five-frame cool-down, so its stat stays null.
    Engine.Frame (Fan (1, 1).key);
    Assert.Null (Fan (1, 1).statRenderer.sprite);
    Frames (6);
    // Skipping slot 2 makes slot 3 a wrong key, which ends team one's turn.
    Press (Fan (1, 3).key);
    Assert.Equal ("wrong key", Fan (1, 3).statRenderer.sprite.name);
    // Team two's turn only starts after timeBetweenRounds, 1 s or 50 frames, so this press falls
    // off-turn.
    Press (Fan (2, 0).key);
    Assert.Null (Fan (2, 0).statRenderer.sprite);
  }
}
