// Stand-in for Chunity, Unity's ChucK plug-in: it runs no ChucK. RunFile reads the script from
// StreamingAssets and remembers it; the globals set and the events broadcast are kept in order,
// where the start and the tests read them, and a test sets a global as the running script would.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ChuckMainInstance : MonoBehaviour
{
}

public class ChuckSubInstance : MonoBehaviour
{
  /// <summary>Application.streamingAssetsPath: the project's StreamingAssets, copied beside the build.</summary>
  public static string streamingAssetsPath = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");
  public string ranFile;
  public string ranCode;
  /// <summary>Each ChucK global's current value, by name.</summary>
  public readonly Dictionary<string, object> globals = new Dictionary<string, object>();
  /// <summary>Every global set and event broadcast, in order; an event has no value.</summary>
  public readonly List<KeyValuePair<string, object>> sent = new List<KeyValuePair<string, object>>();

  public bool RunFile(string filename, bool fromStreamingAssets)
  {
    ranFile = fromStreamingAssets ? Path.Combine(streamingAssetsPath, filename) : filename;
    ranCode = File.Exists(ranFile) ? File.ReadAllText(ranFile) : null;
    return ranCode != null;
  }

  public bool SetInt(string name, long value) { return Set(name, value); }

  public bool SetFloat(string name, double value) { return Set(name, value); }

  public bool SetString(string name, string value) { return Set(name, value); }

  public bool BroadcastEvent(string name)
  {
    sent.Add(new KeyValuePair<string, object>(name, null));
    return true;
  }

  bool Set(string name, object value)
  {
    globals[name] = value;
    sent.Add(new KeyValuePair<string, object>(name, value));
    return true;
  }
}

/// <summary>What both syncers share: the instance and the global they follow.</summary>
public class ChuckSyncer : MonoBehaviour
{
  ChuckSubInstance instance;
  string variableName;

  protected void Sync(ChuckSubInstance chuck, string variable)
  {
    instance = chuck;
    variableName = variable;
  }

  protected object Current()
  {
    return instance.globals.TryGetValue(variableName, out object v) ? v : 0;
  }
}

public class ChuckIntSyncer : ChuckSyncer
{
  public void SyncInt(ChuckSubInstance chuck, string variable) { Sync(chuck, variable); }

  public int GetCurrentValue() { return System.Convert.ToInt32(Current()); }
}

public class ChuckFloatSyncer : ChuckSyncer
{
  public void SyncFloat(ChuckSubInstance chuck, string variable) { Sync(chuck, variable); }

  public float GetCurrentValue() { return System.Convert.ToSingle(Current()); }
}
