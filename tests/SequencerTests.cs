/*
 * Drives the scene that Scene builds: each test types key lines, method calls or waits through
 * Scene.Run, then checks the returned screen text, the ChucK events listed on it, or private
 * sequencer fields read by reflection. Every test constructs its own Scene, which clears the
 * static object list and TheChuck.instance. Tests run one at a time because the frame loop also
 * shares the static Input and Time state.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test types keys into the scene that example/ builds and reads what the screen shows or
// what ChucK receives.
public class SequencerTests
{
  /// <summary>
  /// Runs each line as one command and returns only the last screen. Errors and ChucK lines printed
  /// by earlier lines are lost, so an assertion sees only what the final line produced.
  /// </summary>
  static string Type(Scene s, params string[] lines)
  {
    string screen = "";
    foreach (string line in lines)
    {
      screen = s.Run(line);
    }
    return screen;
  }

  /// <summary>
  /// m_polygons is a private jagged array on the sequencer: one array of vertex objects for each
  /// polygon.
  /// </summary>
  static GameObject[] Vertices(Scene s, int poly)
  {
    return ((GameObject[][])Scene.Get(s.sequencer, "m_polygons"))[poly];
  }

  /// <summary>
  /// Each axis must agree within 1e-3. That allows float error from the trigonometry, which an
  /// exact Vector3 comparison would not.
  /// </summary>
  static void AssertNear(Vector3 expected, Vector3 actual)
  {
    Assert.True(Math.Abs(expected.x - actual.x) < 1e-3 && Math.Abs(expected.y - actual.y) < 1e-3
                && Math.Abs(expected.z - actual.z) < 1e-3, "expected " + expected + ", got " + actual);
  }

  /// <summary>
  /// A point on a ring at height 5: the angle is in radians, starting on +x and turning toward +z.
  /// For example, radius 10 at angle 0 gives (10, 5, 0).
  /// </summary>
  static Vector3 OnRing(float radius, float angle)
  {
    return new Vector3(radius * (float)Math.Cos(angle), 5f, radius * (float)Math.Sin(angle));
  }

  [Fact]
  public void UpAndDownGrowAndShrinkAPolygonUpToEight()
  {
    Scene s = new Scene();
    // Right moves the selection to polygon 1. Three Ups give it three vertices on radius 15, at
    // angles 0, -2π/3 and -4π/3.
    string screen = Type(s, "Right", "Up", "Up", "Up");
    Assert.Contains("\"Polygon #1 size changed to: 3\"", screen);
    Assert.Contains("ChucK changeN(_whichPoly=1 _polyType=2 _N=3)", screen);
    for (int j = 0; j < 3; j++)
    {
      AssertNear(OnRing(15f, -2f * (float)Math.PI * j / 3f), Vertices(s, 1)[j].transform.position);
    }
    screen = s.Run("Down");
    Assert.Contains("ChucK changeN(_whichPoly=1 _polyType=2 _N=2)", screen);
    Assert.Equal(2, Vertices(s, 1).Length);
    // Six more Ups take polygon 1 from 2 to 8 vertices. The seventh Up leaves it at 8 and sends no
    // changeN event.
    Type(s, "Up", "Up", "Up", "Up", "Up", "Up");
    screen = s.Run("Up");
    Assert.Equal(8, Vertices(s, 1).Length);
    Assert.DoesNotContain("changeN", screen);
  }

  [Fact]
  public void ArrowsAndADSelectWithWrapAndTheHaloFollows()
  {
    Scene s = new Scene();
    // Left from the first polygon wraps to the last one, whose halo is larger. Right then wraps
    // back to polygon 0, whose halo scale is 5.
    Assert.Contains("halo on (0, 0, 0) scale (22.5, 1, 22.5)", Type(s, "Left", "O"));
    Assert.Contains("halo on (0, 0, 0) scale (5, 1, 5)", s.Run("Right"));
    Type(s, "Up", "Up");
    AssertNear(Vertices(s, 0)[0].transform.position, ((GameObject)Scene.Get(s.sequencer, "halo")).transform.position);
    // With two vertices, A and D move the halo between them. Their z is negative zero, which the
    // "0.##" format prints as -0.
    Assert.Contains("halo on (-10, 5, 0)", s.Run("A"));
    Assert.Contains("halo on (10, 5, -0)", s.Run("D"));
    Assert.Contains("halo off", s.Run("Sequencer.toggleHalo"));
  }

  [Fact]
  public void WSQEFGEditTheSelectedVertexWithinTheirClamps()
  {
    Scene s = new Scene();
    // On a polygon with no vertices, every edit key must raise no exception and send no
    // editVertex. The screens of all eight commands are joined, so one assertion covers them all.
    string empty = string.Concat(new[] { "W", "S", "Q", "E", "F", "G", "A", "W" }.Select(s.Run));
    Assert.DoesNotContain("Exception", empty);
    Assert.DoesNotContain("editVertex", empty);
    string screen = Type(s, "Up", "W");
    // The gain shows as 0.11000001 because of float rounding; the ChucK line prints it as 0.11.
    // The scale of 2.2 on the screen changes together with the gain.
    Assert.Contains("\"Vertex #0 of Polygon # 0 was edited: /  Gain: 0.11000001\"", screen);
    Assert.Contains("ChucK editVertex(_whichPoly=0 _whichV=0 _editPitch=57 _editRate=1 _editGain=0.11", screen);
    Assert.Contains("P0: (10, 5, -0)x2.2", screen);
    Assert.Contains("Gain: 0.099", s.Run("S"));
    // Enough presses reach each clamp: rate tops out at 2.5 and bottoms at 0.1, pitch at 36 and
    // 96. One more G stays at 96 and the event still carries both clamped values.
    Assert.Contains("Rate: 2.5\"", Type(s, Enumerable.Repeat("Q", 12).ToArray()));
    Assert.Contains("Rate: 0.1\"", Type(s, Enumerable.Repeat("E", 40).ToArray()));
    Assert.Contains("Pitch: 36\"", Type(s, Enumerable.Repeat("F", 25).ToArray()));
    Assert.Contains("Pitch: 96\"", Type(s, Enumerable.Repeat("G", 70).ToArray()));
    Assert.Contains("_editPitch=96 _editRate=0.1", s.Run("G"));
  }

  [Fact]
  public void DigitsSetTheTypeAndASynthIsColouredByPitchClass()
  {
    Scene s = new Scene();
    string screen = s.Run("1");
    Assert.Contains("\"Polygon #0 type changed to: synth\"", screen);
    Assert.Contains("ChucK changeType(_whichPoly=0 _polyType=1 _N=0)", screen);
    Type(s, "Up", "Up");
    // Vertex 1 is expected to glow with hue 1/12 of the circle, built with hdr on so the values
    // are not clamped.
    Color pitchClass1 = Color.HSVToRGB(1 / 12f, 1f, 1f, true);
    Assert.Equal(pitchClass1, Vertices(s, 0)[1].GetComponent<Renderer>().material.colors["_EmissionColor"]);
    Assert.Contains("type changed to: drum", s.Run("0"));
    Assert.Contains("ChucK changeType(_whichPoly=0 _polyType=2 _N=2)", s.Run("2"));
  }

  [Fact]
  public void BracketsStepThroughTheSamplesAndWrap()
  {
    Scene s = new Scene();
    // ] steps from Kick to Clap1, [ steps back, and a second [ wraps past the start to Roll6.
    Assert.Contains("ChucK changeSample(_whichPoly=0 _newPath=Clap1.wav _N=0)", s.Run("]"));
    Assert.Contains("_newPath=Kick.wav", s.Run("["));
    string screen = s.Run("[");
    Assert.Contains("_newPath=Roll6.wav", screen);
    Assert.Contains("\"Polygon #0 sample filepath changed to: Roll6.wav\"", screen);
  }

  [Fact]
  public void LinesJoinThreeOrMoreVerticesAndLHidesThem()
  {
    Scene s = new Scene();
    // Two vertices give a line with no positions, three give three. One W sets the line's start
    // width to 0.11.
    Assert.Contains("lines 0 0", Type(s, "Up", "Up"));
    Assert.Contains("lines 3 0", Type(s, "Up", "W"));
    LineRenderer line = ((GameObject[])Scene.Get(s.sequencer, "all_lines"))[0].GetComponent<LineRenderer>();
    Assert.Equal(0.11f, line.startWidth, 5);
    AssertNear(Vertices(s, 0)[2].transform.position, line.GetPosition(2));
    Assert.Contains("lines 0 0", s.Run("L"));
    Assert.Contains("lines 3 0", s.Run("Sequencer.toggleLines"));
  }

  [Fact]
  public void ThePositionFromChucKTurnsTheRingAndMGivesTheHelix()
  {
    Scene s = new Scene();
    Type(s, "Up", "Up", "Up", "Up");
    // Sets the global as the running ChucK script would. The empty line then runs one frame so the
    // sequencer reads it.
    s.chuck.globals["_position"] = 0.5f;
    s.Run("");
    // With _position 0.5, the four vertices are at their usual quarter turns shifted by -π/4.
    for (int j = 0; j < 4; j++)
    {
      AssertNear(OnRing(10f, -(float)Math.PI / 2f * j - (float)Math.PI / 4f), Vertices(s, 0)[j].transform.position);
    }
    s.Run("M");
    for (int j = 0; j < 4; j++)
    {
      // In helix mode the step between vertices halves to -π/4 and the shift is gone. Toggling
      // back restores the shifted ring.
      AssertNear(OnRing(10f, -(float)Math.PI / 2f * j * 0.5f), Vertices(s, 0)[j].transform.position);
    }
    s.Run("Sequencer.toggleMode");
    AssertNear(OnRing(10f, -(float)Math.PI / 4f), Vertices(s, 0)[0].transform.position);
  }

  [Fact]
  public void SpaceTogglesPlaybackAndFlashes()
  {
    Scene s = new Scene();
    string screen = s.Run("Space");
    // The first Space pauses playback, so playback starts active. The same frame plays the flash.
    Assert.Contains("ChucK togglePlayback(_playbackActive=0)", screen);
    Assert.Contains("flash played", screen);
    Assert.Contains("ChucK togglePlayback(_playbackActive=1)", s.Run("Space"));
    // Collect is called on the Flash object's components by reflection, as a button would call it.
    Assert.Contains("flash played", s.Run("Flash.Collect"));
  }

  [Fact]
  public void FeedbackPanelsFadeAboutASecondAfterAnEdit()
  {
    Scene s = new Scene();
    // "wait 0.1" runs 6 frames, after which the polygon panel has faded to 0.88. "wait 0.93"
    // rounds to 56 frames after W, leaving the vertex panel at 0.05, and 6 more frames reach 0.
    Assert.Contains("poly 0.88 ", Type(s, "Up", "wait 0.1"));
    Assert.Contains("vertex 0.05 ", Type(s, "W", "wait 0.93"));
    Assert.Contains("vertex 0 ", s.Run("wait 0.1"));
  }

  [Fact]
  public void IFadesTheGuiAndLongFadeHidesTheHintsAfterTenSeconds()
  {
    Scene s = new Scene();
    Assert.Contains("GUI 0 | Hints 1", Type(s, "I", "wait 1"));
    Assert.Contains("Hints 1", s.Run("wait 9"));
    Assert.Matches(@"Hints 0\.7\d", s.Run("wait 2"));
    // ToggleUI fades the GUI back in: 0.02 after its one frame, and fully up one second later.
    Assert.Contains("GUI 0.02 | Hints 0.", s.Run("UI.ToggleUI"));
    Assert.Contains("GUI 1 | Hints 1", s.Run("wait 1"));
  }

  [Fact]
  public void CamerasToggleOneAtATimeAndWrap()
  {
    Scene s = new Scene();
    Assert.Contains("camera Camera0 |", s.Run(""));
    Assert.Contains("camera Camera1 |", s.Run("C"));
    Assert.Contains("camera Camera0 |", s.Run("Cameras.toggleCam"));
    // The trailing integer is passed to setCam as its argument.
    Assert.Contains("camera Camera1 |", s.Run("Cameras.setCam 1"));
  }

  [Fact]
  public void TheHaloSpinsAtItsSpeedAndTheChuckKeepsTheFirstInstance()
  {
    Scene s = new Scene();
    Type(s, "O", "wait 2");
    // "wait 2" runs 120 frames at 90°/s, and 120 × 1.5° = 180° about y. The halo clone inherits
    // its speed from the prefab's RotateHalo.
    Assert.Equal(180f, ((GameObject)Scene.Get(s.sequencer, "halo")).transform.rotation.eulerAngles.y, 0);
    ChuckMainInstance first = Scene.Find("TheChuck").GetComponent<ChuckMainInstance>();
    Assert.Same(first, TheChuck.instance);
    GameObject second = new GameObject("TheChuck2");
    second.AddComponent<ChuckMainInstance>();
    // A second TheChuck wakes on the next frame, and the static instance must still be the first
    // one.
    second.AddComponent<TheChuck>();
    s.Run("");
    Assert.Same(first, TheChuck.instance);
  }

  [Fact]
  public void PolySequencer4RunsTheSameScene()
  {
    Scene s = new Scene("PolySequencer4");
    // ranCode is non-null only if StreamingAssets was copied beside the test build.
    Assert.EndsWith("seq.ck", s.chuck.ranFile);
    Assert.NotNull(s.chuck.ranCode);
    Assert.DoesNotContain("Exception", string.Concat(new[] { "W", "S", "Q", "E" }.Select(s.Run)));
    string screen = s.Run("Up");
    Assert.Contains("\"Polygon #0 size changed to: 1\"", screen);
    // PolySequencer4 sends changeN without _polyType, and one Up makes its first polygon one
    // vertex.
    Assert.Contains("ChucK changeN(_whichPoly=0 _N=1)", screen);
    screen = s.Run("W");
    Assert.Contains("Gain: 0.11000001\"", screen);
    Assert.Contains("P0: (10, 5, -0)x2.2", screen);
    Assert.Contains("ChucK togglePlayback(_playbackActive=0)", s.Run("Space"));
  }

  [Fact]
  public void PolySequencer5RunsPolySeq()
  {
    Scene s = new Scene();
    Assert.EndsWith("polySeq.ck", s.chuck.ranFile);
    Assert.NotNull(s.chuck.ranCode);
  }

  [Theory]
  [InlineData("PolySequencer5")]
  [InlineData("PolySequencer4")]
  public void TempoKeysChangeTheBpmShownAndSent(string sequencer)
  {
    Scene s = new Scene(sequencer);
    // One '.' giving 81 and two ',' then giving 79 mean the tempo starts at 80. The shown text and
    // the _bpm global must agree.
    Assert.Contains("bpm: 81 | ChucK _bpm 81", s.Run("."));
    Assert.Contains("bpm: 79 | ChucK _bpm 79", Type(s, ",", ","));
  }

  [Fact]
  public void BpmButtonsChangeTheBpmShownAndSent()
  {
    Scene s = new Scene();
    // incBPM and decBPM run on the BPM object's feedbackUI_bpm, which reaches the sequencer
    // through the object set in its sequencer field.
    Assert.Contains("bpm: 81 | ChucK _bpm 81", s.Run("BPM.incBPM"));
    string screen = Type(s, "BPM.decBPM", "BPM.decBPM");
    Assert.Contains("bpm: 79 | ChucK _bpm 79", screen);
    Assert.DoesNotContain("Exception", screen);
  }

  [Theory]
  [InlineData("Up Up Up D D Down O W")]
  [InlineData("A Up O W")]
  public void AResizeKeepsTheSelectionOnAVertex(string keys)
  {
    Scene s = new Scene();
    // Each word is its own command. After resizing, the selection must land on the last vertex, so
    // W edits that vertex and the halo sits on it.
    string screen = Type(s, keys.Split(' '));
    int last = Vertices(s, 0).Length - 1;
    Assert.Contains("\"Vertex #" + last + " of Polygon # 0 was edited: /  Gain: 0.11000001\"", screen);
    AssertNear(Vertices(s, 0)[last].transform.position, ((GameObject)Scene.Get(s.sequencer, "halo")).transform.position);
    // One second after the last edit, the polygon panel has faded out.
    Assert.Contains("poly 0 ", s.Run("wait 1"));
  }
}
