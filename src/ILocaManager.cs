using System.Collections.Generic;
using System.Text;

namespace GarvoMex
{
  /// <summary>
  /// Read-only access to Localization data
  /// The localization class in charge of processing input data.
  /// This localization manager greatly simplifies usage of the
  /// Generated localization classes by providing direct
  /// access to the generated data.
  /// </summary>
  public abstract class ILocaManager
  {
    /// <summary>
    /// Only one instance exists per process, and Instance() and GetEditor() both hand out this same
    /// object.
    /// </summary>
    private static LocaManager s_instance = null;
   
    /// <summary>
    /// Accesses the shared instance, creating it on first use.
    /// </summary>
    /// <returns></returns>
    public static ILocaManager Instance()
    {
      // The check and the assignment are not locked, so two threads making the first call at the
      // same time can each create an instance.
      if(null == s_instance)
      { 
	      s_instance = new LocaManager();
      }
      return s_instance; 
    }


    /// <summary>
    /// This returns null until Instance() has been called once, because it never creates the
    /// instance itself.
    /// </summary>
    public static ILocaEdit GetEditor()
    {
        return s_instance;
    }

    /// <summary>
    /// Load Locale data from XML encoded bytes
    /// </summary>
    /// <param name="xmlBytes">Bytes containing XML encoded data</param>
    /// <returns>true when locale data was parsed successfully and contains useful data, false otherwise</returns>
    public abstract bool LoadFromText(byte[] xmlBytes);
    /// <summary>
    /// Load Locale data from an XML file
    /// </summary>
    /// <param name="filename">Filename of the XML file containing locale data</param>
    /// <returns>true when locale data was parsed successfully and contains useful data, false otherwise</returns>
    public abstract bool Load(string filename);
    /// <summary>
    /// In case you need the list of characters contained in the loaded Locale.
    /// When the loaded data carries no character set, it is collected
    /// from the loaded texts.
    /// </summary>
    /// <returns></returns>
    public abstract string GetUsedCharacterSet();
    public abstract IList<string> GetKeys();
    public abstract IList<string> GetKeys(string group);
    /// <summary>
    /// The currently loaded locale
    /// </summary>
    /// <returns>A string containing locale information. When no Locale had been
    /// loaded it returns null.</returns>
    public abstract string CurrentLocale { get; }
    public abstract string this[string key] { get; }

    public abstract int NumEntries { get; }
  }

  internal class LocaManager : ILocaManager, ILocaEdit
  {
    public LocaManager(  )
    {
    }

    #region ILocaManager Implementation
    /// <summary>
    /// Load new Locale Information from a file.
    /// The path is a full absolute filepath.
    /// </summary>
    /// <param name="filename">The path to a generated or composed Locale data source</param>
    /// <returns> true when the file holds a language element, false otherwise</returns>
    public override bool Load( string filename )
    {
      // Both loaders clear the groups and the character set before parsing, so a failed or partial
      // parse leaves no data from the previous language behind.
      locaGroup.Clear();
      usedCharacters = null;

      System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
      // With no resolver, external DTDs and entities are not fetched while the file is parsed.
      xmldoc.XmlResolver = null;
      xmldoc.Load( filename );

      return ReadXML(xmldoc);
    }
    public override bool LoadFromText(byte[] xmlBytes)
    {
      locaGroup.Clear();
      usedCharacters = null;

      System.IO.MemoryStream memStream = new System.IO.MemoryStream(xmlBytes);
      System.IO.StreamReader sr = new System.IO.StreamReader(memStream);
      // The StreamReader looks for a byte order mark and otherwise reads the buffer as UTF-8, so
      // text in another encoding may come out garbled.
      string strData = sr.ReadToEnd();
      sr.Close();
      memStream.Close();

      System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
      xmldoc.XmlResolver = null;
      xmldoc.LoadXml( strData );

      return ReadXML(xmldoc);
    }

    private bool ReadXML(System.Xml.XmlDocument xmlDoc)
    {
      System.Xml.XmlNode node = xmlDoc.DocumentElement;
      if (null == node) return false;
      // Any other root name returns false, leaving an empty table while the current locale keeps
      // its old value.
      if ( node.Name.CompareTo("language") != 0 ) return false;

      // A language element without an id attribute throws here.
      currentLocale = node.Attributes["id"].InnerText;

      foreach( System.Xml.XmlNode locaNode in node.ChildNodes )
      {
        // Comments and other non-element nodes are no groups.
        if ( locaNode.NodeType != System.Xml.XmlNodeType.Element ) continue;
        // The characterset child is kept as given and is not treated as a group, so it never
        // becomes a set of keys.
        if ( 0 == locaNode.Name.CompareTo("characterset") )
        {
          usedCharacters = locaNode.InnerText;
          continue;
        }
        LocaGroup lg = new LocaGroup(locaNode.Name);
        lg.Load(locaNode);
        // Two groups with the same element name make Add throw, after the earlier groups have
        // already been loaded.
        locaGroup.Add(locaNode.Name, lg);
      }

      return true;
    }

    public void Save( string filename )
    {
      System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
      CreateXML(xmlDoc);
      xmlDoc.Save(filename);
    }

    public string SaveToText()
    {
      System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
      CreateXML(xmlDoc);
      System.IO.StringWriter sw = new System.IO.StringWriter();
      System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter( sw );
      xmlDoc.WriteTo(xtw);
      return sw.ToString();
    }

    /// <summary>
    /// This will create an XML based on the data describing the source data
    /// </summary>
    /// <param name="xmlDoc"></param>
    private void CreateXML(System.Xml.XmlDocument xmlDoc)
    {
      System.Xml.XmlNode locale = xmlDoc.CreateElement("language");
      locale.Attributes.Append(xmlDoc.CreateAttribute("id")).InnerText = currentLocale;

      foreach (KeyValuePair<string, LocaGroup> kv in locaGroup)
      {
        // create group
        System.Xml.XmlNode lgNode = xmlDoc.CreateElement(kv.Key);

        kv.Value.Save(xmlDoc, lgNode);

        locale.AppendChild(lgNode);
      }

      // The character set is always rebuilt from the current texts when saving, so a set that was
      // loaded earlier but is out of date is never written back.
      usedCharacters = CollectUniqueCharacters();
      // When every group is empty, the characterset element is left out altogether.
      if ( null != usedCharacters && usedCharacters.Length > 0)
      {
        System.Xml.XmlNode charsetNode = xmlDoc.CreateElement("characterset");
        charsetNode.InnerText = usedCharacters;
        locale.AppendChild(charsetNode);
      }

      xmlDoc.AppendChild(locale);

      System.Xml.XmlDeclaration xmldecl;
      xmldecl = xmlDoc.CreateXmlDeclaration("1.0", null, null);
      xmldecl.Encoding = "UTF-8";
      xmldecl.Standalone = null;
      // The declaration must come before the root element. An encoding of UTF-8 is only declared
      // here; the writer chosen by the caller decides the actual bytes.
      xmlDoc.InsertBefore(xmldecl, locale);
    }

    public override string GetUsedCharacterSet() 
    { 
      // An empty set is treated like a missing one and is built from the texts, then cached until
      // the next load, save or new table.
      if ( null == usedCharacters || 0 == usedCharacters.Length )
      {
        usedCharacters = CollectUniqueCharacters();
      }
      return usedCharacters; 
    }

    public override string CurrentLocale { get { return currentLocale; } }
    
    public override string this[string key]
    {
      get { return GetLocaString(key); }
    }

    public override IList<string> GetKeys()
    {
      List<string> keys = new List<string>();
      foreach (KeyValuePair<string, LocaGroup> kv in locaGroup)
      {
        IList<string> ids = kv.Value.GetIDs();
        foreach (string key in ids)
        {
          keys.Add(kv.Key + '.' + key);
        }
      }
      return keys;
    }

    public override IList<string> GetKeys(string group)
    {
      LocaGroup target = null;
      if (locaGroup.TryGetValue(group, out target))
      {
        return target.GetIDs();
      }
      return null;
    }

    /// <summary>
    /// Only the first two dot-separated parts count, so "menu.start.x" looks up "start" in group
    /// "menu". A key without a dot gives null.
    /// </summary>
    private string GetLocaString(string key)
    {
      // split the input string according to template
      string[] splitKey = key.Split(KeySplitter);
      // check if the input string is valid according to template
      if (splitKey != null && splitKey.Length >= 2 )
      {
        LocaGroup target = null;
        if (!locaGroup.TryGetValue(splitKey[0], out target)) return null;
        if (target != null)
        {
          return target[splitKey[1]];
        }
      }
      return null;
    }
    #endregion

    /// <summary>
    /// Setting "group." or just "group" on an existing group removes the whole group. A null or
    /// empty value removes a single entry. A group that does not exist yet is only created for a
    /// non-empty value. It returns false when nothing could be done.
    /// </summary>
    public bool Set(string key, string value)
    {
      bool retValue = false;
      // split the input string according to template
      string[] splitKey = key.Split(KeySplitter);
      // check if the input string is valid according to template
      if (splitKey != null && splitKey[0].Length > 0)
      {
        LocaGroup target = null;
        // find the group
        if (locaGroup.ContainsKey(splitKey[0]))
        {
          target = locaGroup[splitKey[0]];
        }
        // check if we found the group
        if (target != null)
        {
          // check if we were called with a key of 1
          if (1 == splitKey.Length || null == splitKey[1] || 0 == splitKey[1].Length)
          {
            // remove this group all together
            locaGroup.Remove(splitKey[0]);
            retValue = true;
          }
          else
          {
            target.Set(splitKey[1], value);
            retValue = true;
          }
        }
        else
        {
          // The check above already proved the group does not exist, so Add cannot throw here.
          if (splitKey.Length > 1 && splitKey[1].Length > 0 && null != value && value.Length > 0)
          {
            target = new LocaGroup(splitKey[0]);
            target.Set(splitKey[1], value);
            locaGroup.Add(splitKey[0], target);
            retValue = true;
          }
        }
      }
      return retValue;
    }

    public void InitNewLocaTable(string locale)
    {
      currentLocale = locale;
      locaGroup.Clear();
      usedCharacters = null;
    }

    public IList<string> GetLocaGroupNames()
    {
      List<string> groupNames = new List<string>();
      foreach (KeyValuePair<string, LocaGroup> kv in locaGroup)
      {
        groupNames.Add(kv.Key);
      }
      return groupNames;
    }

    public IList<string> GetLocaIDs(string groupName)
    {
      if (!locaGroup.ContainsKey(groupName)) return null;
      return locaGroup[groupName].GetIDs();
    }

    public override int NumEntries
    {
      get 
      {
        int num = 0;
        foreach (KeyValuePair<string, LocaGroup> kv in locaGroup)
        {
          num += kv.Value.NumEntries;
        }
        return num;
      }
    }

    private string CollectUniqueCharacters()
    {
      StringBuilder sb = new StringBuilder();
      foreach (KeyValuePair<string, LocaGroup> kv in locaGroup)
      {
        kv.Value.CollectUniqueCharacters(sb);
      }
      List<Rune> unsortedChars = new List<Rune>(sb.ToString().EnumerateRunes());

      // Sorting by code point gives an ordinal order that keeps surrogate pairs together.
      unsortedChars.Sort();

      return string.Concat(unsortedChars);
    }

    private Dictionary<string, LocaGroup> locaGroup = new Dictionary<string, LocaGroup>( );
    private string currentLocale;
    private string usedCharacters;
    /// <summary>
    /// Keys take the form "group.key", split at the dot.
    /// </summary>
    private static char[] KeySplitter = { '.' };

  }
}
