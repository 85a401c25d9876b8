// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members that
// src/, example/ and tests/ call. No rendering, no audio, no editor. It keeps the scene's live
// objects so that example/ can run Unity's frame loop over their behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Object
  {
    public string name;

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
      GameObject source = original as GameObject;
      GameObject copy = new GameObject(source.name + "(Clone)");
      copy.components.Clear();
      foreach (Component c in source.components)
      {
        Component clone = c.CloneFor(copy);
        copy.components.Add(clone);
        if (clone is Transform t)
        {
          copy.transform = t;
        }
      }
      copy.transform.position = position;
      copy.transform.rotation = rotation;
      copy.SetActive(source.activeSelf);
      return copy as T;
    }

    public static void Destroy(Object obj)
    {
      // Removes the object at once, where Unity delays destruction until after the current Update
      // loop. A component passed here is left in place, where Unity would remove it.
      GameObject.scene.Remove(obj as GameObject);
    }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class SerializeField : Attribute
  {
  }

  public class GameObject : Object
  {
    /// <summary>The live scene objects, in the order they were made; prefabs are taken out.</summary>
    public static readonly List<GameObject> scene = new List<GameObject>();
    public readonly List<Component> components = new List<Component>();
    public Transform transform;
    bool active = true;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name)
    {
      this.name = name;
      transform = AddComponent<Transform>();
      scene.Add(this);
    }

    public bool activeSelf { get { return active; } }

    public void SetActive(bool value)
    {
      active = value;
    }

    public T AddComponent<T>() where T : Component, new()
    {
      T c = new T();
      c.gameObject = this;
      components.Add(c);
      return c;
    }

    public T GetComponent<T>()
    {
      foreach (Component c in components)
      {
        if (c is T found)
        {
          return found;
        }
      }
      return default(T);
    }
  }

  public class Component : Object
  {
    public GameObject gameObject;

    public Transform transform { get { return gameObject.transform; } }

    public T GetComponent<T>()
    {
      return gameObject.GetComponent<T>();
    }

    /// <summary>A copy with the same field values, on another object (used by Instantiate).</summary>
    internal virtual Component CloneFor(GameObject owner)
    {
      Component c = (Component)MemberwiseClone();
      c.gameObject = owner;
      return c;
    }
  }

  public class Behaviour : Component
  {
  }

  public class MonoBehaviour : Behaviour
  {
  }

  public class Transform : Component
  {
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localScale = new Vector3(1f, 1f, 1f);
    public Transform parent;

    public void Rotate(Vector3 eulers)
    {
      // Adds the angles axis by axis and never wraps them into 0..360, whereas Unity composes
      // quaternions and reports wrapped Euler angles.
      rotation = Quaternion.Euler(rotation.eulerAngles.x + eulers.x, rotation.eulerAngles.y + eulers.y,
                                  rotation.eulerAngles.z + eulers.z);
    }

    public void SetParent(Transform p)
    {
      // Only records the parent, whereas Unity also lists the child under it and keeps its world
      // position.
      parent = p;
    }
  }

  public struct Vector3
  {
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 operator *(Vector3 v, float f)
    {
      return new Vector3(v.x * f, v.y * f, v.z * f);
    }

    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }
  }

  /// <summary>Holds Euler angles in degrees; no quaternion arithmetic is needed here.</summary>
  public struct Quaternion
  {
    public Vector3 eulerAngles;

    public static Quaternion identity { get { return new Quaternion(); } }

    public static Quaternion Euler(float x, float y, float z)
    {
      return new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }
  }

  public struct Color
  {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a)
    {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color operator *(Color c, float f)
    {
      return new Color(c.r * f, c.g * f, c.b * f, c.a);
    }

    public static Color Lerp(Color from, Color to, float t)
    {
      t = Math.Clamp(t, 0f, 1f);
      return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                       from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }

    public static Color HSVToRGB(float H, float S, float V)
    {
      return HSVToRGB(H, S, V, false);
    }

    /// <summary>The hue wraps around the colour circle; the result is clamped to 0..1 unless hdr.</summary>
    public static Color HSVToRGB(float H, float S, float V, bool hdr)
    {
      float sector = (H - (float)Math.Floor(H)) * 6f;
      int i = (int)Math.Floor(sector);
      float f = sector - i;
      float p = V * (1f - S), q = V * (1f - S * f), t = V * (1f - S * (1f - f));
      float[][] rgb = {
        new[] { V, t, p }, new[] { q, V, p }, new[] { p, V, t },
        new[] { p, q, V }, new[] { t, p, V }, new[] { V, p, q } };
      float[] c = rgb[i % 6];
      if (!hdr)
      {
        for (int k = 0; k < 3; k++)
        {
          c[k] = Math.Clamp(c[k], 0f, 1f);
        }
      }
      return new Color(c[0], c[1], c[2], 1f);
    }

    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", r, g, b, a);
    }
  }

  public static class Mathf
  {
    public const float PI = (float)Math.PI;

    public static float Cos(float f) { return (float)Math.Cos(f); }

    public static float Sin(float f) { return (float)Math.Sin(f); }

    public static float Round(float f) { return (float)Math.Round(f); }

    public static int RoundToInt(float f) { return (int)Math.Round(f); }

    public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }

    public static int Max(int a, int b) { return Math.Max(a, b); }
  }

  public static class Time
  {
    /// <summary>The current frame's length in seconds, set by the frame loop.</summary>
    public static float deltaTime;
  }

  public enum KeyCode
  {
    Space = 32, Comma = 44, Period = 46,
    Alpha0 = 48, Alpha1 = 49, Alpha2 = 50,
    LeftBracket = 91, RightBracket = 93,
    A = 97, C = 99, D = 100, E = 101, F = 102, G = 103, I = 105, L = 108, M = 109, O = 111,
    Q = 113, S = 115, W = 119,
    UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276
  }

  public static class Input
  {
    /// <summary>The keys that went down in the current frame, set by the frame loop.</summary>
    public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

    static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode> {
      { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
      { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow } };

    public static bool GetKeyDown(KeyCode key)
    {
      return keysDown.Contains(key);
    }

    public static bool GetKeyDown(string name)
    {
      // Only the four arrow names are known here, whereas Unity accepts many more key names, such
      // as "a" or "space".
      if (!names.TryGetValue(name, out KeyCode key))
      {
        throw new ArgumentException("Input Key named: " + name + " is unknown");
      }
      return GetKeyDown(key);
    }
  }

  public class Material
  {
    public Color color;
    public readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

    public Material()
    {
    }

    public Material(Material source)
    {
      color = source.color;
      colors = new Dictionary<string, Color>(source.colors);
    }

    public void SetColor(string name, Color value)
    {
      colors[name] = value;
    }
  }

  public class Renderer : Component
  {
    public Material material = new Material();

    internal override Component CloneFor(GameObject owner)
    {
      Renderer c = (Renderer)base.CloneFor(owner);
      c.material = material == null ? null : new Material(material);
      return c;
    }
  }

  public class LineRenderer : Renderer
  {
    /// <summary>
    /// Not tied to the stored positions, whereas in Unity positionCount sets how many positions the
    /// line keeps.
    /// </summary>
    public int positionCount;
    public bool loop;
    public float startWidth, endWidth;
    Vector3[] positions = new Vector3[0];

    public void SetWidth(float start, float end)
    {
      startWidth = start;
      endWidth = end;
    }

    public void SetPositions(Vector3[] p)
    {
      positions = (Vector3[])p.Clone();
    }

    public Vector3 GetPosition(int index)
    {
      return positions[index];
    }
  }

  public class Gradient
  {
    public GradientColorKey[] colorKeys;
    public GradientAlphaKey[] alphaKeys;

    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
    {
      this.colorKeys = colorKeys;
      this.alphaKeys = alphaKeys;
    }
  }

  public struct GradientColorKey
  {
    public Color color;
    public float time;

    public GradientColorKey(Color color, float time)
    {
      this.color = color;
      this.time = time;
    }
  }

  public struct GradientAlphaKey
  {
    public float alpha;
    public float time;

    public GradientAlphaKey(float alpha, float time)
    {
      this.alpha = alpha;
      this.time = time;
    }
  }

  public class ParticleSystem : Component
  {
    public bool isPlaying;
    float size = 1f, lifetime = 5f;
    Gradient trailColor;

    public void Play() { isPlaying = true; }

    public void Stop() { isPlaying = false; }

    public MainModule main { get { return new MainModule(this); } }

    public TrailModule trails { get { return new TrailModule(this); } }

    /// <summary>A copy that sets its values on the system it came from.</summary>
    public struct MainModule
    {
      readonly ParticleSystem system;

      internal MainModule(ParticleSystem system) { this.system = system; }

      public float startSize { get { return system.size; } set { system.size = value; } }

      public float startLifetime { get { return system.lifetime; } set { system.lifetime = value; } }
    }

    public struct TrailModule
    {
      readonly ParticleSystem system;

      internal TrailModule(ParticleSystem system) { this.system = system; }

      public Gradient colorOverLifetime { get { return system.trailColor; } set { system.trailColor = value; } }
    }
  }

  public class Canvas : Component
  {
  }

  public class CanvasGroup : Component
  {
    float a = 1f;

    /// <summary>Clamped to 0..1 when set.</summary>
    public float alpha { get { return a; } set { a = Math.Clamp(value, 0f, 1f); } }
  }
}

namespace UnityEngine.UI
{
  public class InputField : Component
  {
  }
}

// PolySequencer5 only imports this namespace; one type makes it exist.
namespace UnityEngine.EventSystems
{
  public class EventSystem : MonoBehaviour
  {
  }
}
