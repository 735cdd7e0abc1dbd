// Stand-in for the TaldeTo payment gateway's web services (NOT the real gateway). An HttpListener on
// 127.0.0.1 that answers login.asmx, transact.asmx, reports.asmx, sessions.asmx, images.asmx and the soft/ and
// wswebservices/ pages that the TaldeTo client library posts to. It keeps in memory the transactions it
// processed, the batches it closed, the sessions it created and the images uploaded, and computes every reply
// from the request and that state. A user with an empty password is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Gateway {
  public partial class GatewayServer : IDisposable {
    class Form : Dictionary<string, string> {
      public Form() : base(StringComparer.OrdinalIgnoreCase) { }
      public string Get(string key) { string v; return TryGetValue(key, out v) ? v : ""; }
    }
    class Record : Dictionary<string, string> {
      public Record() : base(StringComparer.OrdinalIgnoreCase) { }
      public string Get(string key) { string v; return TryGetValue(key, out v) ? v : ""; }
    }
    class Reply {
      public int Status = 200;
      public string ContentType = "text/xml";
      public byte[] Body;
    }

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string DateFormat = "MM/dd/yyyy HH:mm:ss";

    readonly HttpListener listener = new HttpListener();
    Thread thread;
    public string Url { get; private set; }

    readonly List<Record> clients = new List<Record>();
    readonly List<Record> sites = new List<Record>();
    readonly List<Record> transactions = new List<Record>();
    readonly List<Record> batches = new List<Record>();
    int nextGateId = 1001, nextBatchId = 1, nextSession = 1;

    public GatewayServer(int port) {
      Url = "http://127.0.0.1:" + port;
      listener.Prefixes.Add(Url + "/");
      clients.Add(R("clientid", "1", "company", "Stand-in Merchant Co"));
      clients.Add(R("clientid", "2", "company", "Stand-in Second Co"));
      sites.Add(R("clientid", "1", "siteid", "1", "priceid", "1", "merchantid", "SIM000001", "businesstype", "R",
                  "creditroute", "SIM", "checkroute", "ECC", "cardtypes", "VISA,MASTERCARD,AMEX,DISCOVER", "clientname", "Stand-in Merchant Co",
                  "sitename", "Main Street", "dba", "Stand-in Store", "address1", "1 Main Street", "city", "Springfield", "state", "IL",
                  "zip", "62701", "country", "US", "surcharge_percentage", "3.00", "force_surcharge", "N", "sitetype", "S",
                  "ecc", "<active>Y</active><service_type>CONVERSION</service_type><auth_only_enabled>N</auth_only_enabled><certegy_merchant_id>ECC000001</certegy_merchant_id>",
                  "cer", "<merchantid>CER000001</merchantid><transtype>SALE</transtype>"));
      sites.Add(R("clientid", "1", "siteid", "2", "priceid", "1", "merchantid", "SIM000002", "businesstype", "E",
                  "creditroute", "SIM", "cardtypes", "VISA,MASTERCARD", "clientname", "Stand-in Merchant Co", "sitename", "Web Shop",
                  "dba", "Stand-in Online", "surcharge_percentage", "0.00", "sitetype", "E", "leve3indicator", "Y",
                  "cgw", "<seccodes>WEB,TEL</seccodes><defaultseccode>WEB</defaultseccode><defaulttranstype>SALE</defaulttranstype><popverificationonly>N</popverificationonly>"));
      sites.Add(R("clientid", "2", "siteid", "3", "priceid", "2", "merchantid", "SIM000003", "clientname", "Stand-in Second Co",
                  "sitename", "Kiosk", "dba", "Stand-in Kiosk", "surcharge_percentage", "0.00", "sitetype", "K",
                  "ver", "<seccodes>POP</seccodes><defaultseccode>POP</defaultseccode>"));
    }

    public void Start() {
      listener.Start();
      thread = new Thread(Serve);
      thread.IsBackground = true;
      thread.Start();
    }

    public void Dispose() {
      listener.Close();
    }

    void Serve() {
      while (true) {
        HttpListenerContext context;
        try { context = listener.GetContext(); } catch { return; }
        Reply reply;
        try {
          reply = Handle(context.Request);
        } catch (Exception ex) {
          reply = Text(500, "Stand-in error: " + ex.Message);
        }
        try {
          context.Response.StatusCode = reply.Status;
          context.Response.ContentType = reply.ContentType;
          context.Response.ContentLength64 = reply.Body.Length;
          context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
          context.Response.Close();
        } catch { }
      }
    }

    Reply Handle(HttpListenerRequest request) {
      Form f = new Form();
      string body;
      using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) { body = reader.ReadToEnd(); }
      ParseForm(request.Url.Query.TrimStart('?'), f);
      ParseForm(body, f);
      string path = request.Url.AbsolutePath.ToLowerInvariant();
      string baseurl = "http://" + request.Url.Authority;
      switch (path) {
        case "/wswebservices/login.asmx/getusersettings2": return Xml(GetUserSettings(f));
        case "/wswebservices/login.asmx/getuserclients": return Xml(GetUserClients(f));
        case "/wswebservices/login.asmx/getuserclientsite3": return Xml(GetUserClientSite(f));
        case "/wswebservices/transact.asmx/processtransaction": return Xml(ProcessTransaction(f));
        case "/wswebservices/transact.asmx/closebatch": return Xml(CloseBatch(f));
        case "/soft/processtransactioncompletion.asp": return Xml(ProcessTransactionCompletion(f));
        case "/soft/getsurcharge.asp": return Xml(GetSurcharge(f));
      }
      Reply more = HandleMore(path, f, baseurl);
      return more ?? Text(404, "No such page on the stand-in: " + path);
    }

    // ---- login.asmx ----

    string GetUserSettings(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      Record site = sites[0];
      return Ok("User settings") + X("usertype", "Merchant") + X("usertypeid", "2") +
             X("allowsale", "Y") + X("allowauth", "Y") + X("allowforce", "Y") + X("allowvoid", "Y") + X("allowcredit", "Y") +
             X("seeallsites", "Y") + X("viewotherusers", "N") + X("export", "Y") + X("hardware", "Y") +
             X("defaultsiteid", site.Get("siteid")) + X("cc_email", "") +
             X("messageline1", "Welcome, " + f.Get("username")) + X("messageline2", transactions.Count + " transactions on file");
    }

    string GetUserClients(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      StringBuilder list = new StringBuilder();
      foreach (Record c in clients) { list.Append(Element("client", c)); }
      return Ok(clients.Count + " clients") + X("ClientList", list.ToString());
    }

    string GetUserClientSite(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      string clientid = f.Get("clientid"), siteid = f.Get("siteid");
      StringBuilder list = new StringBuilder();
      int count = 0;
      foreach (Record s in sites) {
        if (!Matches(clientid, s.Get("clientid")) || !Matches(siteid, s.Get("siteid"))) { continue; }
        list.Append(Element("site", s));
        count++;
      }
      if (count == 0) { return Error("404", "No site for client " + clientid + " site " + siteid); }
      return Ok(count + " sites") + X("sitelist", list.ToString());
    }

    // ---- transact.asmx and soft/ ----

    string ProcessTransaction(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      string data = Regex.Replace(f.Get("XMLData"), "</?request>", "");
      Record t = new Record();
      foreach (Match m in Regex.Matches(data, @"<(\w+)>(.*?)</\1>", RegexOptions.Singleline)) { t[m.Groups[1].Value] = m.Groups[2].Value; }
      string type = t.Get("transtype").ToUpperInvariant();
      if (type == "") { type = "SALE"; }
      Record original = Find(t.Get("gateid"));
      if (type == "VOID") { return Void(original, t.Get("gateid")); }
      if (type != "SALE" && type != "AUTH" && type != "CREDIT" && type != "CAPTURE") { return Error("400", "Unsupported transtype " + type); }
      if (original == null && t.Get("processor_token") != "") { original = transactions.FirstOrDefault(x => x.Get("processor_token") == t.Get("processor_token")); }
      if (type == "CAPTURE") {
        if (original == null || original.Get("transtype") != "AUTH" || original.Get("approved") != "Y") { return Error("404", "No open authorization " + t.Get("gateid")); }
        original["captured"] = "Y";
      }
      decimal amount = Money(t.Get("amount"));
      if (amount <= 0 && type == "CAPTURE") { amount = Money(original.Get("amount")); }
      if (amount <= 0) { return Error("400", "Invalid amount '" + t.Get("amount") + "'"); }

      Record r = new Record();
      int gateid = nextGateId++;
      r["gateid"] = gateid.ToString();
      r["transactiondate"] = DateTime.Now.ToString(DateFormat, Inv);
      r["transtype"] = type;
      r["processor"] = "STANDIN";
      r["siteid"] = t.Get("siteid") == "" ? "1" : t.Get("siteid");
      r["requestingip"] = t.Get("clientip");
      foreach (string k in new[] { "address", "city", "state", "zip", "country", "phone", "email", "po", "salestax", "salestaxtype", "clerkname", "cardpresent" }) { r[k] = t.Get(k); }
      r["firstname"] = t.Get("first_name");
      r["lastname"] = t.Get("last_name");
      r["clienttransref"] = t.Get("client_transref");
      r["tip"] = t.Get("gratuity");
      r["cashback"] = t.Get("cashback");
      r["surcharge"] = t.Get("surcharge");
      r["emvtags"] = t.Get("emvtags");
      // In this stub the approval is decided locally and no processor is contacted. A card passes
      // when its number passes the Luhn check and its expiry month has not ended. A check passes
      // when its routing number passes the ABA checksum. A real gateway's approval comes from the
      // card processor or check service.
      string decline = Instrument(t, original, r);
      if (decline == null) { return Error("400", "No card, track, token or check data"); }
      r["amount"] = amount.ToString("0.00", Inv);
      r["approved"] = decline == "" ? "Y" : "N";
      r["proc_response"] = decline == "" ? "APPROVED" : decline;
      // The authorization code is derived from the gateway ID here instead of coming from a
      // processor. For gateid 1001, 1001 * 7919 = 7926919, and 7926919 % 1000000 = 926919, which
      // is sent as "926919".
      r["authcode"] = decline == "" ? (gateid * 7919 % 1000000).ToString("D6") : "";
      r["approvedamt"] = decline == "" ? (amount + Money(t.Get("gratuity")) + Money(t.Get("cashback")) + Money(t.Get("surcharge"))).ToString("0.00", Inv) : "0.00";
      r["avsreply"] = t.Get("zip") == "" ? "" : (t.Get("address") == "" ? "Z" : "Y");
      r["cvv2reply"] = t.Get("cvv2") == "" ? "" : "M";
      r["invoiceno"] = r.Get("clienttransref") != "" ? r.Get("clienttransref") : gateid.ToString();
      r["processor_token"] = r.Get("cardtype") == "CHECK" ? "" : "TK" + gateid + r.Get("last4");
      r["voided"] = "N";
      r["batchno"] = "";
      transactions.Add(r);

      string reply = (decline == "" ? Ok("APPROVED") : Ok("DECLINED: " + decline)) +
                     X("authcode", r["authcode"]) + X("approved", r["approved"]) + X("cvv2reply", r["cvv2reply"]) + X("avsreply", r["avsreply"]) +
                     X("gateid", r["gateid"]) + X("invoiceno", r["invoiceno"]) + X("firstname", r["firstname"]) + X("lastname", r["lastname"]) +
                     X("cardtype", r["cardtype"]) + X("last4", r["last4"]) + X("expmonth", r.Get("expmonth")) + X("expyear", r.Get("expyear")) +
                     X("processor_token", r["processor_token"]) + X("approvedamt", r["approvedamt"]);
      if (r.Get("emvtags") != "") { reply += X("emvreplytags", "8A02" + Hex(decline == "" ? "00" : "05")); }
      if (r["cardtype"] == "CHECK") {
        reply += X("ECCresponse", X("financialinstitution", "Bank " + r["routeno"]) + X("referencenumber", "ECC" + gateid) +
                   X("transactiondatetime", r["transactiondate"]) + X("lanenumber", r["siteid"]) + X("authorizationcode", r["authcode"]) +
                   X("responsecode", decline == "" ? "00" : "05") + X("message1", decline == "" ? "CHECK ACCEPTED" : decline) +
                   X("printreceipt", "Y") + X("returncheckservicecharge", "25.00"));
        reply += X("returncheckservicecharge", "25.00");
      }
      return reply;
    }

    // Fills r with the card (number, track, token/earlier gateid) or check used; gives "" when it passes, the
    // decline reason when not, null when the request has none.
    string Instrument(Record t, Record original, Record r) {
      if (t.Get("routeno") != "" || t.Get("accountno") != "") {
        string route = t.Get("routeno"), account = t.Get("accountno");
        r["cardtype"] = "CHECK";
        r["routeno"] = route;
        r["accountnumber"] = Mask(account);
        r["last4"] = Last(account, 4);
        r["checkno"] = t.Get("checkno");
        r["checktype"] = t.Get("checktype");
        r["statecode"] = t.Get("statecode");
        return AbaValid(route) ? "" : "invalid routing number";
      }
      string pan = t.Get("cardnumber"), track = t.Get("trackdata"), expm = t.Get("expmonth"), expy = t.Get("expyear");
      Match m = Regex.Match(track, @"^%?B?(\d{12,19})\^([^\^]*)\^(\d\d)(\d\d)|;?(\d{12,19})=(\d\d)(\d\d)");
      if (pan == "" && m.Success) {
        bool one = m.Groups[1].Success;
        pan = one ? m.Groups[1].Value : m.Groups[5].Value;
        expy = one ? m.Groups[3].Value : m.Groups[6].Value;
        expm = one ? m.Groups[4].Value : m.Groups[7].Value;
        string[] name = m.Groups[2].Value.Split('/');
        if (t.Get("last_name") == "" && name[0].Trim() != "") { r["lastname"] = name[0].Trim(); }
        if (t.Get("first_name") == "" && name.Length > 1) { r["firstname"] = name[1].Trim(); }
        r["trackindicator"] = one ? "1" : "2";
      }
      if (pan == "" && original != null) {
        foreach (string k in new[] { "cardtype", "cardnumber", "cardid", "last4", "first6", "expmonth", "expyear", "pan", "routeno", "accountnumber" }) { r[k] = original.Get(k); }
        return "";
      }
      pan = Regex.Replace(pan, @"\D", "");
      if (pan == "") { return null; }
      r["pan"] = pan;
      r["cardtype"] = CardType(pan);
      r["cardnumber"] = Mask(pan);
      r["last4"] = Last(pan, 4);
      r["first6"] = pan.Length >= 6 ? pan.Substring(0, 6) : pan;
      r["cardid"] = r["first6"] + "x" + r["last4"];
      r["expmonth"] = expm;
      r["expyear"] = expy;
      if (!Luhn(pan)) { return "invalid card number"; }
      int month = Int(expm), year = Int(expy);
      if (year < 100) { year += 2000; }
      if (month < 1 || month > 12 || new DateTime(year, month, 1).AddMonths(1) <= DateTime.Today) { return "card expired"; }
      return "";
    }

    string Void(Record original, string gateid) {
      if (original == null) { return Error("404", "No transaction " + gateid); }
      if (original.Get("voided") == "Y") { return Error("409", "Transaction " + gateid + " is already voided"); }
      if (original.Get("batchno") != "") { return Error("409", "Transaction " + gateid + " is in closed batch " + original.Get("batchno")); }
      original["voided"] = "Y";
      return Ok("VOIDED") + X("approved", "Y") + X("gateid", original["gateid"]) + X("authcode", original.Get("authcode")) +
             X("cardtype", original.Get("cardtype")) + X("last4", original.Get("last4")) + X("approvedamt", original.Get("amount"));
    }

    string CloseBatch(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      string siteid = f.Get("siteid");
      List<Record> open = transactions.Where(t => IsOpenBatch(t) && Matches(siteid, t.Get("siteid"))).ToList();
      if (open.Count == 0) { return Error("404", "No open transactions to close for site " + siteid); }
      int id = nextBatchId++;
      string number = f.Get("batchnumber") != "" ? f.Get("batchnumber") : id.ToString();
      decimal sales = 0, refunds = 0;
      int salescount = 0, refundcount = 0;
      foreach (Record t in open) {
        t["batchno"] = number;
        t["batchid"] = id.ToString();
        if (t["transtype"] == "CREDIT") { refunds += Money(t["amount"]); refundcount++; } else { sales += Money(t["amount"]); salescount++; }
      }
      Record site = sites.FirstOrDefault(s => s.Get("siteid") == open[0].Get("siteid"));
      Record b = R("ID", id.ToString(), "BatchDate", DateTime.Now.ToString(DateFormat, Inv), "MerchantID", site == null ? "" : site.Get("merchantid"),
                   "BatchNumber", number, "RecordCount", open.Count.ToString(), "Amount", (sales - refunds).ToString("0.00", Inv),
                   "SalesCount", salescount.ToString(), "SalesAmount", sales.ToString("0.00", Inv),
                   "RefundCount", refundcount.ToString(), "RefundAmount", refunds.ToString("0.00", Inv),
                   "ResponseCode", "0", "ResponseText", "BATCH ACCEPTED", "siteid", siteid);
      batches.Add(b);
      return Ok("Batch " + number + " closed") + X("datablock", Fields(b));
    }

    string ProcessTransactionCompletion(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      Record t = Find(f.Get("gateid"));
      if (t == null) { return Error("404", "No transaction " + f.Get("gateid")); }
      t["emvtags"] = t.Get("emvtags") + f.Get("emvtags");
      return Ok("Completion recorded for " + t["gateid"]);
    }

    string GetSurcharge(Form f) {
      if (!LoggedIn(f)) { return Refused(); }
      decimal amount = Money(f.Get("amount"));
      if (amount <= 0) { return Error("400", "Invalid amount '" + f.Get("amount") + "'"); }
      Record site = sites.FirstOrDefault(s => s.Get("siteid") == f.Get("siteid")) ?? sites[0];
      string pan = Regex.Match(f.Get("cardnumber") + ";" + f.Get("trackdata"), @"\d{12,19}").Value;
      decimal percent = Money(site.Get("surcharge_percentage"));
      bool applies = f.Get("transtype").ToUpperInvariant() != "CREDIT" && pan != "" && CardType(pan) != "UNKNOWN";
      decimal surcharge = applies ? Math.Round(amount * percent / 100, 2, MidpointRounding.AwayFromZero) : 0;
      return Ok(applies ? "Surcharge applies" : "No surcharge") + X("amount", (amount + surcharge).ToString("0.00", Inv)) +
             X("surcharge", surcharge.ToString("0.00", Inv)) +
             X("surcharge_message", applies ? "A " + percent.ToString("0.00", Inv) + "% surcharge of " + surcharge.ToString("0.00", Inv) + " applies" : "");
    }

    // ---- helpers ----

    bool IsOpenBatch(Record t) {
      return t.Get("approved") == "Y" && t.Get("voided") != "Y" && t.Get("batchno") == "" && t.Get("transtype") != "AUTH";
    }

    Record Find(string gateid) {
      return gateid == "" || gateid == "0" ? null : transactions.FirstOrDefault(t => t.Get("gateid") == gateid);
    }

    /// <summary>
    /// This stub accepts any non-empty password with any user name, and it looks up no account or
    /// session. A real payment gateway checks the credentials.
    /// </summary>
    static bool LoggedIn(Form f) {
      return f.Get("password") != "";
    }

    static string Refused() {
      return Error("401", "Invalid username or password");
    }

    // A filter value of "" or "0" matches everything.
    static bool Matches(string filter, string value) {
      return filter == "" || filter == "0" || string.Equals(filter.Trim(), value, StringComparison.OrdinalIgnoreCase);
    }

    static Record R(params string[] pairs) {
      Record r = new Record();
      for (int i = 0; i < pairs.Length; i += 2) { r[pairs[i]] = pairs[i + 1]; }
      return r;
    }

    static void ParseForm(string data, Form f) {
      foreach (string pair in data.Split('&')) {
        if (pair == "") { continue; }
        int eq = pair.IndexOf('=');
        string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
        f[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
      }
    }

    static string Decode(string s) {
      return Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    static string X(string tag, string value) {
      return "<" + tag + ">" + value + "</" + tag + ">";
    }

    static string Fields(Record r) {
      StringBuilder sb = new StringBuilder();
      foreach (KeyValuePair<string, string> p in r) { if (p.Key != "pan") { sb.Append(X(p.Key, p.Value)); } }
      return sb.ToString();
    }

    static string Element(string tag, Record r) {
      return X(tag, Fields(r));
    }

    static string Ok(string description) {
      return X("response", "SUCCESS") + X("responsecode", "0") + X("description", description);
    }

    static string Error(string code, string description) {
      return X("response", "ERROR") + X("responsecode", code) + X("description", description);
    }

    static Reply Xml(string content) {
      return new Reply { Body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<reply>" + content + "</reply>") };
    }

    static Reply Text(int status, string text) {
      return new Reply { Status = status, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(text) };
    }

    static decimal Money(string s) {
      decimal d;
      return decimal.TryParse((s ?? "").Trim(), NumberStyles.Number, Inv, out d) ? d : 0;
    }

    static int Int(string s) {
      int i;
      return Int32.TryParse((s ?? "").Trim(), out i) ? i : 0;
    }

    static string Last(string s, int n) {
      return s.Length <= n ? s : s.Substring(s.Length - n);
    }

    static string Mask(string s) {
      return new string('X', Math.Max(0, s.Length - 4)) + Last(s, 4);
    }

    static string Hex(string ascii) {
      return BitConverter.ToString(Encoding.ASCII.GetBytes(ascii)).Replace("-", "");
    }

    static string CardType(string pan) {
      if (pan.StartsWith("4")) { return "VISA"; }
      if (Regex.IsMatch(pan, "^(5[1-5]|2[2-7])")) { return "MASTERCARD"; }
      if (Regex.IsMatch(pan, "^3[47]")) { return "AMEX"; }
      if (Regex.IsMatch(pan, "^(6011|65|64[4-9])")) { return "DISCOVER"; }
      if (Regex.IsMatch(pan, "^3(0[0-5]|[68])")) { return "DINERS"; }
      if (pan.StartsWith("35")) { return "JCB"; }
      return "UNKNOWN";
    }

    static bool Luhn(string pan) {
      int sum = 0;
      for (int i = 0; i < pan.Length; i++) {
        int d = pan[pan.Length - 1 - i] - '0';
        if (i % 2 == 1) { d *= 2; if (d > 9) { d -= 9; } }
        sum += d;
      }
      return pan.Length >= 12 && sum % 10 == 0;
    }

    static bool AbaValid(string route) {
      if (!Regex.IsMatch(route, @"^\d{9}$")) { return false; }
      int[] w = { 3, 7, 1, 3, 7, 1, 3, 7, 1 };
      int sum = 0;
      for (int i = 0; i < 9; i++) { sum += (route[i] - '0') * w[i]; }
      return sum % 10 == 0;
    }
  }
}
