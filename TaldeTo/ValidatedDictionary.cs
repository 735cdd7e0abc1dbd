/*
 * Keeps string key/value pairs and admits a key only if it passes the current rules, using
 * trimmed, case-insensitive matching. A key is admitted if it matches an allowed key, or, when
 * AllowUnforbiddenKeys is set, if it is any key at all, and in both cases only if it matches no
 * forbidden key. The allowed and forbidden lists come from factory delegates that RefreshRules
 * calls again, which also empties the values. Accepted keys are stored under the spelling of the
 * matching list entry. Separately, Load(Boolean) and Save persist a key list to an XML file beside
 * the entry assembly, in a section named after the runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;

namespace TaldeTo {
  public class ValidatedDictionary {
    /// <summary>
    /// Stored pairs, keyed by the spelling FixKeyCase returns.
    /// </summary>
    public Dictionary<string, string> Values;
    /// <summary>
    /// Messages from failed Add and Load calls; Load(Dictionary) and Clear reset it, while Add only
    /// appends.
    /// </summary>
    public List<string> Errors;
    protected List<String> AllowedKeys = null;
    protected List<String> ForbiddenKeys = null;
    /// <summary>
    /// Kept so that RefreshRules can rebuild the lists after the rules are set.
    /// </summary>
    private delKeyNameFactory delSavedAllowedKeyFactory;
    private delKeyNameFactory delSavedForbiddenKeyFactory;
    /// <summary>
    /// When true, a key missing from both lists is accepted exactly as written.
    /// </summary>
    private Boolean AllowUnforbiddenKeys;

    /// <summary>
    /// Both factories are optional, and a null factory yields an empty list, so with the default
    /// arguments no key is valid.
    /// </summary>
    public ValidatedDictionary(delKeyNameFactory allowedkeyfactory = null, delKeyNameFactory forbiddenkeyfactory = null, Boolean allowunforbiddenkeys = false) {
      AllowUnforbiddenKeys = allowunforbiddenkeys;
      delSavedAllowedKeyFactory = allowedkeyfactory;
      delSavedForbiddenKeyFactory = forbiddenkeyfactory;
      Values = new Dictionary<string, string>(); Errors = new List<string>();
      RefreshRules();
    }

    /// <summary>
    /// Returns FieldDefinitions.cfg in the entry assembly's directory, creating that directory
    /// first if it is absent.
    /// </summary>
    public static string FieldList_FileName() {
      var assyloc = System.IO.Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
      if (!Directory.Exists(assyloc)) { Directory.CreateDirectory(assyloc); }
      return Path.Combine(assyloc, "FieldDefinitions.cfg");
    }

    /// <summary>
    /// Empties the chosen list, then refills it from the Fields/field entries under
    /// FieldDefinitions/TypeName_Allowed or _Forbidden. It returns true only when that section
    /// exists, even if it has no fields, and a missing file or section leaves the list empty. A
    /// later RefreshRules replaces whatever was loaded here with factory output.
    /// </summary>
    public Boolean Load(Boolean allowed) {
      Boolean result = false;
      if (allowed) { AllowedKeys.Clear(); } else { ForbiddenKeys.Clear(); }
      var myfile = FieldList_FileName();
      var nodepath = GetType().Name + (allowed ? "_Allowed" : "_Forbidden");
      var parentnodepath = "FieldDefinitions";
      if (File.Exists(myfile)) {
        XmlDocument xd = new XmlDocument();
        xd.Load(myfile);
        if (xd.GetElementsByTagName(parentnodepath).Count > 0) {
          XmlNode parentnode = xd.SelectSingleNode(parentnodepath);
          if (parentnode != null) {
            XmlNode mynode = parentnode.SelectSingleNode(nodepath);
            if (mynode != null) {
              result = true;
              XmlNodeList nl = mynode.SelectNodes("Fields/field");
              foreach (XmlNode n in nl) {
                if (allowed) {
                  AllowedKeys.Add(n.InnerText);
                } else {
                  ForbiddenKeys.Add(n.InnerText);
                }
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Rewrites only this type's section: an existing one is removed, other sections stay, and a
    /// declaration and FieldDefinitions root are added when absent. For example, a type named Foo
    /// saved with allowed true and fields [a] writes Foo_Allowed/Fields/field containing a under
    /// the root.
    /// </summary>
    public void Save(Boolean allowed, List<String> fields) {
      var myfile = FieldList_FileName();
      var parentnodepath = "FieldDefinitions";
      var nodepath = GetType().Name + (allowed ? "_Allowed" : "_Forbidden");
      XmlDocument xd = new XmlDocument();
      if (File.Exists(myfile)) {
        xd.Load(myfile);
        if (xd.GetElementsByTagName(parentnodepath).Count > 0) {
          var parentnode = xd.SelectSingleNode(parentnodepath);
          if (parentnode != null) {
            var mynode = parentnode.SelectSingleNode(nodepath);
            if (mynode != null) {
              parentnode.RemoveChild(mynode);
            }
          }
        }
      }
      if (xd.DocumentElement == null) {
        var declarationnode = xd.CreateNode(XmlNodeType.XmlDeclaration, "", "");
        xd.AppendChild(declarationnode);
      }
      if (xd.GetElementsByTagName(parentnodepath).Count ==0) {
        var newparentnode = xd.CreateNode(XmlNodeType.Element, parentnodepath, "");
        xd.AppendChild(newparentnode);
      }
      var rootnode = xd.SelectSingleNode(parentnodepath);
      if (rootnode != null) {
        var mynode = xd.CreateElement(nodepath);
        var myfieldsnode = xd.CreateElement("Fields");
        foreach (var f in fields) {
          var fieldname = "field";
          var fieldvalue = f;
          var fieldnode = xd.CreateElement(fieldname);
          fieldnode.InnerText = fieldvalue;
          myfieldsnode.AppendChild(fieldnode);
        }
        mynode.AppendChild(myfieldsnode);
        rootnode.AppendChild(mynode);
      }
      xd.Save(myfile);
    }

    /// <summary>
    /// Replaces the factories and the flag, after which RefreshRules empties Values and Errors.
    /// </summary>
    public void SetRules(delKeyNameFactory allowedkeyfactory, delKeyNameFactory forbiddenkeyfactory = null, Boolean allowunforbiddenkeys = false) {
      AllowUnforbiddenKeys = allowunforbiddenkeys;
      delSavedAllowedKeyFactory = allowedkeyfactory;
      delSavedForbiddenKeyFactory = forbiddenkeyfactory;
      RefreshRules();
    }

    public void RefreshRules() {
      if (AllowedKeys != null) { AllowedKeys.Clear(); }
      if (ForbiddenKeys != null) { ForbiddenKeys.Clear(); }
      AllowedKeys = (delSavedAllowedKeyFactory != null) ? delSavedAllowedKeyFactory() : new List<string>();
      ForbiddenKeys = (delSavedForbiddenKeyFactory != null) ? delSavedForbiddenKeyFactory() : new List<string>();
      Clear();
    }

    /// <summary>
    /// Adds each pair with exceptions suppressed, so every invalid key is recorded, then throws one
    /// exception joining all errors unless suppress_exceptions is set. Values already present are
    /// kept or overwritten per key. A null dictionary records an error and returns false, while an
    /// empty one returns true.
    /// </summary>
    public Boolean Load(Dictionary<string, string> values, Boolean suppress_exceptions = false) {
      Boolean result = false;
      Errors.Clear();
      if (values != null) {
        result = true;
        foreach (var k in values.Keys) {
          var loaded = Add(k, values[k], suppress_exceptions: true);
          if (!loaded) { result = false; }
        }
      } else { Errors.Add("Error During Load() : provided values list is null"); }
      if (!result && !suppress_exceptions) { throw new Exception(string.Join("; ", Errors)); }
      return result;
    }

    /// <summary>
    /// A null key becomes empty. For example, with allowed list [Amount], the key "amount" is fixed
    /// to "Amount", validated, and stored under "Amount". A key in both lists is rejected because
    /// the forbidden check wins, and an unknown key is reported by its fixed form, which is empty.
    /// </summary>
    public Boolean Add(String key, string value, Boolean suppress_exceptions = false) {
      Boolean result = false;
      var fixedkey = FixKeyCase(key ?? "");
      if (ValidateKey(fixedkey)) {
        result = true;
        if (Values.Keys.Contains(fixedkey)) {
          Values[fixedkey] = value;
        } else {
          Values.Add(fixedkey, value);
        }
      } else {
        var error = "Error During Add(" + fixedkey + ", " + value + ") : Invalid Key";
        Errors.Add(error);
        if (!suppress_exceptions) { throw new Exception(error); }
      }
      return result;
    }

    public void Clear() { Values.Clear(); Errors.Clear(); }

    /// <summary>
    /// Trimmed, case-insensitive lookup that returns "" when nothing matches; if several stored
    /// keys match, the last one enumerated wins.
    /// </summary>
    public string CaseInsensativeFind(string key) {
      String result = "";
      foreach (var s in Values.Keys) {
        if (s.Trim().ToUpper() == key.Trim().ToUpper()) { result = Values[s]; }
      }
      return result;
    }

    /// <summary>
    /// Returns the list entry's own spelling for a trimmed, case-insensitive match, checking the
    /// allowed list first, with a later duplicate winning. Otherwise it returns the key unchanged
    /// when AllowUnforbiddenKeys is set, and "" if not.
    /// </summary>
    private string FixKeyCase(string key) {
      String result = "";
      if (AllowedKeys != null) {
        foreach (var s in AllowedKeys) {
          if (s.Trim().ToUpper() == key.Trim().ToUpper()) { result = s; }
        }
      }
      if (result == "" && ForbiddenKeys != null) {
        foreach (var s in ForbiddenKeys) {
          if (s.Trim().ToUpper() == key.Trim().ToUpper()) { result = s; }
        }
      }
      if (result == "" && AllowUnforbiddenKeys) {
        result = key;
      }
      return result;
    }

    /// <summary>
    /// Starts from AllowUnforbiddenKeys, becomes true on an allowed match, then false on any
    /// forbidden match.
    /// </summary>
    private Boolean ValidateKey(string key) {
      Boolean result = AllowUnforbiddenKeys;
      if (AllowedKeys != null) {
        foreach (var s in AllowedKeys) {
          if (s.Trim().ToUpper() == key.Trim().ToUpper()) { result = true; }
        }
      }
      if (result && ForbiddenKeys != null) {
        foreach (var s in ForbiddenKeys) {
          if (s.Trim().ToUpper() == key.Trim().ToUpper()) { result = false; }
        }
      }
      return result;
    }
    /// <summary>
    /// Concatenates Utility.optionalxml output for each URL-encoded value in dictionary order. It
    /// skips keys listed in Fields2Skip (trimmed, case-insensitive) and values that are null or
    /// whitespace, and an empty dictionary gives "".
    /// </summary>
    public String AsXML(List<String> Fields2Skip = null) {
      String result = "";
      if (Values.Keys.Count > 0) {
        foreach (string header in Values.Keys) {
          bool keep = true;
          if (Fields2Skip != null) {
            foreach (var val in Fields2Skip) {
              if (header.Trim().ToUpper() == val.Trim().ToUpper()) { keep = false; }
            }
          }
          if (keep) {
            if (!string.IsNullOrWhiteSpace(Values[header])) {
              result += Utility.optionalxml(header, Utility.UrlEncode(Values[header]));
            }
          }
        }
      }
      return result;
    }

  }
}
