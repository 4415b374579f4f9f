/*
 * Parses a semicolon-separated list of key=value pairs into a case-insensitive table, lets callers
 * read, set and remove values by key, and writes the entries back out as a string. Keys are
 * trimmed and their inner whitespace is collapsed to one space, so "data   source" and "Data
 * Source" reach the same entry. The output leaves out empty values, and it leaves out the
 * provider, user id, password, initial catalog and database entries unless the caller's flags ask
 * for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace InstallationPackage.Common
{
  internal class ConnectionString : System.Collections.IEnumerable, System.ICloneable
  {
    internal const string PROVIDER = "Provider";
    internal const string DATA_SOURCE = "Data Source";
    internal const string USER_ID = "User Id";
    internal const string PASSWORD = "Password";
    internal const string INITIAL_CATALOG = "Initial Catalog";
    internal const string INTEGRATED_SECURITY = "Integrated Security";
    internal const string DATABASE = "Database";
    internal const string SERVER = "Server";

    /// <summary>
    /// Keys compare by invariant culture, ignoring case. Entries enumerate in the order they were
    /// added, which sets the order of pairs in ToString.
    /// </summary>
    private System.Collections.Specialized.ListDictionary _table;

    public ConnectionString()
    {
      _table = new System.Collections.Specialized.ListDictionary(System.Collections.CaseInsensitiveComparer.DefaultInvariant);
    }

    public ConnectionString(string connectionString)
      : this()
    {
      // A null or empty input leaves the table empty, so ToString then returns null.
      if ((connectionString != null) && (connectionString.Length != 0))
      {
        try
        {
          // One builder is reused for every key and is reset after each entry.
          StringBuilder keyBuilder = new StringBuilder(32);
          foreach (string pair in connectionString.Split(';'))
          {
            if (pair.Length != 0)
            {
              // The pair splits at its first '=' only, so in "Password=a=b" the value is "a=b".
              string[] parts = pair.Split(new char[] { '=' }, 2);
              // A segment with no '=' gives one part and is skipped, as are empty segments such as
              // the one after a trailing ';'.
              if ((parts != null) && (parts.Length != 1))
              {
                // For example, "  Data \t Source " is trimmed and split into "Data" and "Source",
                // which are rejoined as "Data Source".
                string[] words = Regex.Split(parts[0].Trim(), @"\s+");
                for (int index = 0; index < words.Length; index++)
                {
                  keyBuilder.Append(words[index]);
                  if (index != words.Length - 1)
                  {
                    keyBuilder.Append(' ');
                  }
                }
                // A repeated key keeps the later value. Empty values are stored here, unlike
                // through the indexer, and ToString skips them.
                _table[keyBuilder.ToString()] = parts[1].Trim();
                keyBuilder.Length = 0;
              }
            }
          }
        }
        catch (Exception e)
        {
          // A parse error is traced and swallowed, and the entries added before it stay.
          Trace.WriteLine(e);
        }
      }
    }

    /// <summary>
    /// The copy gets its own table, so later changes to either instance do not touch the other.
    /// </summary>
    protected ConnectionString(ConnectionString cs)
      : this()
    {
      foreach (DictionaryEntry entry in cs._table)
      {
        _table.Add(entry.Key, entry.Value);
      }
    }

    public static ConnectionString Parse(string connectionString)
    {
      return new ConnectionString(connectionString);
    }

    public override string ToString()
    {
      return ToString(OptionalConnectionStringFields.Catalog | OptionalConnectionStringFields.Database);
    }

    public string ToString(OptionalConnectionStringFields includeFields)
    {
      if (_table.Count == 0)
      {
        return null;
      }
      StringBuilder builder = new StringBuilder(128);
      foreach (DictionaryEntry entry in _table)
      {
        string key = (string)entry.Key;
        string value = (string)entry.Value;
        if ((string.IsNullOrEmpty(value)) == false)
        {
          // Each key among the five optional ones is written only when its flag is set, and all
          // other keys are always written. For example, ToString() on "Provider=P;Data
          // Source=s;Password=x;Database=d" gives "Data Source=s;Database=d;".
          if ((string.Compare(PROVIDER, key, true) != 0) || ((includeFields & OptionalConnectionStringFields.Provider) == OptionalConnectionStringFields.Provider))
          {
            if ((string.Compare(USER_ID, key, true) != 0) || ((includeFields & OptionalConnectionStringFields.UserId) == OptionalConnectionStringFields.UserId))
            {
              if ((string.Compare(PASSWORD, key, true) != 0) || ((includeFields & OptionalConnectionStringFields.Password) == OptionalConnectionStringFields.Password))
              {
                if ((string.Compare(INITIAL_CATALOG, key, true) != 0) || ((includeFields & OptionalConnectionStringFields.Catalog) == OptionalConnectionStringFields.Catalog))
                {
                  if ((string.Compare(DATABASE, key, true) != 0) || ((includeFields & OptionalConnectionStringFields.Database) == OptionalConnectionStringFields.Database))
                  {
                    builder.AppendFormat("{0}={1};", key, value);
                  }
                }
              }
            }
          }
        }
      }
      return builder.ToString();
    }

    public IEnumerator GetEnumerator()
    {
      return _table.GetEnumerator();
    }

    public string this[string key]
    {
      get { return (string)_table[key]; }
      set
      {
        // Assigning null or empty removes the key, and reading a missing key returns null.
        if (string.IsNullOrEmpty(value))
        {
          _table.Remove(key);
        }
        else
        {
          _table[key] = value;
        }
      }
    }

    public object Clone()
    {
      return new ConnectionString(this);
    }

    public void Clear()
    {
      _table.Clear();
    }

    public static bool operator ==(ConnectionString cs1, ConnectionString cs2)
    {
      if (object.ReferenceEquals(cs1, null))
      {
        return object.ReferenceEquals(cs2, null);
      }
      if (object.ReferenceEquals(cs2, null))
      {
        return false;
      }
      // Keys are unique, so equal counts plus every key of cs1 matching in cs2 means both hold the
      // same key set.
      if (cs1._table.Count != cs2._table.Count)
      {
        return false;
      }

      foreach (DictionaryEntry entry in cs1)
      {
        // Values compare by exact text, case included, while the lookup ignores key case.
        if (!object.Equals(cs2._table[entry.Key], entry.Value))
        {
          return false;
        }
      }
      return true;
    }

    public static bool operator !=(ConnectionString cs1, ConnectionString cs2)
    {
      return !(cs1 == cs2);
    }

    public override bool Equals(object obj)
    {
      // A non-ConnectionString argument becomes null and so compares unequal.
      return (obj as ConnectionString) == this;
    }

    public bool Equals(ConnectionString cs)
    {
      return cs == this;
    }

    /// <summary>
    /// Combines the entries in any order, keys ignoring case and values by their text, as the
    /// equality operator compares them, so equal instances hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = _table.Count;
      foreach (DictionaryEntry entry in _table)
      {
        hash ^= StringComparer.InvariantCultureIgnoreCase.GetHashCode(entry.Key) ^ (entry.Value == null ? 0 : entry.Value.GetHashCode());
      }
      return hash;
    }
  }
}
