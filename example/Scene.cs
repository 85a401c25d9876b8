// The start: does the host's part in place of the Unity editor and a scene file. It builds the
// sequencer's scene in code, setting the inspector fields by name, runs Unity's frame loop at a
// fixed 1/60 s, takes typed commands (one line a frame) and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class Scene
{
  public const float FrameTime = 1f / 60f;
  const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
  /// <summary>
  /// Behaviours whose Awake, and then Start, has already run. HashSet.Add returning false is what
  /// stops either from running twice.
  /// </summary>
  readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
  readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
  readonly List<string> errors = new List<string>();
  /// <summary>
  /// The length of chuck.sent when the current command began, so Screen lists only the ChucK
  /// traffic sent during that command.
  /// </summary>
  int sentBefore;
  public readonly MonoBehaviour sequencer;
  public readonly ChuckSubInstance chuck;

  /// <summary>
  /// The object list and TheChuck.instance are static, so both are reset to make each Scene start
  /// empty. All fields are set before the closing Run(""), so every Awake and Start already sees
  /// them.
  /// </summary>
  public Scene(string sequencerClass = "PolySequencer5")
  {
    GameObject.scene.Clear();
    TheChuck.instance = null;
    // The vertex prefab needs a Renderer so that each Instantiate clone gets its own Material
    // copy.
    GameObject vertex = Prefab("Vertex");
    vertex.AddComponent<Renderer>();
    GameObject halo = Prefab("Halo");
    halo.AddComponent<ParticleSystem>();
    Set(halo.AddComponent<RotateHalo>(), "speed", new Vector3(0f, 90f, 0f));

    GameObject seq = new GameObject("Sequencer");
    chuck = seq.AddComponent<ChuckSubInstance>();
    GameObject gui = Make("GUI", typeof(Canvas), typeof(CanvasGroup));
    GameObject bpm = Make("BPM", typeof(TextMeshProUGUI), typeof(feedbackUI_bpm));
    // The true argument makes an unknown class name throw rather than return null.
    Type type = typeof(TheChuck).Assembly.GetType(sequencerClass, true);
    sequencer = (MonoBehaviour)Add(seq, type);
    Set(sequencer, "the_vertexPrefab", vertex);
    Set(sequencer, "line_mat_pf", new Material());
    Set(sequencer, "halo_pf", halo);
    Set(sequencer, "GUI", gui);
    Set(sequencer, "EditFeedbackUI", Make("PolyFeedback", typeof(CanvasGroup)));
    Set(sequencer, "PolyText", Make("PolyText", typeof(TextMeshProUGUI)));
    Set(sequencer, "VertexText", Make("VertexText", typeof(TextMeshProUGUI)));
    Set(sequencer, "VCanvas", Make("VertexFeedback", typeof(CanvasGroup)).GetComponent<CanvasGroup>());
    Set(sequencer, "bpmTextObj", bpm);
    // Both feedback panels start hidden, and they show only after an edit.
    Find("PolyFeedback").GetComponent<CanvasGroup>().alpha = 0f;
    Find("VertexFeedback").GetComponent<CanvasGroup>().alpha = 0f;
    Set(bpm.GetComponent<feedbackUI_bpm>(), "mText", bpm.GetComponent<TextMeshProUGUI>());
    Set(bpm.GetComponent<feedbackUI_bpm>(), "sequencer", seq);

    Make("TheChuck", typeof(ChuckMainInstance), typeof(TheChuck));
    GameObject ui = Make("UI", typeof(FadeUI), typeof(LongFade));
    Set(ui.GetComponent<FadeUI>(), "UIGroup", gui.GetComponent<CanvasGroup>());
    Set(ui.GetComponent<LongFade>(), "UIGroup", gui.GetComponent<CanvasGroup>());
    Set(ui.GetComponent<LongFade>(), "UIGroup2", Make("Hints", typeof(CanvasGroup)).GetComponent<CanvasGroup>());
    Set(Make("Cameras", typeof(ToggleCamera)).GetComponent<ToggleCamera>(), "Cameras",
        new[] { new GameObject("Camera0"), new GameObject("Camera1") });
    GameObject flash = Make("Flash", typeof(ParticleSystem), typeof(FlashCurrent));
    Set(flash.GetComponent<FlashCurrent>(), "Flash", flash.GetComponent<ParticleSystem>());
    // The first frame: every behaviour in the scene runs Awake, Start and Update once.
    Run("");
  }

  /// <summary>A prefab is an asset, not a scene object: it gets no Update of its own.</summary>
  static GameObject Prefab(string name)
  {
    GameObject o = new GameObject(name);
    // Taken out of the list that Frame walks, so the prefab's own behaviours never run; only its
    // clones, which join the list, do.
    GameObject.scene.Remove(o);
    return o;
  }

  static GameObject Make(string name, params Type[] components)
  {
    GameObject o = new GameObject(name);
    foreach (Type t in components)
    {
      Add(o, t);
    }
    return o;
  }

  static Component Add(GameObject o, Type t)
  {
    // AddComponent is generic, so the type is bound at run time. A type that breaks the Component
    // and new() constraints throws here.
    MethodInfo add = typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(t);
    return (Component)add.Invoke(o, null);
  }

  /// <summary>Sets a field as Unity's loader does, private [SerializeField] ones too.</summary>
  public static void Set(object target, string field, object value)
  {
    // GetField returns null for an unknown name, so a misspelled field throws
    // NullReferenceException instead of being skipped.
    target.GetType().GetField(field, Members).SetValue(target, value);
  }

  public static object Get(object target, string field)
  {
    return target.GetType().GetField(field, Members).GetValue(target);
  }

  public static GameObject Find(string name)
  {
    // Gives the first object with that name in creation order, or null.
    return GameObject.scene.FirstOrDefault(o => o.name == name);
  }

  /// <summary>One typed line: keys that go down in one frame, an Object.method [int] call,
  /// "wait S" for S seconds of frames, or nothing for one frame. Returns the screen.</summary>
  public string Run(string line)
  {
    errors.Clear();
    sentBefore = chuck.sent.Count;
    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    // Matches "Object.method" with an optional signed integer, as in "Cameras.setCam 1".
    Match call = Regex.Match(line.Trim(), @"^(\w+)\.(\w+)(?:\s+(-?\d+))?$");
    if (words.Length == 2 && words[0] == "wait")
    {
      // The seconds convert to a whole number of frames: "wait 0.1" gives 6 frames, "wait 0.93"
      // gives round(55.8) = 56.
      int frames = (int)Math.Round(double.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime);
      for (int i = 0; i < frames; i++)
      {
        Frame(new KeyCode[0]);
      }
    }
    else if (call.Success)
    {
      Call(call.Groups[1].Value, call.Groups[2].Value, call.Groups[3].Success ? new object[] { int.Parse(call.Groups[3].Value) } : new object[0]);
      // One frame follows the call so that Update reacts to it before the screen is taken.
      Frame(new KeyCode[0]);
    }
    else
    {
      List<KeyCode> keys = new List<KeyCode>();
      foreach (string w in words)
      {
        KeyCode k;
        if (w.Length == 1)
        {
          // A single character becomes its lowercase character code, which is the KeyCode value:
          // "W" gives 119 (W), "1" gives 49 (Alpha1), "." gives 46 (Period), "]" gives 93
          // (RightBracket).
          k = (KeyCode)char.ToLowerInvariant(w[0]);
        }
        else if (!Enum.TryParse(w, true, out k))
        {
          // A longer word is tried as a KeyCode name ignoring case ("space"), then with "Arrow"
          // appended ("Up" gives UpArrow). When both fail, k is left at 0, which is undefined and
          // so reported as unknown.
          Enum.TryParse(w + "Arrow", true, out k);
        }
        if (Enum.IsDefined(k))
        {
          keys.Add(k);
        }
        else
        {
          errors.Add("unknown key: " + w);
        }
      }
      // All the keys on one line go down in the same frame.
      Frame(keys);
    }
    return Screen();
  }

  void Call(string objectName, string method, object[] args)
  {
    GameObject o = Find(objectName);
    // Takes the first component, in the order added, that has a public method of that name;
    // Transform comes first.
    Component target = o == null ? null : o.components.FirstOrDefault(c => c.GetType().GetMethod(method) != null);
    if (target == null)
    {
      errors.Add("no public method " + objectName + "." + method);
      return;
    }
    Invoke(target, target.GetType().GetMethod(method), args);
  }

  void Invoke(Component target, MethodInfo m, object[] args)
  {
    try
    {
      // Only exceptions thrown inside the method are caught. They join the screen's errors, which
      // the tests search for "Exception".
      m.Invoke(target, args);
    }
    catch (TargetInvocationException e)
    {
      // As Unity's console shows it; the frame loop goes on.
      errors.Add(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " (" + target.GetType().Name + "." + m.Name + ")");
    }
  }

  /// <summary>Unity's frame loop: Awake once, Start once before the first Update, then Update on
  /// every behaviour of an active object, including those made while running.</summary>
  public void Frame(IEnumerable<KeyCode> keys)
  {
    Time.deltaTime = FrameTime;
    Input.keysDown.Clear();
    Input.keysDown.UnionWith(keys);
    // A snapshot of the behaviours on active objects when the frame begins. Objects made during
    // the frame wait for the next one.
    List<MonoBehaviour> live = GameObject.scene.Where(o => o.activeSelf)
                                               .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
    // Each step runs over all behaviours before the next step begins, so a behaviour first seen in
    // this frame gets Awake, Start and Update in it.
    foreach (string step in new[] { "Awake", "Start", "Update" })
    {
      HashSet<MonoBehaviour> done = step == "Awake" ? awoken : step == "Start" ? started : null;
      foreach (MonoBehaviour b in live)
      {
        MethodInfo m = b.GetType().GetMethod(step, Members);
        // done.Add runs before the method check, so a behaviour without Awake or Start is still
        // marked. The Contains test skips objects that an earlier call in this frame destroyed.
        if ((done == null || done.Add(b)) && m != null && GameObject.scene.Contains(b.gameObject))
        {
          Invoke(b, m, null);
        }
      }
    }
  }

  public string Screen()
  {
    StringBuilder s = new StringBuilder();
    foreach (string e in errors)
    {
      s.AppendLine(e);
    }
    // Alphas print with at most two decimals, panel texts have line breaks turned into " / ", and
    // _bpm shows "-" until something sets it.
    s.AppendLine(string.Format(CultureInfo.InvariantCulture, "poly {0:0.##} \"{1}\" | vertex {2:0.##} \"{3}\" | {4} | ChucK _bpm {5}",
      Find("PolyFeedback").GetComponent<CanvasGroup>().alpha, Text("PolyText"),
      Find("VertexFeedback").GetComponent<CanvasGroup>().alpha, Text("VertexText"), Text("BPM"),
      chuck.globals.TryGetValue("_bpm", out object bpm) ? bpm : "-"));
    // One row for each non-empty polygon, each vertex as position and x scale, e.g. "P0: (10, 5,
    // -0)x2.2".
    GameObject[][] polygons = (GameObject[][])Get(sequencer, "m_polygons");
    for (int i = 0; polygons != null && i < polygons.Length; i++)
    {
      if (polygons[i].Length > 0)
      {
        s.AppendLine("P" + i + ": " + string.Join(" ", polygons[i].Select(v => v.transform.position + "x" + v.transform.localScale.x.ToString("0.##", CultureInfo.InvariantCulture))));
      }
    }
    GameObject halo = (GameObject)Get(sequencer, "halo");
    if (halo != null)
    {
      s.AppendLine("halo " + (halo.activeSelf ? "on " + halo.transform.position + " scale " + halo.transform.localScale : "off"));
    }
    GameObject[] lines = (GameObject[])Get(sequencer, "all_lines");
    if (lines != null)
    {
      // Each line object's positionCount: 0 for a line that is not drawn.
      s.AppendLine("lines " + string.Join(" ", lines.Select(l => l.GetComponent<LineRenderer>().positionCount)));
    }
    GameObject[] cameras = (GameObject[])Get(Find("Cameras").GetComponent<ToggleCamera>(), "Cameras");
    ParticleSystem flash = Find("Flash").GetComponent<ParticleSystem>();
    s.AppendLine(string.Format(CultureInfo.InvariantCulture, "camera {0} | GUI {1:0.##} | Hints {2:0.##}{3}",
      string.Join(",", cameras.Where(c => c.activeSelf).Select(c => c.name)),
      Find("GUI").GetComponent<CanvasGroup>().alpha, Find("Hints").GetComponent<CanvasGroup>().alpha,
      flash.isPlaying ? " | flash played" : ""));
    // Stopping the flash after reporting means "flash played" appears only for a Play during the
    // next command.
    flash.Stop();
    Dictionary<string, object> before = new Dictionary<string, object>();
    // Globals set since the previous event are gathered, with a later value replacing an earlier
    // one. An event (null value) prints them as its arguments and starts a new group. For example,
    // _whichPoly 1, _polyType 2, _N 3, then changeN prints "ChucK changeN(_whichPoly=1 _polyType=2
    // _N=3)". Globals that no event follows are not printed.
    foreach (KeyValuePair<string, object> sent in chuck.sent.Skip(sentBefore))
    {
      if (sent.Value != null)
      {
        before[sent.Key] = sent.Value;
        continue;
      }
      s.AppendLine("ChucK " + sent.Key + "(" + string.Join(" ", before.Select(g => g.Key + "=" + Convert.ToString(g.Value, CultureInfo.InvariantCulture))) + ")");
      before.Clear();
    }
    return s.ToString();
  }

  static string Text(string name)
  {
    return Find(name).GetComponent<TextMeshProUGUI>().text.Replace("\n", " / ");
  }
}
