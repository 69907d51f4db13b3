/*
 * Loads translation text from every XML file in a folder under the executable's "lang" directory
 * and answers lookups by name, case-insensitively. Setting path raises PreChangeLanguage, clears
 * the four tables, deserializes each *.xml file into a temporary Language whose XML array setters
 * fill its tables, merges that into this instance, then raises PostChangeLanguage. A later file
 * overrides an earlier entry with the same name. Lookup methods log errors to stderr and return
 * the caller's default.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;

namespace V.Forms
{
  [XmlRoot("Dictionary")]
  public class Language
  {
    #region lang, id
    /// <summary>
    /// One shared instance is exposed through languageGlobal. The id counter is static, so every
    /// instance and every loaded file draws from the same rising sequence, and the XML getters can
    /// order entries by load order.
    /// </summary>
    static protected Language m_languageGlobal = new Language();
    static protected int m_id = 0;
    #endregion

    #region path
    protected string m_path = string.Empty;

    event EventHandler m_evPreChangeLanguage = null;
    public event EventHandler PreChangeLanguage
    {
      add { m_evPreChangeLanguage += value; }
      remove { m_evPreChangeLanguage -= value; }
    }

    public void OnPreChangeLanguage()
    {
      if (m_evPreChangeLanguage != null)
      {
        m_evPreChangeLanguage(this, EventArgs.Empty);
      }
    }

    event EventHandler m_evPostChangeLanguage = null;
    public event EventHandler PostChangeLanguage
    {
      add { m_evPostChangeLanguage += value; }
      remove { m_evPostChangeLanguage -= value; }
    }

    public void OnPostChangeLanguage()
    {
      if (m_evPostChangeLanguage != null)
      {
        m_evPostChangeLanguage(this, EventArgs.Empty);
      }
    }

    [Browsable(false)]
    [XmlIgnore]
    static public Language languageGlobal
    {
      get { return m_languageGlobal; }
    }

    [XmlIgnore]
    [Browsable(false)]
    public string path
    {
      get { return m_path; }
      set
      {
        // Assigning the current value returns early, so no events fire and no reload happens even
        // if the files on disk have changed.
        if (m_path == value)
          return;

        OnPreChangeLanguage();
        m_path = value;
        try
        {
          // The tables are cleared first so entries from the previous folder do not survive. If
          // GetFiles throws, for example on a missing directory, the outer catch logs it and
          // PostChangeLanguage still fires, leaving the tables empty.
          Reset();
          foreach (string file in Directory.GetFiles(fullPath, "*.xml"))
          {
            // Each file has its own try, so one unreadable or malformed file is logged and skipped
            // while the rest still load.
            try
            {
              XmlSerializer sr = new XmlSerializer(typeof(Language));
              TextReader tr = new StreamReader(file, Encoding.UTF8);
              try
              {
                // Deserializing builds a fresh Language whose XML setters fill its tables. A null
                // result from the cast is ignored by Add.
                Add(sr.Deserialize(tr) as Language);
              }
              finally
              {
                tr.Close();
              }
            }
            catch (Exception ex)
            {
              Console.Error.WriteLine(ex);
            }
          }
        }
        catch (Exception e)
        {
          Console.Error.WriteLine(e);
        }
        OnPostChangeLanguage();
      }
    }

    [XmlIgnore]
    [Browsable(false)]
    public string fullPath
    {
      // For example, path "nl" gives <exe dir>/lang/nl, and an empty path gives the lang folder
      // itself.
      get { return Path.Combine(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "lang"), m_path); }
    }
    #endregion

    #region for program use
    /// <summary>
    /// Lookups lower-case the name, matching the lower-cased keys the XML setters store. The two
    /// characters backslash and n in a stored value become a real newline. A missing name, a null
    /// name or a null value yields defaultValue.
    /// </summary>
    public string GetExpresion(string name, string defaultValue)
    {
      try
      {
        if (name != null && m_expresions.Contains(name.ToLower()))
        {
          string value = (m_expresions[name.ToLower()] as LangExpresion).value;
          if (value != null)
            return value.Replace("\\n", "\n");
        }
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
      return defaultValue;
    }

    public string GetPropertyText(string name, string defaultValue)
    {
      try
      {
        if (name != null && m_properties.Contains(name.ToLower()))
          return (m_properties[name.ToLower()] as LangProperty).value;
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
      return defaultValue;
    }

    public string GetPropertyCategory(string name, string defaultValue)
    {
      try
      {
        if (name != null && m_properties.Contains(name.ToLower()))
          return (m_properties[name.ToLower()] as LangProperty).category;
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
      return defaultValue;
    }

    public string GetMenuItem(string name, string defaultValue)
    {
      try
      {
        if (name != null && m_menuItems.Contains(name.ToLower()))
          return (m_menuItems[name.ToLower()] as LangMenuItem).value;
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
      return defaultValue;
    }

    /// <summary>
    /// Tooltips are not a separate table: this reads the tooltip attribute of the menu-item entry
    /// with the same name.
    /// </summary>
    public string GetToolTip(string name, string defaultValue)
    {
      try
      {
        if (name != null && m_menuItems.Contains(name.ToLower()))
          return (m_menuItems[name.ToLower()] as LangMenuItem).tooltip;
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
      return defaultValue;
    }

    /// <summary>
    /// Formats get the same backslash-n to newline conversion as expressions.
    /// </summary>
    public string GetFormat(string name, string defaultValue)
    {
      try
      {
        if (name != null && m_formats.Contains(name.ToLower()))
        {
          string value = (m_formats[name.ToLower()] as LangFormat).value;
          if (value != null)
            return value.Replace("\\n", "\n");
        }
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
      return defaultValue;
    }
    #endregion

    #region for algemene use
    protected Hashtable m_expresions = new Hashtable();
    protected Hashtable m_properties = new Hashtable();
    protected Hashtable m_menuItems = new Hashtable();
    protected Hashtable m_formats = new Hashtable();

    /// <summary>
    /// Each table is emptied in place rather than replaced.
    /// </summary>
    public void Reset()
    {
      try
      {
        m_expresions.Clear();
        m_properties.Clear();
        m_menuItems.Clear();
        m_formats.Clear();
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
    }

    /// <summary>
    /// Every entry of from is written into to under the same key, so the incoming entry replaces
    /// any existing one.
    /// </summary>
    protected void Add(Hashtable from, Hashtable to)
    {
      try
      {
        if (to != null && from != null && from.Keys != null)
          foreach (object key in from.Keys)
          {
            // On a name collision, the incoming entry takes the replaced entry's id plus 1000000,
            // so it sorts after normally numbered entries. Example: replacing id 5 gives 1000005.
            if (to.Contains(key))
              (from[key] as LangID).id = (to[key] as LangID).id + 1000000;
            to[key] = from[key];
          }
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
    }

    /// <summary>
    /// Merges each of the four tables of lang into the matching table here. A null lang does
    /// nothing.
    /// </summary>
    public void Add(Language lang)
    {
      try
      {
        if (lang != null)
        {
          Add(lang.m_expresions, m_expresions);
          Add(lang.m_properties, m_properties);
          Add(lang.m_menuItems, m_menuItems);
          Add(lang.m_formats, m_formats);
        }
      }
      catch (System.Exception e)
      { Console.Error.WriteLine(e); }
    }

    /// <summary>
    /// The id is not written to XML. It only records load order for the sorted XML getters.
    /// </summary>
    public class LangID
    {
      [XmlIgnore]
      public int id = 0;
    }

    [XmlType("LangExpresion")]
    public class LangExpresion : LangID
    {
      [XmlAttribute("name")]
      public string name = string.Empty;

      [XmlAttribute("value")]
      public string value = string.Empty;
    }

    [XmlType("LangProperty")]
    public class LangProperty : LangID
    {
      [XmlAttribute("name")]
      public string name = string.Empty;

      [XmlAttribute("value")]
      public string value = string.Empty;

      [XmlAttribute("category")]
      public string category = string.Empty;
    }

    [XmlType("LangMenuItem")]
    public class LangMenuItem : LangID
    {
      [XmlAttribute("name")]
      public string name = string.Empty;

      [XmlAttribute("value")]
      public string value = string.Empty;

      [XmlAttribute("tooltip")]
      public string tooltip = string.Empty;
    }

    [XmlType("LangFormat")]
    public class LangFormat : LangID
    {
      [XmlAttribute("name")]
      public string name = string.Empty;

      [XmlAttribute("value")]
      public string value = string.Empty;
    }

    public class LangIDComparer : IComparer
    {
      int IComparer.Compare(object x, object y)
      {
        // Ascending by id. Both arguments must be LangID instances.
        return (x as LangID).id.CompareTo((y as LangID).id);
      }
    }

    /// <summary>
    /// The getter returns entries sorted by id, which is the order they were loaded. The setter
    /// gives each entry the next global id and keys it by its lower-cased name, so a duplicate name
    /// within one file keeps the later entry. An entry without a name throws on ToLower, which ends
    /// in the per-file catch during loading.
    /// </summary>
    [XmlArray("ExpresionList")]
    [XmlArrayItem("Expresion")]
    [Browsable(false)]
    public LangExpresion[] XMLexpresions
    {
      get
      {
        // ToArray with an element type builds a typed LangExpresion[], which is what lets the
        // as-cast below succeed.
        Array expresions = (new ArrayList(m_expresions.Values)).ToArray(typeof(LangExpresion));
        Array.Sort(expresions, new LangIDComparer());
        return expresions as LangExpresion[];
      }

      set
      {
        if (value != null)
          foreach (LangExpresion exp in value)
          {
            exp.id = m_id++;
            m_expresions[exp.name.ToLower()] = exp;
          }
      }
    }

    /// <summary>
    /// Works the same way as XMLexpresions, for property text and category.
    /// </summary>
    [XmlArray("PropertyList")]
    [XmlArrayItem("Property")]
    [Browsable(false)]
    public LangProperty[] XMLproperties
    {
      get
      {
        Array properties = (new ArrayList(m_properties.Values)).ToArray(typeof(LangProperty));
        Array.Sort(properties, new LangIDComparer());
        return properties as LangProperty[];
      }

      set
      {
        if (value != null)
          foreach (LangProperty prop in value)
          {
            prop.id = m_id++;
            m_properties[prop.name.ToLower()] = prop;
          }
      }
    }

    /// <summary>
    /// Works the same way as XMLexpresions. These entries also supply the tooltips.
    /// </summary>
    [XmlArray("MenuItemList")]
    [XmlArrayItem("MenuItem")]
    [Browsable(false)]
    public LangMenuItem[] XMLmenuItems
    {
      get
      {
        Array menuItems = (new ArrayList(m_menuItems.Values)).ToArray(typeof(LangMenuItem));
        Array.Sort(menuItems, new LangIDComparer());
        return menuItems as LangMenuItem[];
      }

      set
      {
        if (value != null)
          foreach (LangMenuItem menu in value)
          {
            menu.id = m_id++;
            m_menuItems[menu.name.ToLower()] = menu;
          }
      }
    }

    /// <summary>
    /// Works the same way as XMLexpresions, for format strings.
    /// </summary>
    [XmlArray("FormatList")]
    [XmlArrayItem("Format")]
    [Browsable(false)]
    public LangFormat[] XMLformats
    {
      get
      {
        Array formats = (new ArrayList(m_formats.Values)).ToArray(typeof(LangFormat));
        Array.Sort(formats, new LangIDComparer());
        return formats as LangFormat[];
      }

      set
      {
        if (value != null)
          foreach (LangFormat fmt in value)
          {
            fmt.id = m_id++;
            m_formats[fmt.name.ToLower()] = fmt;
          }
      }
    }
    #endregion
  }
}
