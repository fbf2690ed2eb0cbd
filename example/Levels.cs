// The engine's part that the scenes would play: builds level 0 (the main menu) and level 1 (the
// match) from the real scripts, with the values an inspector would hold and blank placeholder
// sprites and clips named for what they show, loads level 0 and turns standard input into frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Levels {

  /// <summary>
  /// A number runs that many frames, `show` prints the screen, any other word presses its letters,
  /// each on a frame of its own.
  /// </summary>
  public static void Main () {
    // Level 0 is the menu. Its objects are built here, but their Awake and Start only run inside
    // the first frame.
    Start (0);
    string line;
    while ((line = Console.ReadLine ()) != null) {
      // Splitting drops empty entries, so runs of spaces make no extra frames. Words are handled
      // in order, across lines as well as within them.
      foreach (var word in line.Split (' ', StringSplitOptions.RemoveEmptyEntries)) {
        if (word == "show") {
          Show ();
        } else if (int.TryParse (word, out int frames)) {
          for (int i = 0; i < frames; i++) {
            Engine.Frame ();
          }
        } else {
          // Each letter gets a frame with only that key down, and the next frame replaces the set.
          // A key counts as pressed only when the frame before lacked it, so "aa" gives one press
          // of A held for two frames, while "aba" gives three presses. Digits and other
          // non-letters inside such a word are dropped.
          foreach (char c in word.Where (char.IsLetter)) {
            Engine.Frame (Enum.Parse<KeyCode> (c.ToString (), true));
          }
        }
      }
    }
  }

  public static void Start (int level) {
    // The builder list is static and shared, so it is cleared before refilling. Each builder's
    // position in the list is the number that Load and Application.LoadLevel take.
    Engine.levels.Clear ();
    Engine.levels.Add (Menu);
    Engine.levels.Add (Match);
    // Load drops every live object, pending routine and started mark before it builds, so a
    // restart never mixes two levels.
    Engine.Load (level);
  }

  static void Show () {
    // Only live objects are listed. The fan prefab and its children never appear, but its clones
    // do, named "fan(Clone)".
    foreach (var o in Engine.objects) {
      var r = o.GetComponent<SpriteRenderer> ();
      if (r != null) {
        var p = o.transform.position;
        // Alpha and coordinates print with at most two decimals, and a renderer with no sprite
        // prints "-".
        Console.WriteLine ($"{(o.parent == null ? "" : o.parent.name + "/")}{o.name}: {r.sprite?.name ?? "-"}, alpha {r.color.a:0.##}, at {p.x:0.##} {p.y:0.##}");
      }
    }
  }

  static void Menu () {
    // The title is built at y 1, the height the menu test expects it to end on.
    Renderer ("title", 0, 1, null, new Sprite ("title")).gameObject.AddComponent<MainMenuScript> ();
    Blink (Renderer ("prompt", 0, -2, null, new Sprite ("press any key")));
  }

  static void Match () {
    for (int i = 0; i < 4; i++) {
      // Four crowds sit at y 3. For i from 0 to 3, x comes out as -4, -6, 4 and 6: two left of
      // centre and two right.
      var crowd = Renderer ("crowd", (i < 2 ? -1 : 1) * (4 + 2 * (i % 2)), 3).gameObject.AddComponent<BGFanScript> ();
      crowd.teamOne = Sprites ("crowd one", 2);
      crowd.teamTwo = Sprites ("crowd two", 2);
      crowd.fps = 0.3f;
    }

    // Every field below is set before the first frame, which is when the manager's Awake and Start
    // run.
    var manager = new GameObject ("manager").AddComponent<FanManager> ();
    manager.keysOne = new List<KeyCode> { KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.F };
    manager.keysTwo = new List<KeyCode> { KeyCode.H, KeyCode.J, KeyCode.K, KeyCode.L };
    // Four slots per team, null here. The tests read each fan from these slots by index.
    manager.teamOne = new List<GameObject> { null, null, null, null };
    manager.teamTwo = new List<GameObject> { null, null, null, null };
    // Team one's keys come first, so the prefab's key sprites run "key A", "key S", "key D", "key
    // F", then "key H" to "key L".
    manager.fanPrefab = Fan (manager.keysOne.Concat (manager.keysTwo));
    manager.stat = Sprites ("none", "won", "lost", "tied");
    manager.teamOneStatRenderer = Renderer ("stat one", -4, 1);
    manager.teamTwoStatRenderer = Renderer ("stat two", 4, 1);
    manager.drawRenderer = Renderer ("draw", 0, 1);
    manager.clockOne = Clock ("clock one", -4);
    manager.clockTwo = Clock ("clock two", 4);
    manager.counterOne = Counter ("score one", -6);
    manager.counterTwo = Counter ("score two", 6);
    manager.countdownRenderer = Renderer ("countdown", 0, 2);
    manager.countdownSprites = Sprites ("go", "countdown 1", "countdown 2", "countdown 3");
    manager.applauseSource = new GameObject ("applause").AddComponent<AudioSource> ();
    manager.applauseSource.clip = new AudioClip ("applause");
    // Three rounds of 4 s each. At 0.02 s a frame, a round lasts 200 frames.
    manager.roundTimes = new List<float> { 4, 4, 4 };
    // 0.1 s is five frames.
    manager.coolDown = 0.1f;
    manager.timeBetweenRounds = 1;
    manager.heightOnScreen = -2;
    manager.distanceBetweenTeams = 1;
    // With these values the tests expect team one's slot n at x -(1 + 1.5n), and team two's at the
    // mirror image.
    manager.distanceBetweenFans = 1.5f;
    manager.jumpTime = 0.2f;
    manager.jumpDistance = 1;

    var winner = Renderer ("winner", 0, 0).gameObject.AddComponent<WinnerScript> ();
    // rend points at the winner's own renderer, the one Renderer added before the script.
    winner.rend = winner.GetComponent<SpriteRenderer> ();
    winner.teamOneWins = new Sprite ("team one wins");
    winner.teamTwoWind = new Sprite ("team two wins");
    winner.draw = new Sprite ("draw");
    // The prompt is built while the winner sits at (0, 0), so its offset from the winner is (0,
    // -2) and it moves with the winner.
    winner.anyKey = Blink (Renderer ("prompt", 0, -2, winner.gameObject, new Sprite ("press any key")));
    // The prompt starts invisible, with isOn false.
    winner.anyKey.renderer.color = Color.clear;
    winner.anyKey.isOn = false;
    manager.winnerObj = winner;
  }

  /// <summary>
  /// The fan prefab: an asset, not live in the level, that FanManager instantiates.
  /// </summary>
  static GameObject Fan (IEnumerable<KeyCode> keys) {
    // As an asset the prefab is not live: its behaviours get no Awake or Update. Its children are
    // not live either, because their parent is not. Instantiate redirects only the fields that
    // point at parts of the original, so these arrays, sprites and clips are shared by every
    // clone.
    var body = new GameObject ("fan", null, true);
    var fan = body.AddComponent<FanScript> ();
    fan.renderer = body.AddComponent<SpriteRenderer> ();
    fan.keyRenderer = Renderer ("key", 0, -1, body);
    fan.statRenderer = Renderer ("stat", 0, 1, body);
    fan.soundSrc = body.AddComponent<AudioSource> ();
    // One sprite per key of both teams, eight in all, each named after the enum member, as in "key
    // A".
    fan.keys = keys.Select (k => new Sprite ("key " + k)).ToArray ();
    fan.stats = Sprites ("clear", "wrong key", "right key");
    fan.sounds = new[] { "boo 1", "boo 2", "cheer 1", "cheer 2" }.Select (n => new AudioClip (n)).ToArray ();
    // Sprites(name, 4) names the frames "one idle 0" to "one idle 3". Team two's sets differ only
    // in their prefix.
    fan.spriteIdle = Sprites ("one idle", 4);
    fan.spriteStartingJump = Sprites ("one starting jump", 4);
    fan.spriteGoingUp = Sprites ("one going up", 4);
    fan.spriteGoingDown = Sprites ("one going down", 4);
    fan.spriteTwoIdle = Sprites ("two idle", 4);
    fan.spriteTwoStartingJump = Sprites ("two starting jump", 4);
    fan.spriteTwoGoingUp = Sprites ("two going up", 4);
    fan.spriteTwoGoingDown = Sprites ("two going down", 4);
    // Clones copy this first idle frame, so a fan shows a sprite before its first update.
    fan.renderer.sprite = fan.spriteIdle[0];
    fan.spriteIdleSpeed = 8;
    fan.spriteStartingJumpSpeed = 2;
    return body;
  }

  static ClockScript Clock (string name, float x) {
    var clock = Renderer (name, x, 3).gameObject.AddComponent<ClockScript> ();
    clock.renderer = clock.GetComponent<SpriteRenderer> ();
    // Ten sprites, "clock 0" to "clock 9". The clock gets no starting sprite here.
    clock.sprites = Sprites ("clock", 10);
    return clock;
  }

  static ScoreCounterScript Counter (string name, float x) {
    var counter = Renderer (name, x, 3).gameObject.AddComponent<ScoreCounterScript> ();
    counter.renderer = counter.GetComponent<SpriteRenderer> ();
    counter.numbers = Sprites ("number", 4);
    // Counters start on "number 0". The four sprites run from "number 0" to "number 3".
    counter.renderer.sprite = counter.numbers[0];
    return counter;
  }

  static PressAnyKeyScript Blink (SpriteRenderer renderer) {
    var blink = renderer.gameObject.AddComponent<PressAnyKeyScript> ();
    blink.renderer = renderer;
    blink.blinkingRate = 0.5f;
    return blink;
  }

  static SpriteRenderer Renderer (string name, float x, float y, GameObject parent = null, Sprite sprite = null) {
    // The object is live unless its parent is an asset or a child of one. The world position set
    // next is stored relative to the parent's current position.
    var renderer = new GameObject (name, parent).AddComponent<SpriteRenderer> ();
    renderer.transform.position = new Vector3 (x, y, 0);
    renderer.sprite = sprite;
    return renderer;
  }

  static Sprite[] Sprites (string name, int count) {
    // A count of 0 gives an empty array. Otherwise names run from "name 0" to "name count-1".
    return Enumerable.Range (0, count).Select (i => new Sprite (name + " " + i)).ToArray ();
  }

  static Sprite[] Sprites (params string[] names) {
    return names.Select (n => new Sprite (n)).ToArray ();
  }
}
