/*
 * Wraps three login web-service calls (user settings, the sites of a user's client, and a user's
 * clients). Each call is sent as an HTTP POST to a path under transURL through Utility.HttpPost. A
 * request class serializes its fields into the post body. The matching public method sends it,
 * copies the transport status into a reply on failure, and otherwise reads each reply field from
 * the returned text with Utility.XMLExtract. Site and client lists arrive as one string and are
 * split into Site and Client objects by the reply's list property setter, while the service
 * address and debug flag live on a TaldeTo parent created on first use if none was given.
 */
using System;
using System.Collections.Generic;

namespace TaldeTo {
  public class Login {
    /// <summary>
    /// Holds one site record from a site-list reply. Its six nested settings objects are created in
    /// the constructor and are only cleared or refilled by this class, never replaced.
    /// </summary>
    public class Site {
      public int clientid;
      public int siteid;
      public int priceid;
      public string merchantid;
      public string businesstype;
      public string creditroute;
      public string checkroute;
      public string giftroute;
      public string cardtypes;
      public string checkmask;
      public string clientname;
      public string sitename;
      public string dba;
      public string address;
      public string address2;
      public string city;
      public string state;
      public string zip;
      public string country;
      public string phone;
      public string email;
      /// <summary>
      /// Kept as text: Clear sets "0", and DeSerialize stores the surcharge_percentage tag's text
      /// without parsing it.
      /// </summary>
      public string surcharge_percent;
      public Boolean force_surcharge;
      public Boolean skip_surcharge_binlookup;
      public string sitetype;
      public bool level3indicator;
      /// <summary>
      /// Nested settings objects, each built with a null argument and reset whenever Site.Clear
      /// runs.
      /// </summary>
      public cECC ecc;
      public cCER cer;
      public cGTI gti;
      public cCGW cgw;
      public cGMS gms;
      public cVER ver;

      public Site() {
        // The nested objects must exist before Clear runs, because Clear calls Clear on each of
        // them; calling Clear above these lines would throw NullReferenceException.
        ecc = new cECC(null);
        cer = new cCER(null);
        gti = new cGTI(null);
        cgw = new cCGW(null);
        gms = new cGMS(null);
        ver = new cVER(null);
        Clear();
      }

      public void Clear() {
        clientid = 0;
        siteid = 0;
        priceid = 0;
        merchantid = "";
        businesstype = "";
        creditroute = "";
        checkroute = "";
        giftroute = "";
        cardtypes = "";
        checkmask = "";
        clientname = "";
        sitename = "";
        dba = "";
        address = "";
        address2 = "";
        city = "";
        state = "";
        zip = "";
        country = "";
        phone = "";
        email = "";
        // These two defaults break the empty-string pattern: the surcharge percent starts as "0"
        // and sitetype as "S".
        surcharge_percent = "0";
        force_surcharge = false;
        skip_surcharge_binlookup = false;
        sitetype = "S";
        level3indicator = false;
        ecc.Clear();
        cer.Clear();
        gti.Clear();
        cgw.Clear();
        gms.Clear();
        ver.Clear();
      }

      /// <summary>
      /// Overwrites every scalar field from the given site text, so nothing from an earlier call
      /// survives; the address field reads the address1 tag. Each nested section is parsed only
      /// when its opening tag appears in the uppercased text, and is cleared otherwise, so a reused
      /// Site never keeps a section from a previous record.
      /// </summary>
      public void DeSerialize(string xml) {
        clientid = Utility.XMLExtractI(xml, "clientid");
        siteid = Utility.XMLExtractI(xml, "siteid");
        priceid = Utility.XMLExtractI(xml, "priceid");
        merchantid = Utility.XMLExtract(xml, "merchantid");
        businesstype = Utility.XMLExtract(xml, "businesstype");
        creditroute = Utility.XMLExtract(xml, "creditroute");
        checkroute = Utility.XMLExtract(xml, "checkroute");
        giftroute = Utility.XMLExtract(xml, "giftroute");
        cardtypes = Utility.XMLExtract(xml, "cardtypes");
        checkmask = Utility.XMLExtract(xml, "checkmask");
        clientname = Utility.XMLExtract(xml, "clientname");
        sitename = Utility.XMLExtract(xml, "sitename");
        dba = Utility.XMLExtract(xml, "dba");
        address = Utility.XMLExtract(xml, "address1");
        address2 = Utility.XMLExtract(xml, "address2");
        city = Utility.XMLExtract(xml, "city");
        state = Utility.XMLExtract(xml, "state");
        zip = Utility.XMLExtract(xml, "zip");
        country = Utility.XMLExtract(xml, "country");
        phone = Utility.XMLExtract(xml, "phone");
        email = Utility.XMLExtract(xml, "email");
        surcharge_percent = Utility.XMLExtract(xml, "surcharge_percentage");
        // Boolean tags go through safe_str_to_bool with false passed as the fallback value.
        force_surcharge = Utility.safe_str_to_bool(Utility.XMLExtract(xml, "force_surcharge"), false);
        skip_surcharge_binlookup = Utility.safe_str_to_bool(Utility.XMLExtract(xml, "skip_surcharge_binlookup"), false);
        sitetype = Utility.XMLExtract(xml, "sitetype");
        level3indicator = Utility.safe_str_to_bool(Utility.XMLExtract(xml, "leve3indicator"), false);
        if (xml.ToUpper().Contains("<ECC>")) {
          ecc.DeSerialize(Utility.XMLExtract(xml, "ecc"));
        } else {
          ecc.Clear();
        }
        if (xml.ToUpper().Contains("<CER>")) {
          cer.DeSerialize(Utility.XMLExtract(xml, "cer"));
        } else {
          cer.Clear();
        }
        if (xml.ToUpper().Contains("<GTI>")) {
          gti.DeSerialize(Utility.XMLExtract(xml, "gti"));
        } else {
          gti.Clear();
        }
        if (xml.ToUpper().Contains("<CGW>")) {
          cgw.DeSerialize(Utility.XMLExtract(xml, "cgw"));
        } else {
          cgw.Clear();
        }
        if (xml.ToUpper().Contains("<GMS>")) {
          gms.DeSerialize(Utility.XMLExtract(xml, "gms"));
        } else {
          gms.Clear();
        }
        if (xml.ToUpper().Contains("<VER>")) {
          ver.DeSerialize(Utility.XMLExtract(xml, "ver"));
        } else {
          ver.Clear();
        }
      }
    }
    /// <summary>
    /// Holds one client entry from a client-list reply; clientid stays a string here, unlike the
    /// integer ids of Site.
    /// </summary>
    public class Client {
      public string clientid;
      public string company;


      public Client() {
        Clear();
      }

      public void Clear() {
        clientid = "";
        company = "";

      }

      public void DeSerialize(string xml) {
        clientid = Utility.XMLExtract(xml, "clientid");
        company = Utility.XMLExtract(xml, "company");

      }
    }

    /// <summary>
    /// None of these three properties stores anything on Login itself. Each forwards to Parent,
    /// creating a default TaldeTo first if none is set, so every Login sharing one parent sees the
    /// same URLs and debug flag.
    /// </summary>
    public  string transURL { get { if (Parent == null) { Parent = new TaldeTo(); } return Parent.transURL; }
                              set { if (Parent == null) { Parent = new TaldeTo(); } Parent.transURL = value; } }
    public  string statsURL { get { if (Parent == null) { Parent = new TaldeTo(); } return Parent.statsURL; }
                              set { if (Parent == null) { Parent = new TaldeTo(); } Parent.statsURL = value; } }
    public  bool debug { get { if (Parent == null) { Parent = new TaldeTo(); } return Parent.debug; }
                         set { if (Parent == null) { Parent = new TaldeTo(); } Parent.debug = value; } }
    /// <summary>
    /// Set by the TaldeTo constructor overload, or lazily by the properties above; assigning
    /// another object later switches every property to that object's settings.
    /// </summary>
    public TaldeTo Parent = null;
    public Login() { }
    /// <summary>
    /// These overloads assign through the properties, so each creates a fresh TaldeTo parent and
    /// stores the given values on it.
    /// </summary>
    public Login(Boolean Debug) { debug = Debug; }
    public Login(String transurl, String statsurl) { transURL = transurl; statsURL = statsurl; }
    public Login(String transurl, String statsurl, Boolean Debug) { transURL = transurl; statsURL = statsurl; debug = Debug; }
    public Login(TaldeTo parent) { Parent = parent; }

    /// <summary>
    /// Proxy and UsePreconfigProxy are passed unchanged to every Utility.HttpPost call made by the
    /// three service methods below.
    /// </summary>
    public System.Net.IWebProxy Proxy = null;
    public Boolean UsePreconfigProxy = false;

    public class GetUserSettingsRequest {
      public string username;

      public string password;
      public GetUserSettingsRequest() { Clear(); }
      public GetUserSettingsRequest(string Username, string Password) {
        Clear();
        username = Username; password = Password;
      }
      public void Clear() {
        username = ""; password = "";
      }

      /// <summary>
      /// Builds the post body from the URL-encoded username and password; the password goes through
      /// Utility.defaulted with an empty default.
      /// </summary>
      public string Serialize() {
        return Utility.parameters(Utility.required("username", Utility.UrlEncode(username))
                                         + Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), ""))
                                         );
      }
    }

    public class GetUserClientSiteRequest {
      public string username;

      public string password;

      public int clientid;

      public int siteid;
      public GetUserClientSiteRequest() { Clear(); }
      public GetUserClientSiteRequest(string Username, string Password, int ClientId, int SiteId) {
        Clear();
        username = Username; password = Password; clientid = ClientId; siteid = SiteId;
      }
      public void Clear() {
        username = ""; password = ""; clientid = 0; siteid = 0;
      }

      /// <summary>
      /// Username and password are wrapped by Utility.parameters, while clientid and siteid are
      /// appended after its result, each converted to text with "0" given as the default.
      /// </summary>
      public string Serialize() {
        return Utility.parameters(Utility.required("username", Utility.UrlEncode(username))
                                          +Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), ""))
        )+ Utility.and(Utility.defaulted("clientid", Utility.UrlEncode(clientid.ToString()), "0"))
         + Utility.and(Utility.defaulted("siteid", Utility.UrlEncode(siteid.ToString()), "0"));
      }
    }

    public class GetUserClientsRequest {
      public string username;

      public string password;
      public GetUserClientsRequest() { Clear(); }
      public GetUserClientsRequest(string Username, string Password) {
        Clear();
        username = Username; password = Password;
      }
      public void Clear() {
        username = ""; password = "";
      }

      public string Serialize() {
        return Utility.parameters(Utility.required("username", Utility.UrlEncode(username))
                                          + Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), ""))
        );
      }
    }


    /// <summary>
    /// Result of GetUserSettings. On a failed call only response, responsecode, description and
    /// responseurl are filled, and the rest keep Clear's defaults; senddata and recvdata are filled
    /// only in debug mode.
    /// </summary>
    public class GetUserSettingsReply {
      public string response;

      public string responsecode;

      public string description;

      public string responseurl;

      public string usertype;

      public string usertypeid;

      public bool allowsale;

      public bool allowauth;

      public bool allowforce;

      public bool allowvoid;

      public bool allowcredit;

      public bool seeallsites;

      public bool viewotherusers;

      public bool export;

      public bool hardware;

      public int defaultsiteid;

      public string cc_email;

      public string messageline1;

      public string messageline2;

      public string messageline3;

      public string messageline4;

      public string messageline5;
      public string senddata, recvdata;
      public GetUserSettingsReply() { Clear(); }

      public void Clear() {
        response = ""; responsecode = ""; description = ""; responseurl = "";
        usertype = ""; usertypeid = ""; allowsale = false; allowauth = false;
        allowforce = false; allowvoid = false; allowcredit = false; seeallsites = false;
        viewotherusers = false; export = false; hardware = false; defaultsiteid = 0;
        cc_email = ""; messageline1 = ""; messageline2 = ""; messageline3 = "";
        messageline4 = ""; messageline5 = "";
        senddata = ""; recvdata = "";
      }
    }

    /// <summary>
    /// Result of GetUserClientSite. The sites list is rebuilt whenever sitelist is assigned, while
    /// Clear sets _sitelist directly and leaves sites as a new empty list.
    /// </summary>
    public class GetUserClientSiteReply {
      public string response;

      public string responsecode;

      public string description;

      public string responseurl;

      /// <summary>
      /// Raw site-list text backing the sitelist property; writing this field directly does not
      /// refresh sites.
      /// </summary>
      public string _sitelist;
      public List<Site> sites;
      public string senddata, recvdata;
      public GetUserClientSiteReply() { Clear(); }

      public void Clear() {
        response = ""; responsecode = ""; description = ""; responseurl = "";
        _sitelist = "";
        sites = new List<Site>();
        senddata = ""; recvdata = "";
      }
      /// <summary>
      /// Splits the text into one chunk per closing SITE tag. Search is an uppercased copy used
      /// only to find positions, while value2 keeps the original case and is cut by the same length
      /// so the two stay aligned. For example,
      /// "&lt;site&gt;a&lt;/site&gt;&lt;site&gt;b&lt;/site&gt;" first finds the tag at index 7, and
      /// 7 plus its 7 characters gives "&lt;site&gt;a&lt;/site&gt;" of 14 characters, then
      /// "&lt;site&gt;b&lt;/site&gt;"; text after the last closing tag is dropped.
      /// </summary>
      public string sitelist { get { return _sitelist; } set { _sitelist = value;
                               sites = new List<Site>();
                               // Any exception ends parsing silently, and sites keeps the entries
                               // added before it.
                               try {
                                 var search = (_sitelist ?? "").ToUpper(); var value2 = (_sitelist ?? "");
                                 while (search.Contains("</SITE>")) {
                                   String site = value2.Substring(0, search.IndexOf("</SITE>") + 7);
                                   search = search.Remove(0, site.Length); value2 = value2.Remove(0, site.Length);
                                   Site newsite = new Site();
                                   newsite.DeSerialize(site);
                                   sites.Add(newsite);
                                 }
                               } catch { }
                             } }
    }

    /// <summary>
    /// Result of GetUserClients, with the same failure and debug behaviour as the other replies.
    /// </summary>
    public class GetUserClientsReply {
      public string response;

      public string responsecode;

      public string description;

      public string responseurl;

      public string _ClientList;
      public List<Client> clients;
      public string senddata, recvdata;
      public GetUserClientsReply() { Clear(); }
      /// <summary>
      /// Same splitting as GetUserClientSiteReply.sitelist, keyed on the closing CLIENT tag, whose
      /// 9 characters are added to the found index. An exception stops parsing and keeps the
      /// clients added so far.
      /// </summary>
      public string ClientList { get { return _ClientList; } set { _ClientList = value;
         clients = new List<Client>();
         try {
           var search = (_ClientList ?? "").ToUpper(); var value2 = (_ClientList ?? "");
           while (search.Contains("</CLIENT>")) {
             String client = value2.Substring(0, search.IndexOf("</CLIENT>") + 9);
             search = search.Remove(0, client.Length); value2 = value2.Remove(0, client.Length);
             Client newclient = new Client();
             newclient.DeSerialize(client);
             clients.Add(newclient);
           }
         } catch { }
        }
      }
        /// <summary>
        /// Sets _ClientList directly, so clients becomes an empty list without running the parser.
        /// </summary>
        public void Clear() {
        response = ""; responsecode = ""; description = ""; responseurl = "";
        _ClientList = "";
        clients = new List<Client>();
        senddata = ""; recvdata = "";
      }
    }


    /// <summary>
    /// Posts the serialized request to the GetUserSettings2 path under transURL. A timeout of 0 is
    /// replaced by 60, and any other value, including a negative one, passes straight to
    /// Utility.HttpPost.
    /// </summary>
    public GetUserSettingsReply GetUserSettings(GetUserSettingsRequest request, int timeout = 60) {
      GetUserSettingsReply reply = new GetUserSettingsReply();
      String endpoint = transURL + "/wswebservices/login.asmx/GetUserSettings2";
      String sendbuffer = "";
      sendbuffer += request.Serialize();
      if (timeout == 0) { timeout = 60; }
      HttpPostReply response = Utility.HttpPost(endpoint, sendbuffer, timeout, Proxy, UsePreconfigProxy);
      // Raw send and receive text is copied only in debug mode, and before the status check, so it
      // is also kept for failed calls.
      if (debug) { reply.senddata = response.senddata; reply.recvdata = response.recvdata; }
      // Any transport status other than SUCCESS, after trimming and uppercasing, returns the
      // HttpPost status fields and skips body parsing.
      if (response.response.Trim().ToUpper() != "SUCCESS") {
        reply.response = response.response;
        reply.responsecode = response.responsecode;
        reply.description = response.description;
        reply.responseurl = response.responseurl;
        return reply;
      }
      string recvbuffer = response.recvdata;
      // On success, response is replaced by the body's own response tag, so callers see the
      // service's answer rather than the transport status.
      reply.response = Utility.XMLExtract(recvbuffer, "response");
      reply.responsecode = Utility.XMLExtract(recvbuffer, "responsecode");
      reply.description = Utility.XMLExtract(recvbuffer, "description");
      reply.responseurl = Utility.XMLExtract(recvbuffer, "responseurl");
      reply.usertype = Utility.XMLExtract(recvbuffer, "usertype");
      reply.usertypeid = Utility.XMLExtract(recvbuffer, "usertypeid");
      reply.allowsale = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "allowsale"), false);
      reply.allowauth = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "allowauth"), false);
      reply.allowforce = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "allowforce"), false);
      reply.allowvoid = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "allowvoid"), false);
      reply.allowcredit = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "allowcredit"), false);
      reply.seeallsites = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "seeallsites"), false);
      reply.viewotherusers = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "viewotherusers"), false);
      reply.export = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "export"), false);
      reply.hardware = Utility.safe_str_to_bool(Utility.XMLExtract(recvbuffer, "hardware"), false);
      reply.defaultsiteid = Utility.XMLExtractI(recvbuffer, "defaultsiteid");
      reply.cc_email = Utility.XMLExtract(recvbuffer, "cc_email");
      reply.messageline1 = Utility.XMLExtract(recvbuffer, "messageline1");
      reply.messageline2 = Utility.XMLExtract(recvbuffer, "messageline2");
      reply.messageline3 = Utility.XMLExtract(recvbuffer, "messageline3");
      reply.messageline4 = Utility.XMLExtract(recvbuffer, "messageline4");
      reply.messageline5 = Utility.XMLExtract(recvbuffer, "messageline5");
     return reply;
    }
    /// <summary>
    /// Convenience overload that wraps the credentials in a GetUserSettingsRequest before calling
    /// the method above.
    /// </summary>
    public GetUserSettingsReply GetUserSettings(String UserName, String Password, int timeout = 60) {
      return GetUserSettings(new GetUserSettingsRequest(UserName, Password), timeout);
    }

    /// <summary>
    /// Same send, timeout, debug and status flow as GetUserSettings, posted to the
    /// GetUserClientSite3 path.
    /// </summary>
    public GetUserClientSiteReply GetUserClientSite(GetUserClientSiteRequest request, int timeout = 60 ) {
      GetUserClientSiteReply reply = new GetUserClientSiteReply();
      String endpoint = transURL + "/wswebservices/login.asmx/GetUserClientSite3";
      String sendbuffer = "";
      sendbuffer += request.Serialize();
      if (timeout ==0) { timeout = 60; }
      HttpPostReply response = Utility.HttpPost(endpoint, sendbuffer, timeout, Proxy, UsePreconfigProxy);
      if (debug) { reply.senddata = response.senddata; reply.recvdata = response.recvdata; }
      if (response.response.Trim().ToUpper() != "SUCCESS") {
        reply.response = response.response;
        reply.responsecode = response.responsecode;
        reply.description = response.description;
        reply.responseurl = response.responseurl;
        return reply;
      }
      string recvbuffer = response.recvdata;
      reply.response = Utility.XMLExtract(recvbuffer, "response");
      reply.responsecode = Utility.XMLExtract(recvbuffer, "responsecode");
      reply.description = Utility.XMLExtract(recvbuffer, "description");
      reply.responseurl = Utility.XMLExtract(recvbuffer, "responseurl");
      // Assigning through the sitelist property rather than _sitelist is what fills reply.sites.
      reply.sitelist = Utility.XMLExtract(recvbuffer, "sitelist");
      return reply;
    }
    /// <summary>
    /// Convenience overload that builds the request from the four arguments.
    /// </summary>
    public GetUserClientSiteReply GetUserClientSite(String UserName, String Password, int ClientId, int SiteId, int timeout = 60 ) {
      return GetUserClientSite(new GetUserClientSiteRequest(UserName, Password, ClientId, SiteId), timeout);
    }

    /// <summary>
    /// Same flow as GetUserSettings, posted to the GetUserClients path.
    /// </summary>
    public GetUserClientsReply GetUserClients(GetUserClientsRequest request, int timeout = 60) {
      GetUserClientsReply reply = new GetUserClientsReply();
      String endpoint = transURL + "/wswebservices/login.asmx/GetUserClients";
      String sendbuffer = "";
      sendbuffer += request.Serialize();
      if (timeout == 0) { timeout = 60; }
      HttpPostReply response = Utility.HttpPost(endpoint, sendbuffer, timeout, Proxy, UsePreconfigProxy);
      if (debug) { reply.senddata = response.senddata; reply.recvdata = response.recvdata; }
      if (response.response.Trim().ToUpper() != "SUCCESS") {
        reply.response = response.response;
        reply.responsecode = response.responsecode;
        reply.description = response.description;
        reply.responseurl = response.responseurl;
        return reply;
      }
      string recvbuffer = response.recvdata;
      reply.response = Utility.XMLExtract(recvbuffer, "response");
      reply.responsecode = Utility.XMLExtract(recvbuffer, "responsecode");
      reply.description = Utility.XMLExtract(recvbuffer, "description");
      reply.responseurl = Utility.XMLExtract(recvbuffer, "responseurl");
      // The tag is read as ClientList in mixed case, and assigning through the property is what
      // fills reply.clients.
      reply.ClientList = Utility.XMLExtract(recvbuffer, "ClientList");
      return reply;
    }
    /// <summary>
    /// Convenience overload that wraps the credentials in a GetUserClientsRequest.
    /// </summary>
    public GetUserClientsReply GetUserClients(String UserName, String Password, int timeout = 60) {
      return GetUserClients(new GetUserClientsRequest(UserName, Password), timeout);
    }
  }
}
