// Stand-in for the TaldeTo payment gateway's web services (NOT the real gateway): reports.asmx, the session
// pages and sessions.asmx, images.asmx and the receipt pages, computed from the transactions, batches,
// sessions and images the stand-in holds in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Gateway {
  public partial class GatewayServer {
    class Session {
      public Record Fields = new Record();
      public Record User = new Record();
    }

    readonly List<Session> sessions = new List<Session>();
    readonly Dictionary<string, Record> images = new Dictionary<string, Record>(StringComparer.OrdinalIgnoreCase);

    static readonly string[] SessionRequestKeys = { "username", "password", "clientid", "siteid", "priceid", "formname", "transtype", "amount" };
    static readonly string[] CheckKeys = { "sessionid", "completed", "approved", "declinecount", "gateid", "transtype", "authcode", "avsreply", "cvv2reply",
      "declinestr", "cardtype", "cardname", "first6", "last4", "keyed", "expmonth", "expyear", "invoiceno", "corporatecardindicator", "processor_token", "approvedamt" };

    Reply HandleMore(string path, Form f, string baseurl) {
      const string reports = "/wswebservices/reports.asmx/", images = "/wswebservices/images.asmx/";
      switch (path) {
        case reports + "getbatchhistory2": return Xml(Authorized(f, BatchHistory));
        case reports + "getbatchsummary2": return Xml(Authorized(f, BatchSummary));
        case reports + "getdailysummary": return Xml(Authorized(f, DailySummary));
        case reports + "gettransactiondetails3": return Xml(Authorized(f, TransactionDetails));
        case reports + "searchtransactions4": return Xml(Authorized(f, SearchTransactions));
        case reports + "getopenauths2": return Xml(Authorized(f, OpenAuths));
        case reports + "getclosedbatchtransactions2": return Xml(Authorized(f, ClosedBatchTransactions));
        case reports + "getopenbatch2":
          return Xml(Authorized(f, x => Ok("Open batch") + X("openbatchreport", Elements(transactions.Where(t => IsOpenBatch(t) && Matches(x.Get("siteid"), t.Get("siteid"))), true))));
        case "/soft/createsession.asp": return Xml(Authorized(f, x => CreateSession(x, baseurl)));
        case "/soft/checksession.asp": return Xml(Authorized(f, CheckSession));
        case "/soft/sendsession.asp": return Xml(Authorized(f, SendSession));
        case "/soft/cancelsession.asp": return Xml(Authorized(f, CancelSession));
        case "/soft/destroysession.asp": return Xml(Authorized(f, DestroySession));
        case "/soft/spawnsession.asp": return Xml(SpawnSession(f, baseurl));
        case "/wswebservices/sessions.asmx/searchsessions": return Xml(Authorized(f, SearchSessions));
        case "/wswebservices/sessions.asmx/getsessionfields": return Xml(Authorized(f, SessionFields));
        case images + "uploadcheck": return Xml(Authorized(f, x => Upload(x, "check")));
        case images + "uploadreceipt": return Xml(Authorized(f, x => Upload(x, "receipt")));
        case images + "uploadsignature": return Xml(Authorized(f, x => Upload(x, "signature")));
        case images + "downloadcheck": return Xml(Authorized(f, x => Download(x, "check")));
        case images + "downloadreceipt": return Xml(Authorized(f, x => Download(x, "receipt")));
        case images + "downloadsignature": return Xml(Authorized(f, x => Download(x, "signature")));
        case "/wswebservices/getsignatureimage.ashx": return SignatureImage(f);
        case "/wswebservices/getreceipt.asp": return Receipt(f);
        case "/wswebservices/getemvreceiptdata.asp": return EmvReceipt(f);
        case "/wswebservices/sendreceipt.asp": return Xml(Authorized(f, SendReceipt));
      }
      return null;
    }

    string Authorized(Form f, Func<Form, string> answer) {
      return LoggedIn(f) ? answer(f) : Refused();
    }

    // ---- reports.asmx ----

    // Whether date (MM/dd/yyyy HH:mm:ss) lies within the request's startdate .. enddate (days, both included).
    static bool InRange(Form f, string date) {
      DateTime when, start, end;
      if (!DateTime.TryParseExact(date, DateFormat, Inv, System.Globalization.DateTimeStyles.None, out when)) { return false; }
      if (DateTime.TryParse(f.Get("startdate"), Inv, System.Globalization.DateTimeStyles.None, out start) && when < start.Date) { return false; }
      if (DateTime.TryParse(f.Get("enddate"), Inv, System.Globalization.DateTimeStyles.None, out end) && when >= end.Date.AddDays(1)) { return false; }
      return true;
    }

    IEnumerable<Record> BatchesOf(Form f) {
      return batches.Where(b => Matches(f.Get("siteid"), b.Get("siteid")) && InRange(f, b.Get("BatchDate")));
    }

    string BatchHistory(Form f) {
      List<Record> list = BatchesOf(f).ToList();
      return Ok(list.Count + " batches") + X("Batches", string.Concat(list.Select(b => Element("BatchRecord", b))));
    }

    string BatchSummary(Form f) {
      List<Record> list = BatchesOf(f).ToList();
      return Ok(list.Count + " batches") + X("batches", list.Count.ToString()) + X("recordcount", list.Sum(b => Int(b["RecordCount"])).ToString()) +
             X("amount", list.Sum(b => Money(b["Amount"])).ToString("0.00", Inv));
    }

    string DailySummary(Form f) {
      List<Record> list = transactions.Where(t => t.Get("approved") == "Y" && t.Get("voided") != "Y" && t.Get("transtype") != "AUTH" &&
                                                  Matches(f.Get("siteid"), t.Get("siteid")) && InRange(f, t.Get("transactiondate"))).ToList();
      Func<Record, decimal> net = t => t["transtype"] == "CREDIT" ? -Money(t["amount"]) : Money(t["amount"]);
      Func<string, string> by = type => list.Where(t => t.Get("cardtype") == type).Sum(net).ToString("0.00", Inv);
      return Ok(list.Count + " transactions") + X("totaltransactions", list.Count.ToString()) +
             X("salesamount", list.Where(t => t["transtype"] != "CREDIT").Sum(t => Money(t["amount"])).ToString("0.00", Inv)) +
             X("creditamount", list.Where(t => t["transtype"] == "CREDIT").Sum(t => Money(t["amount"])).ToString("0.00", Inv)) +
             X("netamount", list.Sum(net).ToString("0.00", Inv)) + X("netvisa", by("VISA")) + X("netmastercard", by("MASTERCARD")) +
             X("netamex", by("AMEX")) + X("netdiscover", by("DISCOVER")) + X("netdiners", by("DINERS")) + X("netjcb", by("JCB")) +
             X("netpindebit", by("DEBIT")) + X("netpaperchecks", "0.00") + X("netelectronicchecks", by("CHECK")) + X("netgiftcards", by("GIFT"));
    }

    string TransactionDetails(Form f) {
      Record t = Find(f.Get("gateid"));
      return t == null ? Error("404", "No transaction " + f.Get("gateid")) : Ok("Transaction " + t["gateid"]) + Element("Transaction", t);
    }

    string SearchTransactions(Form f) {
      string search = f.Get("searchxml");
      Func<string, string> s = tag => Tag(search, tag).Trim();
      string[][] fields = { new[] { "siteid", "siteid" }, new[] { "firstname", "firstname" }, new[] { "lastname", "lastname" }, new[] { "city", "city" },
        new[] { "state", "state" }, new[] { "zip", "zip" }, new[] { "clienttransref", "clienttransref" }, new[] { "transtype", "transtype" },
        new[] { "cardid", "cardid" }, new[] { "server", "clerkname" }, new[] { "gateid", "gateid" }, new[] { "approved", "approved" }, new[] { "paymenttype", "cardtype" } };
      IEnumerable<Record> found = transactions.Where(t => InRange(f, t.Get("transactiondate")) && fields.All(p => Matches(s(p[0]), t.Get(p[1]))) &&
        (s("amount") == "" || Money(s("amount")) == Money(t.Get("amount"))) &&
        (s("cardnumber") == "" || s("cardnumber") == t.Get("pan")) &&
        (s("cardpart") == "" || t.Get("last4") == s("cardpart") || t.Get("first6").StartsWith(s("cardpart"))) &&
        !(Yes(s("hide_voids")) && t.Get("voided") == "Y"));
      if (s("reverseorder") == "1") { found = found.Reverse(); }
      if (Int(f.Get("maxrecords")) > 0) { found = found.Take(Int(f.Get("maxrecords"))); }
      List<Record> list = found.ToList();
      if (Yes(f.Get("recordcountonly"))) { return Ok(list.Count + " transactions") + X("Transactions", X("recordcount", list.Count.ToString())); }
      return Ok(list.Count + " transactions") + X("recordcount", list.Count.ToString()) +
             X("Transactions", string.Concat(list.Select(t => Element("Transaction", t))));
    }

    string OpenAuths(Form f) {
      IEnumerable<Record> open = transactions.Where(t => t.Get("transtype") == "AUTH" && t.Get("approved") == "Y" && t.Get("voided") != "Y" &&
        t.Get("captured") != "Y" && Matches(f.Get("siteid"), t.Get("siteid")) && InRange(f, t.Get("transactiondate")));
      return Ok("Open authorizations") + X("openauthreport", Elements(open, false));
    }

    string ClosedBatchTransactions(Form f) {
      string id = f.Get("batchid");
      if (!batches.Any(b => b["ID"] == id)) { return Error("404", "No closed batch " + id); }
      return Ok("Batch " + id) + X("closebatchreport", Elements(transactions.Where(t => t.Get("batchid") == id && Matches(f.Get("siteid"), t.Get("siteid"))), false));
    }

    static string Elements(IEnumerable<Record> list, bool clerk) {
      return string.Concat(list.Select(t => X("BatchTransaction", Fields(t) + (clerk ? X("Clerk", t.Get("clerkname")) : ""))));
    }

    // ---- sessions ----

    Session FindSession(string id) {
      return sessions.FirstOrDefault(s => s.Fields["sessionid"] == id);
    }

    static string NoSession(string id) {
      return Error("404", "Session " + id + " not found");
    }

    string CreateSession(Form f, string baseurl) {
      if (Money(f.Get("amount")) <= 0) { return Error("400", "Invalid amount '" + f.Get("amount") + "'"); }
      Session s = new Session();
      string id = (nextSession++).ToString("D4") + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
      Record site = sites.FirstOrDefault(x => x.Get("siteid") == f.Get("siteid"));
      s.Fields = R("sessionid", id, "date", DateTime.Now.ToString(DateFormat, Inv), "formid", f.Get("formname") == "" ? "0" : "1",
                   "formname", f.Get("formname"), "clientid", f.Get("clientid"), "siteid", f.Get("siteid"), "sitename", site == null ? "" : site.Get("sitename"),
                   "priceid", f.Get("priceid"), "transtype", f.Get("transtype") == "" ? "SALE" : f.Get("transtype").ToUpperInvariant(),
                   "amount", Money(f.Get("amount")).ToString("0.00", Inv), "approvedamt", "", "approved", "", "completed", "No", "cancelled", "No",
                   "declinecount", "0", "gateid", "0", "template_flag", "N");
      foreach (KeyValuePair<string, string> p in f) { if (!SessionRequestKeys.Contains(p.Key.ToLowerInvariant())) { s.User[p.Key] = p.Value; } }
      sessions.Add(s);
      return X("response", "SUCCESS") + X("responsecode", "0") + X("description", "Session created") +
             X("responseurl", baseurl + "/soft/showsession.asp?sessionid=" + id) + X("sessionid", id);
    }

    string CheckSession(Form f) {
      Session s = FindSession(f.Get("sessionid"));
      if (s == null) { return NoSession(f.Get("sessionid")); }
      return Ok("Session " + (s.Fields["cancelled"] == "Yes" ? "cancelled" : s.Fields["completed"] == "Yes" ? "completed" : "pending")) +
             X("datablock", string.Concat(CheckKeys.Select(k => X(k, s.Fields.Get(k)))) + Fields(s.User));
    }

    string SendSession(Form f) {
      Session s = FindSession(f.Get("sessionid"));
      if (s == null) { return NoSession(f.Get("sessionid")); }
      return Ok("Session " + s.Fields["sessionid"]) +
             X("email_result", Delivery(f.Get("send_email") == "" ? f.Get("email") != "" : Yes(f.Get("send_email")), f.Get("email"), "session " + s.Fields["sessionid"])) +
             X("sms_result", Delivery(f.Get("send_sms") == "" ? f.Get("phone") != "" : Yes(f.Get("send_sms")), f.Get("phone"), "session " + s.Fields["sessionid"]));
    }

    // What a send would do (the stand-in sends nothing): status and info for one address.
    static string Delivery(bool requested, string address, string what) {
      if (!requested) { return X("status", "NOT REQUESTED") + X("info", ""); }
      if (address == "") { return X("status", "FAILED") + X("info", "no address given"); }
      return X("status", "SENT") + X("info", "Link to " + what + " sent to " + address);
    }

    string CancelSession(Form f) {
      Session s = FindSession(f.Get("sessionid"));
      if (s == null) { return NoSession(f.Get("sessionid")); }
      if (s.Fields["cancelled"] == "Yes") { return Error("409", "Session " + s.Fields["sessionid"] + " is already cancelled"); }
      s.Fields["cancelled"] = "Yes";
      Record t = Find(s.Fields["gateid"]);
      if (t != null && t.Get("batchno") == "") { t["voided"] = "Y"; }
      return Ok("Session cancelled") + X("datablock", X("sessionid", s.Fields["sessionid"]) + X("cancelled", "Yes"));
    }

    string DestroySession(Form f) {
      Session s = FindSession(f.Get("sessionid"));
      if (s == null) { return NoSession(f.Get("sessionid")); }
      sessions.Remove(s);
      return Ok("Session destroyed") + X("datablock", X("sessionid", s.Fields["sessionid"]) + X("destroyed", "Yes"));
    }

    string SpawnSession(Form f, string baseurl) {
      Session s = FindSession(f.Get("sessionid"));
      if (s == null) { return NoSession(f.Get("sessionid")); }
      Form copy = new Form();
      foreach (string k in SessionRequestKeys) { copy[k] = s.Fields.Get(k); }
      foreach (KeyValuePair<string, string> p in s.User) { copy[p.Key] = p.Value; }
      copy["amount"] = f.Get("amount");
      return CreateSession(copy, baseurl);
    }

    string SearchSessions(Form f) {
      string search = f.Get("searchxml");
      Func<string, string> s = tag => Tag(search, tag).Trim();
      IEnumerable<Session> found = sessions.Where(x => InRange(f, x.Fields["date"]) &&
        new[] { "clientid", "siteid", "sessionid", "transtype", "gateid" }.All(k => Matches(s(k), x.Fields.Get(k))) &&
        new[] { "approved", "completed", "cancelled" }.All(k => s(k) == "" || Yes(s(k)) == Yes(x.Fields.Get(k))) &&
        (s("amount") == "" || Money(s("amount")) == Money(x.Fields["amount"])) &&
        (s("approvedamt") == "" || Money(s("approvedamt")) == Money(x.Fields["approvedamt"])) &&
        (s("cardpart") == "" || s("cardpart") == x.Fields.Get("last4")));
      if (s("reverseorder") == "1") { found = found.Reverse(); }
      List<Session> list = found.ToList();
      return Ok(list.Count + " sessions") + X("Sessions", string.Concat(list.Select(x => Element("Session", x.Fields))));
    }

    string SessionFields(Form f) {
      Session s = FindSession(f.Get("sessionid"));
      if (s == null) { return NoSession(f.Get("sessionid")); }
      StringBuilder list = new StringBuilder();
      foreach (string k in new[] { "formname", "transtype", "amount" }) { list.Append(X("field", X("fieldname", k) + X("fieldvalue", s.Fields[k]))); }
      foreach (KeyValuePair<string, string> p in s.User) { list.Append(X("field", X("fieldname", p.Key) + X("fieldvalue", p.Value))); }
      return Ok("Session fields") + X("fields", list.ToString());
    }

    // ---- images and receipts ----

    string Upload(Form f, string kind) {
      Record t = Find(f.Get("gateid"));
      if (t == null) { return Error("404", "No transaction " + f.Get("gateid")); }
      byte[] data;
      try { data = Convert.FromBase64String(f.Get("imagedata")); } catch (FormatException) { data = new byte[0]; }
      if (data.Length == 0) { return Error("400", "imagedata is not base64 image data"); }
      images[kind + ":" + t["gateid"]] = R("filetype", f.Get("filetype").ToUpperInvariant(), "imagedata", Convert.ToBase64String(data));
      return Ok(kind + " image stored") + X("datablock", X("gateid", t["gateid"]) + X("filetype", f.Get("filetype").ToUpperInvariant()) + X("size", data.Length.ToString()));
    }

    string Download(Form f, string kind) {
      Record image;
      if (!images.TryGetValue(kind + ":" + f.Get("gateid"), out image)) { return Error("404", "No " + kind + " image for transaction " + f.Get("gateid")); }
      return Ok(kind + " image") + X("filetype", image["filetype"]) + X("fileformat", "BASE64") + X("imagedata", image["imagedata"]);
    }

    Reply SignatureImage(Form f) {
      if (!LoggedIn(f)) { return Text(403, "Invalid username or password"); }
      Record image;
      if (!images.TryGetValue("signature:" + f.Get("gateid"), out image)) { return Text(404, "No signature for transaction " + f.Get("gateid")); }
      return new Reply { ContentType = "image/" + image["filetype"].ToLowerInvariant(), Body = Convert.FromBase64String(image["imagedata"]) };
    }

    Reply Receipt(Form f) {
      if (!LoggedIn(f)) { return Text(403, "Invalid username or password"); }
      Record t = Find(f.Get("gateid"));
      if (t == null) { return Text(404, "No transaction " + f.Get("gateid")); }
      Record site = sites.FirstOrDefault(s => s.Get("siteid") == t["siteid"]) ?? new Record();
      StringBuilder r = new StringBuilder();
      r.AppendLine(site.Get("dba")).AppendLine(site.Get("address1")).AppendLine((site.Get("city") + " " + site.Get("state") + " " + site.Get("zip")).Trim());
      r.AppendLine(t["transactiondate"]).AppendLine(t["transtype"] + "  " + t["cardtype"] + " " + (t.Get("cardnumber") != "" ? t.Get("cardnumber") : t.Get("accountnumber")));
      r.AppendLine("AMOUNT: " + t["amount"]);
      if (Money(t.Get("tip")) != 0) { r.AppendLine("TIP: " + Money(t["tip"]).ToString("0.00", Inv)); }
      r.AppendLine("TOTAL: " + t["approvedamt"]).AppendLine("AUTH: " + t["authcode"] + "  GATEID: " + t["gateid"]);
      r.AppendLine(t["approved"] == "Y" ? "APPROVED" : "DECLINED: " + t["proc_response"]);
      if (t.Get("voided") == "Y") { r.AppendLine("VOIDED"); }
      return Text(200, r.ToString());
    }

    Reply EmvReceipt(Form f) {
      bool xml = f.Get("xml") == "1" || f.Get("xml").ToLowerInvariant() == "yes";
      string error = !LoggedIn(f) ? "Invalid username or password" : null;
      Record t = error == null ? Find(f.Get("gateid")) : null;
      if (error == null && (t == null || t.Get("emvtags") == "")) { error = "No EMV data for transaction " + f.Get("gateid"); }
      if (error != null) { return xml ? Xml(Error(LoggedIn(f) ? "404" : "401", error)) : Text(LoggedIn(f) ? 404 : 403, error); }
      List<KeyValuePair<string, string>> tags = EmvTags(t["emvtags"]);
      if (xml) { return Xml(Ok("EMV receipt data") + X("datablock", X("gateid", t["gateid"]) + string.Concat(tags.Select(p => X(p.Key, p.Value))))); }
      return Text(200, "GATEID: " + t["gateid"] + "\n" + string.Concat(tags.Select(p => p.Key.ToUpperInvariant() + ": " + p.Value + "\n")));
    }

    static readonly Dictionary<string, string> EmvNames = new Dictionary<string, string> {
      { "4F", "aid" }, { "9F06", "aid" }, { "50", "applabel" }, { "9F12", "appname" }, { "95", "tvr" }, { "9B", "tsi" }, { "8A", "arc" },
      { "9F26", "ac" }, { "9F27", "cid" }, { "9F02", "amount" }, { "5F34", "panseq" }, { "9F10", "iad" }, { "9F36", "atc" } };

    // The receipt's EMV fields from the stored tags (BER-TLV in hex); text tags (50, 9F12) are shown as text.
    static List<KeyValuePair<string, string>> EmvTags(string hex) {
      List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
      int i = 0;
      try {
        while (i + 4 <= hex.Length) {
          int start = i;
          bool more = (Convert.ToByte(hex.Substring(i, 2), 16) & 0x1F) == 0x1F;
          i += 2;
          while (more) { more = (Convert.ToByte(hex.Substring(i, 2), 16) & 0x80) != 0; i += 2; }
          string tag = hex.Substring(start, i - start).ToUpperInvariant();
          int len = Convert.ToByte(hex.Substring(i, 2), 16);
          i += 2;
          if (len > 0x80) { int n = len - 0x80; len = Convert.ToInt32(hex.Substring(i, n * 2), 16); i += n * 2; }
          string value = hex.Substring(i, len * 2);
          i += len * 2;
          string name;
          if (!EmvNames.TryGetValue(tag, out name)) { continue; }
          if (tag == "50" || tag == "9F12") { value = Encoding.ASCII.GetString(Enumerable.Range(0, len).Select(k => Convert.ToByte(value.Substring(k * 2, 2), 16)).ToArray()); }
          result.Add(new KeyValuePair<string, string>(name, value));
        }
      } catch (Exception) { }
      return result;
    }

    string SendReceipt(Form f) {
      Record t = Find(f.Get("gateid"));
      if (t == null) { return Error("404", "No transaction " + f.Get("gateid")); }
      string what = "receipt of transaction " + t["gateid"];
      return Ok("Receipt " + t["gateid"]) + X("email_result", Delivery(Yes(f.Get("send_email")), f.Get("email"), what)) +
             X("cc_result", Delivery(Yes(f.Get("send_cc")), f.Get("cc_email"), what)) + X("sms_result", Delivery(Yes(f.Get("send_sms")), f.Get("phone"), what));
    }

    static bool Yes(string s) {
      string v = (s ?? "").Trim().ToUpperInvariant();
      return v == "Y" || v == "YES" || v == "1" || v == "TRUE";
    }

    static string Tag(string xml, string tag) {
      Match m = Regex.Match(xml ?? "", "<" + tag + ">(.*?)</" + tag + ">", RegexOptions.Singleline | RegexOptions.IgnoreCase);
      return m.Success ? m.Groups[1].Value : "";
    }
  }
}
