/*
 * Tests the shared localisation manager: loading from a file or UTF-8 bytes, listing keys and
 * groups, building the character set, editing through the editor view, starting an empty table,
 * and saving. Every test works on the one instance, so each one starts with its own load instead
 * of relying on state left by another test.
 */
using System.IO;
using System.Text;
using Xunit;

namespace GarvoMex.Tests
{
  // One class, so xunit runs these tests one after another against the shared instance.
  public class LocaManagerTests
  {
    /// <summary>
    /// Three entries in two groups, with comments at the root and inside a group that must count as
    /// neither entries nor groups.
    /// </summary>
    private const string German =
      "<language id=\"de-DE\"><!-- c --><menu><!-- c --><start>Start</start><quit>Ende</quit></menu>" +
      "<hud><score>Punkte</score></hud></language>";

    private static ILocaManager LoadText(string xml)
    {
      ILocaManager loca = ILocaManager.Instance();
      Assert.True(loca.LoadFromText(Encoding.UTF8.GetBytes(xml)));
      return loca;
    }

    [Fact]
    public void LoadsFromFileAndFromBytes()
    {
      string path = Path.GetTempFileName();
      File.WriteAllText(path, German.Replace("de-DE", "de-AT"));
      ILocaManager loca = ILocaManager.Instance();
      Assert.True(loca.Load(path));
      File.Delete(path);
      Assert.Equal("de-AT", loca.CurrentLocale);
      Assert.Equal(3, loca.NumEntries);
      Assert.Equal("Ende", loca["menu.quit"]);

      // Reloading replaces the table inside the same instance, so loca already sees de-DE.
      LoadText(German);
      Assert.Equal("de-DE", loca.CurrentLocale);
      Assert.Equal("Punkte", loca["hud.score"]);
    }

    [Fact]
    public void ListsKeysAndGroups()
    {
      ILocaManager loca = LoadText(German);
      ILocaEdit edit = ILocaManager.GetEditor();
      // Full keys take the form group.id in document order, while the group-filtered calls return
      // bare ids.
      Assert.Equal(new[] { "menu.start", "menu.quit", "hud.score" }, loca.GetKeys());
      Assert.Equal(new[] { "start", "quit" }, loca.GetKeys("menu"));
      Assert.Equal(new[] { "menu", "hud" }, edit.GetLocaGroupNames());
      Assert.Equal(new[] { "score" }, edit.GetLocaIDs("hud"));
    }

    [Fact]
    public void CharacterSetIsGivenOrCollectedFromTexts()
    {
      ILocaManager loca = LoadText("<language id=\"x\"><g><k>ab</k></g><characterset>zyx</characterset></language>");
      Assert.Equal("zyx", loca.GetUsedCharacterSet());

      // A load without a characterset must not keep the previous one.
      LoadText("<language id=\"x\"><g><k>cab</k><l>bä</l><m>\U0001F601\U0001F600</m></g></language>");
      // cab, bä and the two emoji give each distinct character once, in ascending order, with
      // U+1F600 placed before U+1F601.
      Assert.Equal("abcä\U0001F600\U0001F601", loca.GetUsedCharacterSet());
    }

    [Fact]
    public void EditorSetsAndRemoves()
    {
      ILocaManager loca = LoadText(German);
      ILocaEdit edit = ILocaManager.GetEditor();
      // The editor is the same shared object, so edits show through loca immediately.
      Assert.Same(loca, edit);

      Assert.True(edit.Set("menu.load", "Laden"));
      Assert.True(edit.Set("menu.start", "Los"));
      Assert.True(edit.Set("menu.quit", ""));
      Assert.Equal("Laden", loca["menu.load"]);
      Assert.Equal("Los", edit["menu.start"]);
      Assert.Null(loca["menu.quit"]);

      // A key with no id part removes the whole group whatever the value, as does "menu." with
      // null. Both groups existed, so both calls return true.
      Assert.True(edit.Set("hud", "ignored"));
      Assert.True(edit.Set("menu.", null));
      Assert.Empty(edit.GetLocaGroupNames());

      Assert.True(edit.Set("opts.sound", "Ton"));
      Assert.Equal("Ton", loca["opts.sound"]);
      Assert.Equal(1, loca.NumEntries);
    }

    [Fact]
    public void InitNewLocaTableStartsEmpty()
    {
      ILocaManager loca = LoadText(German.Replace("</language>", "<characterset>old</characterset></language>"));
      ILocaEdit edit = ILocaManager.GetEditor();
      edit.InitNewLocaTable("fr-FR");
      Assert.Equal("fr-FR", loca.CurrentLocale);
      Assert.Equal(0, loca.NumEntries);
      Assert.Empty(loca.GetKeys());
      edit.Set("menu.ok", "Oui");
      // Oui sorts to Oiu, and the earlier characterset "old" is gone after InitNewLocaTable.
      Assert.Equal("Oiu", loca.GetUsedCharacterSet());
    }

    [Fact]
    public void SavedTablesLoadBackWithRebuiltCharacterSet()
    {
      ILocaManager loca = LoadText("<language id=\"de-DE\"><g><!-- c --><k>ab</k></g><characterset>stale</characterset></language>");
      ILocaEdit edit = ILocaManager.GetEditor();
      edit.Set("g.l", "ca");

      // SaveToText and Save write the same edited table. Reloading either one gives the character
      // set rebuilt from ab and ca as abc, not the stale one that was given.
      string text = edit.SaveToText();
      string path = Path.GetTempFileName();
      edit.Save(path);

      LoadText(text);
      Assert.Equal("ca", loca["g.l"]);
      Assert.Equal("abc", loca.GetUsedCharacterSet());

      edit.InitNewLocaTable("empty");
      Assert.True(loca.Load(path));
      File.Delete(path);
      Assert.Equal("de-DE", loca.CurrentLocale);
      Assert.Equal("ab", loca["g.k"]);
      Assert.Equal("abc", loca.GetUsedCharacterSet());
    }

    [Fact]
    public void ErrorPathsGiveFalseOrNull()
    {
      ILocaManager loca = ILocaManager.Instance();
      Assert.False(loca.LoadFromText(Encoding.UTF8.GetBytes("<texts id=\"x\"><g><k>v</k></g></texts>")));
      Assert.Equal(0, loca.NumEntries);

      LoadText(German);
      Assert.Null(loca["nope.start"]);
      Assert.Null(loca["menu.nope"]);
      Assert.Null(loca["menu"]);
      Assert.Null(loca.GetKeys("nope"));
      ILocaEdit edit = ILocaManager.GetEditor();
      Assert.Null(edit.GetLocaIDs("nope"));

      // Removing an entry or group that does not exist returns false and leaves both groups in
      // place.
      Assert.False(edit.Set("opts.sound", ""));
      Assert.False(edit.Set("opts", "Ton"));
      Assert.Equal(new[] { "menu", "hud" }, edit.GetLocaGroupNames());
    }
  }
}
