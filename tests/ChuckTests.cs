using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// Runs the sequencer's ChucK script in chuck itself, driven by tests/polySeq.test.ck.
public class ChuckTests
{
  [Fact]
  public async Task PolySeqKeepsTimeStepsPausesAndLoadsSamples()
  {
    string root = System.AppContext.BaseDirectory;
    while (!File.Exists(Path.Combine(root, "PolySequencer.sln")))
    {
      root = Path.GetDirectoryName(root);
    }
    ProcessStartInfo start = new ProcessStartInfo("chuck", "--silent tests/polySeq.test.ck")
    {
      WorkingDirectory = root,
      RedirectStandardOutput = true,
      RedirectStandardError = true
    };
    using Process chuck = Process.Start(start);
    Task<string> errorsRead = chuck.StandardError.ReadToEndAsync();
    string[][] lines = (await chuck.StandardOutput.ReadToEndAsync()).Split('\n').Select(l => l.Split(' ')).ToArray();
    string errors = await errorsRead;
    chuck.WaitForExit();
    Assert.DoesNotContain("cannot open file", errors);
    // 120 bpm: a beat every 0.5 s; a polygon of 4 steps sounds at beats 0, 1, 2, 3, one of 3 at 0, 1.33, 2.67
    Assert.Equal(new[] { "0.6s", "1.198", "1" }, lines[0]);
    Assert.Equal(new[] { "1.6s", "3.198", "3", "2" }, lines[1]);
    Assert.Equal(new[] { "paused", "3.2", "3.2" }, lines[2]);
    Assert.Equal(new[] { "resumed", "0.198" }, lines[3]);
  }
}
