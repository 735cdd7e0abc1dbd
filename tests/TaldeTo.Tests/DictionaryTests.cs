/*
 * Checks ProcessTransactionDictionary against its field-definitions file. The fact runs this
 * assembly's Main in a fresh AppDomain. Main runs Scenario and stores any exception's text,
 * assertion failures included, in that domain's "failure" slot, and the fact expects the slot to
 * be null. Scenario lets a new dictionary recreate the file and exercises keys, errors, XML output
 * and Load. It then saves a narrower list and checks that a second dictionary obeys it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace TaldeTo.Tests {
  public class DictionaryTests {
    // ValidatedDictionary keeps its field definitions beside the entry assembly, which a test host's AppDomain
    // lacks: the scenario runs as the entry point of this (exe) test assembly in an AppDomain of its own.
    [Fact]
    public void ProcessTransactionDictionary_KeysFieldFileAndXml() {
      AppDomain domain = AppDomain.CreateDomain("FieldDefinitions", null, AppDomain.CurrentDomain.SetupInformation);
      try {
        domain.ExecuteAssembly(typeof(DictionaryTests).Assembly.Location);
        Assert.Null(domain.GetData("failure"));
      } finally {
        AppDomain.Unload(domain);
      }
    }

    static void Main() {
      try {
        Scenario();
      } catch (Exception ex) {
        AppDomain.CurrentDomain.SetData("failure", ex.ToString());
      }
    }

    static void Scenario() {
      string file = ValidatedDictionary.FieldList_FileName();
      // Deleting the file first makes the constructor write it anew, which the next two asserts
      // observe.
      if (File.Exists(file)) { File.Delete(file); }
      try {
        ProcessTransactionDictionary fresh = new ProcessTransactionDictionary();
        Assert.True(File.Exists(file));
        Assert.Contains("<field>RentalAgrmntNbr</field>", File.ReadAllText(file));
        Assert.True(fresh.Add("rentalagrmntnbr", "RA 7"));
        Assert.True(fresh.Add("AUDITNO", "12"));
        Assert.Equal("RA 7", fresh.Values["RentalAgrmntNbr"]);
        Assert.Equal("12", fresh.CaseInsensativeFind("auditNo"));
        Exception ex = Assert.Throws<Exception>(() => fresh.Add("cardnumber", "4111"));
        Assert.Contains("Invalid Key", ex.Message);
        Assert.False(fresh.Add("cardnumber", "4111", suppress_exceptions: true));
        // Both failed adds are counted in Errors: the one that threw and the suppressed one.
        Assert.Equal(2, fresh.Errors.Count);
        // A key takes the spelling of the definition it matched. The value is form-encoded, so the
        // space in "RA 7" becomes '+'. The exclusion list also matches regardless of case.
        Assert.Equal("<RentalAgrmntNbr>RA+7</RentalAgrmntNbr><auditno>12</auditno>", fresh.AsXML());
        Assert.Equal("<auditno>12</auditno>", fresh.AsXML(new List<string> { "RENTALAGRMNTNBR" }));

        Assert.False(fresh.Load(new Dictionary<string, string> { { "roomrate", "99.00" }, { "bogus", "1" } }, suppress_exceptions: true));
        Assert.Equal("99.00", fresh.Values["roomrate"]);
        // There is one error here after two before, so Load does not keep the earlier errors.
        Assert.Single(fresh.Errors);
        Assert.Throws<Exception>(() => fresh.Load(null));

        // The definitions file is read back: a list saved there is the one the next dictionary allows.
        fresh.Save(true, new List<string> { "auditno", "LaneNumber" });
        // Save replaced the allowed list, so roomrate, accepted before it, is now refused.
        ProcessTransactionDictionary reread = new ProcessTransactionDictionary();
        Assert.True(reread.Add("lanenumber", "3"));
        Assert.Equal("3", reread.Values["LaneNumber"]);
        Assert.False(reread.Add("roomrate", "1", suppress_exceptions: true));
      } finally {
        if (File.Exists(file)) { File.Delete(file); }
      }
    }
  }
}
