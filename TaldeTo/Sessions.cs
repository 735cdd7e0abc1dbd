/*
 * Wraps the session calls of a remote payment service. Each posting method turns a request object
 * into form data, posts it with Utility.HttpPost to a path under statsURL or transURL, and maps
 * the reply into a matching reply object. The base URLs and the debug flag live on a TaldeTo
 * parent that the properties create on first use, while Proxy and UsePreconfigProxy are read from
 * this instance on every post. Each posting method returns early with the transport's status
 * fields when the post did not report SUCCESS; otherwise it reads response, responsecode,
 * description and responseurl plus call-specific elements from the returned XML. ShowSessionURL
 * and MultiSession only build URLs and send nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaldeTo
{
    /// <summary>
    /// Holds per-instance proxy settings and delegates URL and debug settings to a shared TaldeTo
    /// parent; all session operations and their request and reply types are nested here.
    /// </summary>
    public class Sessions
    {
        /// <summary>
        /// Reading or writing this creates a default TaldeTo parent when none is set, so the value
        /// is always stored on the parent and every Sessions object sharing that parent sees the
        /// same URL; SearchSessions is the method here that posts to it.
        /// </summary>
        public string transURL  { get { if (Parent == null) Parent = new TaldeTo(); return Parent.transURL; } set { if (Parent == null) Parent = new TaldeTo(); Parent.transURL = value; } }
        /// <summary>
        /// Same lazy-parent rule as transURL; most calls below, plus both URL builders, append
        /// their path directly to this value, so a trailing slash here produces a double slash in
        /// every request path.
        /// </summary>
        public string statsURL  { get { if (Parent == null) Parent = new TaldeTo(); return Parent.statsURL; } set { if (Parent == null) Parent = new TaldeTo(); Parent.statsURL = value; } }
        /// <summary>
        /// Stored on the parent like the URLs; when true, each posting method copies the raw sent
        /// and received text into its reply's senddata and recvdata fields.
        /// </summary>
        public bool debug       { get { if (Parent == null) Parent = new TaldeTo(); return Parent.debug;    } set { if (Parent == null) Parent = new TaldeTo(); Parent.debug    = value; } }



        /// <summary>
        /// Null until the TaldeTo constructor or one of the three properties above assigns it;
        /// assigning a different parent later switches transURL, statsURL and debug together.
        /// </summary>
        public TaldeTo                       Parent = null;




        /// <summary>
        /// Passed unchanged, together with UsePreconfigProxy, to every Utility.HttpPost call in
        /// this class; how the two combine is decided inside HttpPost.
        /// </summary>
        public System.Net.IWebProxy         Proxy = null;
        public bool UsePreconfigProxy = false;



        #region Building Block Platform Support


        /// <summary>
        /// Constructor for creating an object instance if you mean to use this module for it's purpose				
        /// </summary>
        public Sessions() { }
        /// <summary>
        /// Constructor for creating an object instance if you mean to use this module for it's purpose				
        /// </summary>
        public Sessions(bool Debug) { debug = Debug; }
        /// <summary>
        /// The values go through the properties, so a default TaldeTo parent is created first and
        /// receives them; two instances built this way get separate parents.
        /// </summary>
        public Sessions(String transurl, String statsurl) { transURL = transurl; statsURL = statsurl; }
        public Sessions(String transurl, String statsurl, bool Debug) { transURL = transurl; statsURL = statsurl; debug = Debug; }




        /// <summary>
        /// Constructor used when you use the object model to create new object instances
        /// to ensure correct data flow, we pass the object that is spawning us into
        /// our constructor.  This generally done from an object' properties.
        /// </summary>
        public Sessions(TaldeTo parent) { Parent = parent; }



        #endregion





        #region Business Block - Sessions
        #region Object Instances - Objects that can be either output or used to seed input objects





        
        /// <summary>
        /// CancelSession
        ///
        /// This web method cancels a session that has been approved.
        /// </summary>
        public CancelSessionReply CancelSession(CancelSessionRequest request, int timeout = 60)
        {
            // The reply's constructor clears every field to "", so anything not assigned below
            // reaches the caller as an empty string rather than null.
            CancelSessionReply objOutput = new CancelSessionReply();
            
			string StrRequestURL = statsURL + "/soft/cancelsession.asp";
			string StrRequestData = "";
				// Every value is URL-encoded and all four parameters are always sent, even when
				// empty, in the order username, clientid, password, sessionid.
				StrRequestData += "username=" + Utility.UrlEncode(request.username);
				StrRequestData += "&clientid=" + Utility.UrlEncode(request.clientid);
				StrRequestData += "&password=" + Utility.UrlEncode(request.password);
				StrRequestData += "&sessionid=" + Utility.UrlEncode(request.sessionid);
			// A timeout of 0 is replaced by 60 before posting; any other value, including a
			// negative one, reaches HttpPost unchanged.
			if (timeout == 0) { timeout = 60; }
            // The returned object carries the transport outcome (response, responsecode,
            // description, responseurl) and the raw senddata and recvdata that the steps below
            // read.
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			// Copied before the status check so that a failed post still exposes the raw traffic
			// to a caller running with debug on.
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			// Trim and ToUpper make a transport response such as " success " count as success; any
			// other value copies the transport's own status fields and skips XML parsing entirely.
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			// From here the status fields come from the server's XML body instead of the
			// transport, so response can still be something other than SUCCESS when the server
			// refuses the request.
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// The datablock element is kept as raw text; this method does not parse its contents.
			objOutput.datablock = Utility.XMLExtract (StrRecvData, "datablock");

            return objOutput;
        }


        
        /// <summary>
        /// DestroySession
        ///
        /// This web method cancels an approved session AND removes it from the database.
        /// </summary>
        public DestroySessionReply DestroySession(DestroySessionRequest request, int timeout = 60)
        {
            DestroySessionReply objOutput = new DestroySessionReply();
            
			// Same request, check and parse sequence as CancelSession, posted to a different
			// script and sending no clientid.
			string StrRequestURL = statsURL + "/soft/destroysession.asp";
			string StrRequestData = "";
				StrRequestData += "username=" + Utility.UrlEncode(request.username);
				StrRequestData += "&password=" + Utility.UrlEncode(request.password);
				StrRequestData += "&sessionid=" + Utility.UrlEncode(request.sessionid);
			// Zero becomes 60 here as in every other posting method that has this line.
			if (timeout == 0) { timeout = 60; }
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			// A non-SUCCESS transport response returns the transport status fields with datablock
			// left as "".
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			objOutput.datablock = Utility.XMLExtract (StrRecvData, "datablock");

            return objOutput;
        }






        
        /// <summary>
        /// CreateSession
        ///
        /// This function creates a complete session.  That is, it starts the payment session and then
        /// returns a Session ID to use to display the complete session with the CheckSession method.
        /// </summary>
        public CreateSessionReply CreateSession(CreateSessionRequest request, int timeout = 60)
        {
            CreateSessionReply objOutput = new CreateSessionReply();
            
			string StrRequestURL = statsURL + "/soft/createsession.asp";
			string StrRequestData = "";
				StrRequestData += "username=" + Utility.UrlEncode(request.username);
				StrRequestData += "&password=" + Utility.UrlEncode(request.password);
				// clientid, siteid and priceid are ints, so an unset request sends them as "0"
				// rather than omitting them.
				StrRequestData += "&clientid=" + Utility.UrlEncode(request.clientid.ToString());
				StrRequestData += "&siteid=" + Utility.UrlEncode(request.siteid.ToString());
				StrRequestData += "&priceid=" + Utility.UrlEncode(request.priceid.ToString());
				StrRequestData += "&formname=" + Utility.UrlEncode(request.formname);
				StrRequestData += "&transtype=" + Utility.UrlEncode(request.transtype);
				// amount is a string and is sent exactly as the caller formatted it, after URL
				// encoding.
				StrRequestData += "&amount=" + Utility.UrlEncode(request.amount);
			// Each userfields entry is appended after the fixed parameters in dictionary
			// enumeration order; only the value is URL-encoded, and a key equal to a fixed name
			// such as amount produces a repeated parameter.
			foreach(KeyValuePair<string, string> item in request.userfields) {
				StrRequestData += "&" + item.Key + "=" + Utility.UrlEncode(item.Value);
			}
			// Zero becomes 60; the post happens only after all user fields have been appended.
			if (timeout == 0) { timeout = 60; }
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// The returned sessionid is the value later passed to CheckSession, ShowSessionURL,
			// SendSession and the spawn methods; it stays "" when the transport fails.
			objOutput.sessionid = Utility.XMLExtract (StrRecvData, "sessionid");

            return objOutput;
        }



        
        /// <summary>
        /// ShowSessionURL
        ///
        /// This web method builds the session URL that a customer should be provided in order to 
        /// view a session's results.
        /// </summary>
        public string ShowSessionURL(string SessionId)
        {
            // No request is made; the id is appended to the query string as given, so for id ABC
            // the result is statsURL followed by /soft/showsession.asp?sessionid=ABC.
            return statsURL + "/soft/showsession.asp" + "?sessionid=" + SessionId;
        }




        
        /// <summary>
        /// CheckSession
        ///
        /// This function checks a session for its status and optionally waits for the session to
        /// complete to receive the result.
        /// </summary>
        public CheckSessionReply CheckSession(CheckSessionRequest request, int timeout = 60)
        {
            CheckSessionReply objOutput = new CheckSessionReply();
            
			string StrRequestURL = statsURL + "/soft/checksession.asp";
			string StrRequestData = "";
				StrRequestData += "username=" + Utility.UrlEncode(request.username);
				StrRequestData += "&password=" + Utility.UrlEncode(request.password);
				// wait and waitforcompleted are strings sent as given, as empty values when the
				// caller leaves them unset.
				StrRequestData += "&wait=" + Utility.UrlEncode(request.wait);
				StrRequestData += "&waitforcompleted=" + Utility.UrlEncode(request.waitforcompleted);
				StrRequestData += "&sessionid=" + Utility.UrlEncode(request.sessionid);
			// Extra parameters are appended exactly as in CreateSession: raw keys, URL-encoded
			// values, after the fixed fields.
			foreach(KeyValuePair<string, string> item in request.userfields) {
				StrRequestData += "&" + item.Key + "=" + Utility.UrlEncode(item.Value);
			}
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// This second check looks at the status the server put in the XML, compared in upper
			// case without trimming; only on success are the typed fields and userfields filled,
			// otherwise they keep their cleared values.
			if (objOutput.response.ToUpper() == "SUCCESS") {
			// Typed fields are read from the datablock's inner text rather than the whole body, so
			// same-named elements outside the datablock are not picked up.
			string StrDataBlock = Utility.XMLExtract (StrRecvData, "datablock");
			objOutput.sessionid = Utility.XMLExtract (StrDataBlock, "sessionid");
			objOutput.completed = Utility.XMLExtract (StrDataBlock, "completed");
			objOutput.approved = Utility.XMLExtract (StrDataBlock, "approved");
			objOutput.declinecount = Utility.XMLExtract (StrDataBlock, "declinecount");
			objOutput.gateid = Utility.XMLExtract (StrDataBlock, "gateid");
			objOutput.transtype = Utility.XMLExtract (StrDataBlock, "transtype");
			objOutput.authcode = Utility.XMLExtract (StrDataBlock, "authcode");
			objOutput.avsreply = Utility.XMLExtract (StrDataBlock, "avsreply");
			objOutput.cvv2reply = Utility.XMLExtract (StrDataBlock, "cvv2reply");
			objOutput.declinestr = Utility.XMLExtract (StrDataBlock, "declinestr");
			objOutput.cardtype = Utility.XMLExtract (StrDataBlock, "cardtype");
			objOutput.cardname = Utility.XMLExtract (StrDataBlock, "cardname");
			objOutput.first6 = Utility.XMLExtract (StrDataBlock, "first6");
			objOutput.last4 = Utility.XMLExtract (StrDataBlock, "last4");
			objOutput.keyed = Utility.XMLExtract (StrDataBlock, "keyed");
			objOutput.expmonth = Utility.XMLExtract (StrDataBlock, "expmonth");
			objOutput.expyear = Utility.XMLExtract (StrDataBlock, "expyear");
			objOutput.invoiceno = Utility.XMLExtract (StrDataBlock, "invoiceno");
			objOutput.corporatecardindicator = Utility.XMLExtract (StrDataBlock, "corporatecardindicator");
			objOutput.processor_token = Utility.XMLExtract (StrDataBlock, "processor_token");
			objOutput.approvedamt = Utility.XMLExtract (StrDataBlock, "approvedamt");
			objOutput.tip = Utility.XMLExtract (StrDataBlock, "tip");
			objOutput.bal = Utility.XMLExtract (StrDataBlock, "bal");
			// User Fields / Extended Attributes
			List<string> StrKnownFields = new List<string>();
			StrKnownFields.Add ("sessionid".ToUpper());
			StrKnownFields.Add ("completed".ToUpper());
			StrKnownFields.Add ("approved".ToUpper());
			StrKnownFields.Add ("declinecount".ToUpper());
			StrKnownFields.Add ("gateid".ToUpper());
			StrKnownFields.Add ("transtype".ToUpper());
			StrKnownFields.Add ("authcode".ToUpper());
			StrKnownFields.Add ("avsreply".ToUpper());
			StrKnownFields.Add ("cvv2reply".ToUpper());
			StrKnownFields.Add ("declinestr".ToUpper());
			StrKnownFields.Add ("cardtype".ToUpper());
			StrKnownFields.Add ("cardname".ToUpper());
			StrKnownFields.Add ("first6".ToUpper());
			StrKnownFields.Add ("last4".ToUpper());
			StrKnownFields.Add ("keyed".ToUpper());
			StrKnownFields.Add ("expmonth".ToUpper());
			StrKnownFields.Add ("expyear".ToUpper());
			StrKnownFields.Add ("invoiceno".ToUpper());
			StrKnownFields.Add ("corporatecardindicator".ToUpper());
			StrKnownFields.Add ("processor_token".ToUpper());
			StrKnownFields.Add ("approvedamt".ToUpper());
			StrKnownFields.Add ("tip".ToUpper());
			StrKnownFields.Add ("bal".ToUpper());
			// Receives the datablock, the reply's userfields dictionary and the list of names
			// already handled; the datablock's extra elements, beyond the ones named in the list,
			// are the ones meant for userfields.
			Utility.XMLExtractAll (StrDataBlock, objOutput.userfields,  StrKnownFields);
			}

            return objOutput;
        }


        
        /// <summary>
        /// SendSession
        ///
        /// This function sends a session to a customer by email and/or text message.
        /// </summary>
        public SendSessionReply SendSession(SendSessionRequest request, int timeout = 60)
        {
            SendSessionReply objOutput = new SendSessionReply();
            
			string StrRequestURL = statsURL + "/soft/sendsession.asp";
			string StrRequestData = "";
				StrRequestData += "clientid=" + Utility.UrlEncode(request.username);
				StrRequestData += "&password=" + Utility.UrlEncode(request.password);
				StrRequestData += "&sessionid=" + Utility.UrlEncode(request.sessionid);
				// message, phone, email and email_from are always sent, as empty values when
				// unset.
				StrRequestData += "&message=" + Utility.UrlEncode(request.message);
				StrRequestData += "&phone=" + Utility.UrlEncode(request.phone);
				StrRequestData += "&email=" + Utility.UrlEncode(request.email);
				StrRequestData += "&email_from=" + Utility.UrlEncode(request.email_from);
				// send_email and send_sms are appended only when non-empty, so the server sees the
				// parameter absent rather than blank; send_html on the next line is always sent.
				if (!string.IsNullOrEmpty(request.send_email)) { StrRequestData += "&send_email=" + Utility.UrlEncode(request.send_email); }
				if (!string.IsNullOrEmpty(request.send_sms)) { StrRequestData += "&send_sms=" + Utility.UrlEncode(request.send_sms); }
				StrRequestData += "&send_html=" + Utility.UrlEncode(request.send_html);
			// Zero becomes 60 as in the other posting methods.
			if (timeout == 0) { timeout = 60; }
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// The two nested result elements are first extracted as inner XML, then status and
			// info are read from each separately.
			string StrEmailResult = Utility.XMLExtract (StrRecvData, "email_result");
			string StrSmsResult = Utility.XMLExtract (StrRecvData, "sms_result");
				// Both result objects are replaced with fresh instances whether or not the
				// matching element was present, so references taken from the reply before this
				// call no longer track it.
				objOutput.email_result = new SendSessionResult();
				objOutput.email_result.status = Utility.XMLExtract (StrEmailResult, "status");
				objOutput.email_result.info = Utility.XMLExtract (StrEmailResult, "info");
				objOutput.sms_result = new SendSessionResult();
				objOutput.sms_result.status = Utility.XMLExtract (StrSmsResult, "status");
				objOutput.sms_result.info = Utility.XMLExtract (StrSmsResult, "info");

            return objOutput;
        }

        
        /// <summary>
        /// SearchSessions
        ///
        /// This function searches for sessions matching the given criteria.
        /// </summary>
        public SearchSessionsReply SearchSessions(SearchSessionsRequest request, int timeout = 60)
        {
            SearchSessionsReply objOutput = new SearchSessionsReply();
            
			// This call posts to transURL and a web-service path, while most of the other session
			// calls use statsURL.
			string StrRequestURL = transURL + "/wswebservices/sessions.asmx/SearchSessions";
			// The whole body comes from SearchSessionsRequest.Serialize, so this method does no
			// encoding of its own.
			string StrRequestData = request.Serialize();
			if (timeout == 0) { timeout = 60; }
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// Assigning Sessions runs that property's setter, which immediately parses the XML
			// into the reply's sessions list.
			objOutput.Sessions = Utility.XMLExtract (StrRecvData, "Sessions");

            return objOutput;
        }

        
        /// <summary>
        /// GetSessionFields
        ///
        /// This function retrieves the fields stored with a session.
        /// </summary>
        public GetSessionFieldsReply GetSessionFields(GetSessionFieldsRequest request, int timeout = 60)
        {
            GetSessionFieldsReply objOutput = new GetSessionFieldsReply();
            
			// Posts to statsURL with a web-service path; only credentials and the session id are
			// sent.
			string StrRequestURL = statsURL + "/wswebservices/sessions.asmx/GetSessionFields";
			string StrRequestData = "";
				StrRequestData += "username=" + Utility.UrlEncode(request.username);
				StrRequestData += "&password=" + Utility.UrlEncode(request.password);
				StrRequestData += "&sessionid=" + Utility.UrlEncode(request.sessionid);
			if (timeout == 0) { timeout = 60; }
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// Assigning Fields runs that property's setter, which parses each field element into
			// the fields dictionary.
			objOutput.Fields = Utility.XMLExtract (StrRecvData, "fields");

            return objOutput;
        }

        
        /// <summary>
        /// SpawnSession
        ///
        /// This function allows a client to amend a session, by allowing a new amount in split
        /// shipment sessions.
        /// </summary>
        public SpawnSessionReply SpawnSession(SpawnSessionRequest request, int timeout = 60)
        {
            SpawnSessionReply objOutput = new SpawnSessionReply();
            
			string StrRequestURL = statsURL + "/soft/spawnsession.asp";
			string StrRequestData = "";
				// Only the session id and the new amount are sent; no username or password
				// parameter is included.
				StrRequestData += "sessionid=" + Utility.UrlEncode(request.sessionid);
				StrRequestData += "&amount=" + Utility.UrlEncode(request.amount);
			if (timeout == 0) { timeout = 60; }
            var objcommandresult = Utility.HttpPost (StrRequestURL, StrRequestData, timeout, Proxy, UsePreconfigProxy);
			
			if (debug) { objOutput.senddata = objcommandresult.senddata; objOutput.recvdata = objcommandresult.recvdata; }
			if(objcommandresult.response.Trim().ToUpper() != "SUCCESS") {
				objOutput.response = objcommandresult.response;
				objOutput.responsecode = objcommandresult.responsecode;
				objOutput.description = objcommandresult.description;
				objOutput.responseurl = objcommandresult.responseurl;
				return objOutput;
			}
			string StrRecvData  = objcommandresult.recvdata;



			
			objOutput.response = Utility.XMLExtract (StrRecvData, "response");
			objOutput.responsecode = Utility.XMLExtract (StrRecvData, "responsecode");
			objOutput.description = Utility.XMLExtract (StrRecvData, "description");
			objOutput.responseurl = Utility.XMLExtract (StrRecvData, "responseurl");
			// The spawned session gets its own id, returned here for use with CheckSession.
			objOutput.sessionid = Utility.XMLExtract (StrRecvData, "sessionid");

            return objOutput;
        }

        
        /// <summary>
        /// MultiSession
        ///
        /// This function is similar to the spawn session method, but instead of returning the new
        /// session id to be used in a CheckSession, a 302 redirect is sent back to the client's webbrowser
        /// pointing to a url that will provide the full output of the requested spawned session.
        /// </summary>
        public string MultiSession(MultiSessionRequest request)
        {
            // Nothing is posted; the method returns a GET URL whose query carries the URL-encoded
            // session id and amount, in that order, for a browser to open.
            string StrRequestURL = statsURL + "/soft/multisession.asp";
			string StrRequestData = "";
				StrRequestData += "sessionid=" + Utility.UrlEncode(request.sessionid);
				StrRequestData += "&amount=" + Utility.UrlEncode(request.amount);
            return StrRequestURL + "?" + StrRequestData;
        }

        


        #endregion






















        #region Request / Reply Objects
        /// <summary>
        /// Input for CreateSession; the constructor leaves strings empty, ints at 0 and userfields
        /// as an empty dictionary, so none of them is null when the request is built.
        /// </summary>
        public class CreateSessionRequest
        {
            public string username;
            public string password;
            public int clientid;
            public int siteid;
            public int priceid;
            public string formname;
            public string transtype;
            public string amount;
		/// <summary>
		/// Every entry becomes an extra form parameter in the CreateSession post.
		/// </summary>
		public Dictionary<string, string> userfields;
            public CreateSessionRequest()
            {
                username = "";
				password = "";
				clientid = 0;
				siteid = 0;
				priceid = 0;
				formname = "";
				transtype = "";
				amount = "";
				userfields = new Dictionary<string, string>();
            }
        }


        /// <summary>
        /// Input for CheckSession; all strings start empty and userfields starts as an empty
        /// dictionary that the method enumerates.
        /// </summary>
        public class CheckSessionRequest
        {
            public string username;
            public string password;
            public string wait;
            public string waitforcompleted;
            public string sessionid;
		public Dictionary<string, string> userfields;
            public CheckSessionRequest()
            {
                username = "";
				password = "";
				wait = "";
				waitforcompleted = "";
				sessionid = "";
				userfields = new Dictionary<string, string>();
            }
        }


        /// <summary>
        /// Input for SendSession; leaving send_email or send_sms empty makes the method omit that
        /// parameter.
        /// </summary>
        public class SendSessionRequest
        {
            public string username;
            public string password;
            public string sessionid;
            public string message;
            public string phone;
            public string email;
            public string email_from;
            public string send_email;
            public string send_sms;
            public string send_html;
            public SendSessionRequest()
            {
                username = "";
				password = "";
				sessionid = "";
				message = "";
				phone = "";
				email = "";
				email_from = "";
				send_email = "";
				send_sms = "";
				send_html = "";
            }
        }


        /// <summary>
        /// Input for CancelSession; clientid is a string here, unlike the int clientid of the
        /// create and search requests.
        /// </summary>
        public class CancelSessionRequest
        {
            public string username;
            public string password;
            public string clientid;
            public string sessionid;
            public CancelSessionRequest()
            {
                username = "";
				password = "";
				clientid = "";
				sessionid = "";
            }
        }


        /// <summary>
        /// Search criteria for SearchSessions; the fields are turned into the post body by
        /// Serialize.
        /// </summary>
        public class SearchSessionsRequest
        {
            public string username;
            public string password;
            public int clientid;
            public int siteid;
            public string startdate;
            public string enddate;
            public string sessionid;
            public string amount;
            public string approvedamt;
            public string transtype;
            public string cardpart;
            public string approved;
            public int gateid;
            public string completed;
            public string cancelled;
            public string reverseorder;
            public SearchSessionsRequest()
            {
                // Delegating to Clear makes a new request and a reset one identical.
                Clear();
            }


            // Reinitialize object to null values
            public void Clear()
            {
                // Both dates default to today formatted MM/dd/yy with the invariant culture, so
                // the separators are slashes whatever the thread culture; reverseorder defaults to
                // "1" and numeric filters to 0.
                username = ""; password = ""; clientid = 0; siteid = 0; startdate = System.DateTime.Today.ToString("MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture); enddate = System.DateTime.Today.ToString("MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture); sessionid = ""; amount = ""; approvedamt = ""; transtype = ""; cardpart = ""; approved = ""; gateid = 0; completed = ""; cancelled = ""; reverseorder = "1";
            }
			/// <summary>
			/// Builds the form body from username, password, startdate, enddate and one searchxml
			/// parameter through the Utility helpers; the result is returned by Utility.parameters.
			/// </summary>
			public string Serialize()
			{
				var builder = "";
				builder +=Utility. required ("username", Utility.UrlEncode(username));
				// The password goes through the defaulted helper with "" as its third argument,
				// while username and the dates go through required.
				builder +=Utility. and (Utility. defaulted ("password", Utility.UrlEncode(password), ""));
				builder +=Utility. and (Utility. required ("startdate", Utility.UrlEncode(startdate)));
				builder +=Utility. and (Utility. required ("enddate", Utility.UrlEncode(enddate)));
				// All twelve filters are written as child elements of one search element,
				// including empty strings and zero ints, so an unset filter is still present in
				// searchxml.
				builder +=Utility. and (Utility. required ("searchxml",(Utility. xml("search", Utility. xml ("clientid", clientid.ToString(), true) + Utility. xml ("siteid", siteid.ToString(), true) + Utility. xml ("sessionid", sessionid.ToString(), true) + Utility. xml ("amount", amount, true) + Utility. xml ("approvedamt", approvedamt, true) + Utility. xml ("transtype", transtype, true) + Utility. xml ("cardpart", cardpart, true) + Utility. xml ("approved", approved, true) + Utility. xml ("gateid", gateid.ToString(), true) + Utility. xml ("completed", completed.ToString(), true) + Utility. xml ("cancelled", cancelled.ToString(), true) + Utility. xml ("reverseorder", reverseorder, true), false))));
				return Utility.parameters (builder);
			}
        }


        /// <summary>
        /// Input for GetSessionFields; three empty strings by default.
        /// </summary>
        public class GetSessionFieldsRequest
        {
            public string username;
            public string password;
            public string sessionid;
            public GetSessionFieldsRequest()
            {
                username = "";
				password = "";
				sessionid = "";
            }
        }


        /// <summary>
        /// Input for SpawnSession; sessionid and amount are the only values sent.
        /// </summary>
        public class SpawnSessionRequest
        {
            public string sessionid;
            public string amount;
            public SpawnSessionRequest()
            {
                sessionid = "";
				amount = "";
            }
        }


        /// <summary>
        /// Input for MultiSession; used only to build the returned URL.
        /// </summary>
        public class MultiSessionRequest
        {
            public string sessionid;
            public string amount;
            public MultiSessionRequest()
            {
                sessionid = "";
				amount = "";
            }
        }


        /// <summary>
        /// Input for DestroySession; sent as username, password and sessionid.
        /// </summary>
        public class DestroySessionRequest
        {
            public string username;
            public string password;
            public string sessionid;
            public DestroySessionRequest()
            {
                username = "";
				password = "";
				sessionid = "";
            }
        }






        /// <summary>
        /// Output of CreateSession; the constructor runs Clear so every field starts as "".
        /// </summary>
        public class CreateSessionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string sessionid;
            
            
            //Debug Properties
            public string senddata;
            public string recvdata;
            public CreateSessionReply()
            {
                // Constructor
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				response = ""; responsecode = ""; description = ""; responseurl = ""; sessionid = ""; senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// Output of CheckSession; the typed fields mirror the datablock elements, and userfields
        /// holds the extra ones.
        /// </summary>
        public class CheckSessionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string sessionid;
            public string completed;
            public string approved;
            public string declinecount;
            public string gateid;
            public string transtype;
            public string authcode;
            public string avsreply;
            public string cvv2reply;
            public string declinestr;
            public string cardtype;
            public string cardname;
            public string first6;
            public string last4;
            public string keyed;
            public string expmonth;
            public string expyear;
            public string approvedamt;
            public string tip;
            public string bal;
            public string invoiceno;
            public string corporatecardindicator;
            public string processor_token;
            public string surcharge;
		public Dictionary<string, string> userfields;
            
            //Debug Properties
            public string senddata;
            public string recvdata;
            public CheckSessionReply()
            {
                // Constructor
				userfields = new Dictionary<string, string>();
                // userfields is created before this call because Clear empties the dictionary
                // rather than replacing it, and would fail on a null one.
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				// Clearing reuses the same userfields instance, so a caller holding a reference to
				// it sees it emptied.
				response = ""; responsecode = ""; description = ""; responseurl = ""; sessionid = ""; completed = ""; approved = ""; declinecount = ""; gateid = ""; transtype = ""; authcode = ""; avsreply = ""; cvv2reply = ""; declinestr = ""; cardtype = ""; cardname = ""; first6 = ""; last4 = ""; keyed = ""; expmonth = ""; expyear = ""; approvedamt = ""; tip = ""; bal = ""; invoiceno = ""; corporatecardindicator = ""; processor_token = ""; surcharge = ""; userfields.Clear();  senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// Status and info for one delivery channel of SendSession.
        /// </summary>
        public class SendSessionResult
        {
            public string status;
            public string info;
            public SendSessionResult()
            {
                // Constructor
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				status = ""; info = "";            
            }
        }
        public class SendSessionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public SendSessionResult email_result;
            public SendSessionResult sms_result;
            
            //Debug Properties
            public string senddata;
            public string recvdata;
            public SendSessionReply()
            {
                // Constructor
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				// On the first call from the constructor the nested results are created; on later
				// calls the existing instances are cleared in place rather than replaced.
				if (email_result == null) email_result = new SendSessionResult(); if (sms_result == null) sms_result = new SendSessionResult();
				response = ""; responsecode = ""; description = ""; responseurl = ""; email_result.Clear();; sms_result.Clear();; senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// One row of a session search; clientid, siteid, priceid and gateid are ints filled by
        /// XMLExtractI, the rest are strings.
        /// </summary>
        public class Session
        {
            public string sessionid;
            public string date;
            public string formid;
            public string formname;
            public int clientid;
            public int siteid;
            public string sitename;
            public int priceid;
            public string transtype;
            public string first6;
            public string last4;
            public string approved;
            public string amount;
            public string approvedamt;
            public string reason;
            public int gateid;
            public string authcode;
            public string avsreply;
            public string cvv2reply;
            public string cancelled;
            public string completed;
            public string processortoken;
            public string decline_count;
            public string template_flag;
            
            public Session()
            {
                // Constructor
                sessionid = ""; date = ""; formid = ""; formname = ""; clientid = 0; siteid = 0; sitename = ""; priceid = 0; transtype = ""; first6 = ""; last4 = ""; approved = ""; amount = ""; approvedamt = ""; reason = ""; gateid = 0; authcode = ""; avsreply = ""; cvv2reply = ""; cancelled = ""; completed = ""; processortoken = ""; decline_count = ""; template_flag = "";
            }
        }
        /// <summary>
        /// Output of SearchSessions; the raw XML in _Sessions and the parsed sessions list are kept
        /// in step by the Sessions property setter.
        /// </summary>
        public class SearchSessionsReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            /// <summary>
            /// Writing this field directly bypasses parsing, so sessions would not reflect it.
            /// </summary>
            public string _Sessions;
            	public List<Session> sessions;


            //Debug Properties
            public string senddata;
            public string recvdata;
            public SearchSessionsReply()
            {
                // Constructor
                Clear();
            }
           

            /// <summary>
            /// Setting this stores the raw XML and rebuilds the sessions list from it.
            /// </summary>
            public string Sessions {
                //Getter
                get { return _Sessions; }
                //Setter
				set { _Sessions = value;
					// A new list is made on every set, so results from a previous assignment are
					// discarded.
					sessions = new List<Session>();
					try {
					// The upper-case copy is searched for closing tags case-insensitively; the
					// original-case copy is cut at the same positions so extracted values keep
					// their case.
					var _XMLUpperSource = (_Sessions==null ? "" : _Sessions).ToUpper();
					var _XMLMixedSource = (_Sessions==null ? "" : _Sessions);
					
					// Runs once per closing session tag; with none present, or a null value, the
					// list stays empty.
					while(_XMLUpperSource.Contains("</SESSION>")) {
					
						// 10 is the length of the closing session tag; for
						// "<s0/><session>a</session><session>b</session>" the first chunk runs
						// from the start through the first closing tag, leading text included, and
						// the second chunk is the next session element.
						var _CurrentElementOuterXML = _XMLMixedSource.Substring(0,_XMLUpperSource.IndexOf("</SESSION>")+10);
						// Both copies lose the same number of leading characters, keeping their
						// positions aligned for the next iteration.
						_XMLUpperSource = _XMLUpperSource.Remove(0, _CurrentElementOuterXML.Length);
						_XMLMixedSource = _XMLMixedSource.Remove(0, _CurrentElementOuterXML.Length);
						
						Session _Item = new Session();
						
					// Each value is read from the current chunk only, so one session's elements
					// never fill another session's fields.
					_Item.sessionid = Utility.XMLExtract(_CurrentElementOuterXML, "sessionid");
					_Item.date = Utility.XMLExtract(_CurrentElementOuterXML, "date");
					_Item.formid = Utility.XMLExtract(_CurrentElementOuterXML, "formid");
					_Item.formname = Utility.XMLExtract(_CurrentElementOuterXML, "formname");
					_Item.clientid = Utility.XMLExtractI(_CurrentElementOuterXML, "clientid");
					_Item.siteid = Utility.XMLExtractI(_CurrentElementOuterXML, "siteid");
					_Item.sitename = Utility.XMLExtract(_CurrentElementOuterXML, "sitename");
					_Item.priceid = Utility.XMLExtractI(_CurrentElementOuterXML, "priceid");
					_Item.transtype = Utility.XMLExtract(_CurrentElementOuterXML, "transtype");
					_Item.first6 = Utility.XMLExtract(_CurrentElementOuterXML, "first6");
					_Item.last4 = Utility.XMLExtract(_CurrentElementOuterXML, "last4");
					_Item.approved = Utility.XMLExtract(_CurrentElementOuterXML, "approved");
					_Item.amount = Utility.XMLExtract(_CurrentElementOuterXML, "amount");
					_Item.approvedamt = Utility.XMLExtract(_CurrentElementOuterXML, "approvedamt");
					_Item.reason = Utility.XMLExtract(_CurrentElementOuterXML, "reason");
					_Item.gateid = Utility.XMLExtractI(_CurrentElementOuterXML, "gateid");
					_Item.authcode = Utility.XMLExtract(_CurrentElementOuterXML, "authcode");
					_Item.avsreply = Utility.XMLExtract(_CurrentElementOuterXML, "avsreply");
					_Item.cvv2reply = Utility.XMLExtract(_CurrentElementOuterXML, "cvv2reply");
					_Item.cancelled = Utility.XMLExtract(_CurrentElementOuterXML, "cancelled");
					_Item.completed = Utility.XMLExtract(_CurrentElementOuterXML, "completed");
					_Item.processortoken = Utility.XMLExtract(_CurrentElementOuterXML, "processortoken");
					_Item.decline_count = Utility.XMLExtract(_CurrentElementOuterXML, "decline_count");
					_Item.template_flag = Utility.XMLExtract(_CurrentElementOuterXML, "template_flag");

						// The item is added only after all its fields are read, so an exception
						// during extraction leaves that item out.
						sessions.Add (_Item);
					}
					} catch { };
				  } 
        } //Sessions
            // Reinitialize object to null values
            public void Clear()
            {
				// _Sessions is set directly rather than through the property, and sessions gets a
				// fresh empty list.
				response = ""; responsecode = ""; description = ""; responseurl = ""; _Sessions = ""; sessions = new List<Session>(); senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// Output of CancelSession; datablock holds the raw datablock text on success.
        /// </summary>
        public class CancelSessionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string datablock;
            
            //Debug Properties
            public string senddata;
            public string recvdata;
            public CancelSessionReply()
            {
                // Constructor
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				response = ""; responsecode = ""; description = ""; responseurl = ""; datablock = ""; senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// Output of DestroySession; same shape as CancelSessionReply.
        /// </summary>
        public class DestroySessionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string datablock;
            
            //Debug Properties
            public string senddata;
            public string recvdata;
            public DestroySessionReply()
            {
                // Constructor
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				response = ""; responsecode = ""; description = ""; responseurl = ""; datablock = ""; senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// Output of GetSessionFields; the raw XML in _Fields and the parsed fields dictionary are
        /// kept in step by the Fields setter.
        /// </summary>
        public class GetSessionFieldsReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string _Fields;
            	public Dictionary<string, string> fields;


            //Debug Properties
            public string senddata;
            public string recvdata;
            public GetSessionFieldsReply()
            {
                // Constructor
                Clear();
            }
           

            /// <summary>
            /// Setting this stores the raw XML and rebuilds the fields dictionary from each field
            /// element.
            /// </summary>
            public string Fields {
                //Getter
                get { return _Fields; }
                //Setter
				set { _Fields = value;
					// A new dictionary is made on every set, discarding entries from a previous
					// assignment.
					fields = new Dictionary<string, string>();
					try {
					var _XMLUpperSource = (_Fields==null ? "" : _Fields).ToUpper();
					var _XMLMixedSource = (_Fields==null ? "" : _Fields);
					// Uses the same upper-case and original-case pair as the session list parser,
					// so the closing tag matches in any letter case.
					while(_XMLUpperSource.Contains("</FIELD>")) {
					
						// 8 is the length of the closing field tag, so each chunk ends just after
						// it.
						var _CurrentElementOuterXML = _XMLMixedSource.Substring(0,_XMLUpperSource.IndexOf("</FIELD>")+8);
						_XMLUpperSource = _XMLUpperSource.Remove(0, _CurrentElementOuterXML.Length);
						_XMLMixedSource = _XMLMixedSource.Remove(0, _CurrentElementOuterXML.Length);
						
						// Each field element contributes one entry, keyed by its fieldname with
						// fieldvalue as the value.
						var _key = Utility.XMLExtract (_CurrentElementOuterXML, "fieldname");
						var _VariableValue = Utility.XMLExtract(_CurrentElementOuterXML, "fieldvalue");
						// Dictionary.Add throws on a repeated fieldname; the catch below then ends
						// parsing, so only entries before the repeat are kept.
						fields.Add (_key, _VariableValue);
					}
					} catch { };
				  } 
        } //Fields
            // Reinitialize object to null values
            public void Clear()
            {
				// _Fields is set directly rather than through the property, and fields gets a
				// fresh empty dictionary.
				response = ""; responsecode = ""; description = ""; responseurl = ""; _Fields = ""; fields = new Dictionary<string, string>(); senddata = ""; recvdata = "";            
            }
        }


        /// <summary>
        /// Output of SpawnSession; sessionid holds the id of the spawned session.
        /// </summary>
        public class SpawnSessionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string sessionid;
            
            //Debug Properties
            public string senddata;
            public string recvdata;
            public SpawnSessionReply()
            {
                // Constructor
                Clear();
            }
            // Reinitialize object to null values
            public void Clear()
            {
				response = ""; responsecode = ""; description = ""; responseurl = ""; sessionid = ""; senddata = ""; recvdata = "";            
            }
        }


        #endregion Request / Reply Objects
        #endregion
    }
}
