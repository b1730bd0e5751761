/*
 * Tests small helpers from the Startup namespace: the registry Run value for starting with the
 * session, wildcard masks and mask lists, the fast log and exp approximations, the refresh
 * interval table, and TextJoiner.
 */
using Microsoft.Win32;
using Startup;
using Xunit;

namespace VallaVio.Tests.Tray
{
  public class StartupHelperTests
  {
    [Fact]
    public void StartupRegistryAddsFindsAndRemovesItsRunValue()
    {
      // Creates the Run key in the emulated registry before StartupRegistry touches it.
      RegistrySeed.Seed();

      Assert.True(StartupRegistry.AddStartupEntry("/opt/vallavio/app.exe", "VallaVioTest"));
      Assert.True(StartupRegistry.HasStartupEntry("VallaVioTest"));
      using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
        Assert.Equal("/opt/vallavio/app.exe", run.GetValue("VallaVioTest"));

      Assert.True(StartupRegistry.RemoveStartupEntry("VallaVioTest"));
      Assert.False(StartupRegistry.HasStartupEntry("VallaVioTest"));
      // Removing an entry that is already gone still reports true.
      Assert.True(StartupRegistry.RemoveStartupEntry("VallaVioTest"));
    }

    [Theory]
    [InlineData("a", "a*", true)]
    [InlineData("setup.EXE", "*.exe", true)]
    [InlineData("ab", "a?", true)]
    [InlineData("a", "a?", false)]
    [InlineData("abc", "a*c*", true)]
    [InlineData("readme.txt", "-*.exe", true)]
    [InlineData("setup.exe", "-*.exe", false)]
    public void WildcardMasks(string name, string mask, bool match)
    {
      // A leading minus turns a mask into an exclusion, so readme.txt matches -*.exe and setup.exe
      // does not; ? needs exactly one character.
      Assert.Equal(match, WildcardMatcher.IsMatch(name, mask));
    }

    [Theory]
    [InlineData("app.exe", "*.txt;*.exe", true)]
    [InlineData("setup.exe", "-setup.exe;*.exe", false)]
    [InlineData("readme.txt", ";;-*.exe", false)]
    public void WildcardMaskLists(string name, string masks, bool match)
    {
      // In setup.exe the exclusion wins although the later *.exe matches; readme.txt matches none
      // of ;;-*.exe, so empty parts plus one exclusion do not match, unlike the single mask -*.exe
      // above.
      Assert.Equal(match, WildcardMatcher.IsMatchAny(name, masks));
    }

    [Fact]
    public void FastExp2InvertsFastLog2()
    {
      Assert.InRange(FastMath.FastExp2(1), 1.9f, 2.1f);
      // Approximations checked against a tolerance: exp of log2(100) must land within 1 of 100.
      Assert.InRange(FastMath.FastExp2(FastMath.FastLog2(100)), 99f, 101f);
    }

    [Fact]
    public void IntervalLookup()
    {
      // 3000 gives index 3, a negative interval clamps to 0, and 60000 gives the last index.
      Assert.Equal(3, RefreshIntervals.IndexOfInterval(3000));
      Assert.Equal(0, RefreshIntervals.IndexOfInterval(-5));
      Assert.Equal(RefreshIntervals.Count - 1, RefreshIntervals.IndexOfInterval(60000));
      // Index 3's label maps back to 2000, not to the 3000 that was looked up.
      Assert.Equal(2000, RefreshIntervals.GetIntervalForLabel(RefreshIntervals.GetLabel(3)));
      // A new string with the same characters maps to 0, so the label lookup goes by the label
      // instance, not by its text.
      Assert.Equal(0, RefreshIntervals.GetIntervalForLabel(new string(RefreshIntervals.GetLabel(3).ToCharArray())));
    }

    [Fact]
    public void TextJoinerSeparatesAfterThePrefix()
    {
      var joiner = new TextJoiner("Items: ") { Wrapper = "'" };
      joiner.AddRange(new[] { "a", "b" });
      // The prefix comes once, each item is wrapped in the Wrapper text and items are parted by a
      // comma and a space; a joiner with no items gives none.
      Assert.Equal("Items: 'a', 'b'", joiner.ToString());
      Assert.Equal("none", new TextJoiner().ToString());
    }
  }
}
