// Runs the scene that Scene builds: the first argument names the sequencer class
// (PolySequencer5 by default, or PolySequencer4); standard input gives one line a frame.
using System;
using System.IO;

public static class Program
{
  public static void Main(string[] args)
  {
    Scene scene = new Scene(args.Length > 0 ? args[0] : "PolySequencer5");
    ChuckSubInstance chuck = scene.chuck;
    Console.WriteLine("ChucK ran " + Path.GetFileName(chuck.ranFile) + (chuck.ranCode != null ? " (found)" : " (missing)"));
    Console.Write(scene.Screen());
    string line;
    while ((line = Console.ReadLine()) != null)
    {
      Console.WriteLine("> " + line);
      Console.Write(scene.Run(line));
    }
  }
}
