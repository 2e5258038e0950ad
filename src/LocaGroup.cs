using System.Text;
using System.Collections.Generic;
using System.Xml;

namespace GarvoMex
{
  internal class LocaGroup
  {
    private readonly string group; 

    public LocaGroup(string group)
    {
      this.group = group;
    }

    public void Load(XmlNode xmlNode)
    {
      entries.Clear();

      foreach (XmlNode node in xmlNode)
      {
        // Every child element becomes an entry named after it; comments and other nodes are
        // skipped. Two children with the same name make Add throw.
        if (node.NodeType != XmlNodeType.Element) continue;
        entries.Add(node.Name, node.InnerText);
      }
    }

    public void Save(XmlDocument xmlDoc, XmlNode xmlNode)
    {
      foreach (KeyValuePair<string, string> kv in entries)
      {
        XmlElement node = xmlDoc.CreateElement(kv.Key);
        node.InnerText = kv.Value;
        xmlNode.AppendChild(node);
      }
    }

    public string this[string key]
    {
      get 
      {
        string text;
        return entries.TryGetValue(key, out text) ? text : null;
      }
    }

    /// <summary>
    /// Passing a null or empty value removes the key; setting it never stores an empty text.
    /// </summary>
    public void Set(string key, string value)
    {
      // If value is a null reference we just delete,
      // same with the value being an empty string
      if (null != value && value.Length > 0)
      {
        if (entries.ContainsKey(key))
        {
          entries[key] = value;
        }
        else
        {
          entries.Add(key, value);
        }
      }
      else //remove when the value was null (or an empty string)
      {
        entries.Remove(key);
      }
    }
    // Get all existing keys of entries
    public IList<string> GetIDs()
    {
      List<string> ids = new List<string>();
      foreach (KeyValuePair<string, string> kv in entries)
      {
        ids.Add(kv.Key);
      }
      return ids;
    }
    // Get the number of entries remaining at this group level
    public int NumEntries
    {
      get { return entries.Keys.Count; }
    }

    public void CollectUniqueCharacters(StringBuilder sb)
    {
      foreach (KeyValuePair<string, string> kv in entries)
      {
        CollectUniqueCharacters(sb, kv.Value);
      }
    }

    private void CollectUniqueCharacters(StringBuilder sb, string text)
    {
      // Each character is added only when it is not yet in the builder, so the result holds every
      // character once, a surrogate pair counting as one. The scan is linear for each character.
      foreach (Rune rune in text.EnumerateRunes())
      {
        string c = rune.ToString();
        // add if not already existing
        bool isNew = true;
        for (int i = 0; i < sb.Length; i++)
        {
          if (sb[i] == c[0] && (c.Length == 1 || sb[i + 1] == c[1]))
          {
            isNew = false;
            break;
          }
        }
        if (isNew)
        {
          sb.Append(c);
        }
      }
    }
    private Dictionary<string, string> entries = new Dictionary<string,string>();
  }
}
