/*
 * Declares editing of a localization table whose keys take the form group.id.
 */
using System.Collections.Generic;

namespace GarvoMex
{
  public interface ILocaEdit
  {
    void Save(string filename);
    string SaveToText();
    /// <summary>
    /// A null or empty value deletes the entry, and a key with no id deletes its whole group.
    /// </summary>
    bool Set(string key, string value);
    void InitNewLocaTable(string locale);
    IList<string> GetLocaGroupNames();
    IList<string> GetLocaIDs(string groupName);

	string this[string key] { get; }
  }

}
