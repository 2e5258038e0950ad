/*
 * Loads a localisation table from the first argument and prints its locale, entry count, every key
 * with its text, and its character set. It then applies each remaining group.key=value argument
 * through the editor of the same shared manager, and saves the result to the second argument.
 */
using System;
using System.IO;

namespace GarvoMex.Example
{
  // Usage: dotnet run --project example -- IN.xml OUT.xml [group.key=value ...]
  // An empty value removes the entry; "group=" removes the whole group.
  internal static class Program
  {
    private static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.Error.WriteLine("usage: Example IN.xml OUT.xml [group.key=value ...]");
        return 2;
      }

      ILocaManager loca = ILocaManager.Instance();
      if (!loca.Load(Path.GetFullPath(args[0])))
      {
        Console.Error.WriteLine(args[0] + " holds no <language> element");
        return 1;
      }
      Console.WriteLine("locale: " + loca.CurrentLocale + ", entries: " + loca.NumEntries);
      foreach (string key in loca.GetKeys())
      {
        Console.WriteLine(key + " = " + loca[key]);
      }
      Console.WriteLine("characters: " + loca.GetUsedCharacterSet());

      ILocaEdit edit = ILocaManager.GetEditor();
      for (int i = 2; i < args.Length; i++)
      {
        // IndexOf finds the first '=', so "a=b=c" sets key a to "b=c". An argument with no '='
        // gets an empty value, so "menu.quit" alone removes that entry.
        int eq = args[i].IndexOf('=');
        string key = eq < 0 ? args[i] : args[i].Substring(0, eq);
        string value = eq < 0 ? "" : args[i].Substring(eq + 1);
        Console.WriteLine("Set(" + key + ", \"" + value + "\"): " + edit.Set(key, value));
      }

      edit.Save(Path.GetFullPath(args[1]));
      Console.WriteLine("saved " + args[1]);
      return 0;
    }
  }
}
