/*
 * Reports is a client for a reporting web service. Each query method turns a request object into a
 * form-encoded body with its Serialize method and posts it through Utility.HttpPost to a fixed
 * path appended to transURL or statsURL. If the HTTP layer reports success, the method copies
 * named elements out of the reply XML with Utility.XMLExtract. Some reply classes have a string
 * property (Batches, Transactions, Transaction, OpenBatchReport) whose setter parses the assigned
 * XML fragment into typed records. The URLs and the debug flag live on a shared TaldeTo parent,
 * which is created the first time any of them is touched. The numbered method variants only
 * forward to the unnumbered ones.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace TaldeTo
{
	/// <summary>
	/// Holds connection settings and the query methods. Proxy and UsePreconfigProxy are passed on
	/// every post. The URLs and debug flag are stored on Parent, not here, so every Reports that
	/// shares a parent also shares those settings.
	/// </summary>
	public class Reports
	{

		//
		// Class Variables for the Reports Object
		//

		public string transURL
		{
			// Reading transURL first creates a default TaldeTo when Parent is null, so a lookup on
			// a fresh Reports does not hit a null parent. The value returned is whatever that
			// parent holds.
			get
			{
				if( Parent == null ) Parent = new TaldeTo();
				return Parent.transURL;
			}
			// Writing also goes to the parent. If Parent is replaced later, values written before
			// that are no longer seen through this object.
			set
			{
				if( Parent == null ) Parent = new TaldeTo();
				Parent.transURL = value;
			}
		}
		/// <summary>
		/// statsURL is the base for GetClosedBatchTransactions and GetOpenBatch only. All other
		/// queries build their URL from transURL.
		/// </summary>
		public string statsURL
		{
			// Same lazy parent creation as transURL, so statsURL and transURL always end up on the
			// same TaldeTo instance.
			get
			{
				if( Parent == null ) Parent = new TaldeTo();
				return Parent.statsURL;
			}
			set
			{
				if( Parent == null ) Parent = new TaldeTo();
				Parent.statsURL = value;
			}
		}
		/// <summary>
		/// When true, each query copies the raw sent and received text from the HTTP reply into the
		/// reply's senddata and recvdata. When false, those fields stay empty.
		/// </summary>
		public bool debug
		{
			get
			{
				// Reading the flag can create the parent, just as reading a URL can.
				if( Parent == null ) Parent = new TaldeTo();
				return Parent.debug;
			}
			set
			{
				if( Parent == null ) Parent = new TaldeTo();
				Parent.debug = value;
			}
		}
		/// <summary>
		/// Parent can be given to the constructor or assigned directly. Otherwise the first
		/// property access fills it. Assigning it after setting URLs or debug discards the object
		/// that held those values.
		/// </summary>
		public TaldeTo Parent = null;
		/// <summary>
		/// Handed unchanged to every Utility.HttpPost call. It is null unless the caller sets it.
		/// </summary>
		public IWebProxy Proxy = null;
		/// <summary>
		/// Passed next to Proxy on every post. Utility.HttpPost decides how the two interact.
		/// </summary>
		public bool UsePreconfigProxy = false;


		//
		// When instantiating the Reports object with the "new" operator, 
		// these constructors may be used
		//

		public Reports() { }

		/// <summary>
		/// Assigning debug here creates a default parent straight away, because Parent is still
		/// null.
		/// </summary>
		public Reports( bool Debug )
		{
			debug = Debug;
		}

		/// <summary>
		/// The first assignment creates the parent and the second reuses it, so both URLs land on
		/// the same TaldeTo.
		/// </summary>
		public Reports( string transurl, string statsurl )
		{
			transURL = transurl;
			statsURL = statsurl;
		}

		/// <summary>
		/// Same as the two-URL constructor, plus setting debug on the same parent.
		/// </summary>
		public Reports( string transurl, string statsurl, bool Debug )
		{
			transURL = transurl;
			statsURL = statsurl;
			debug = Debug;
		}

		/// <summary>
		/// The given parent is used as is. If null is passed, the first later property access
		/// creates a default one.
		/// </summary>
		public Reports( TaldeTo parent )
		{
			Parent = parent;
		}


		//
		// The following methods send a request to the reporting
		// web service and parse its reply.
		//

		public GetBatchHistoryReply GetBatchHistory( GetBatchHistoryRequest request, int timeout = 60 )
		{
			// The reply starts in its cleared state, with empty strings and empty lists, so any
			// field not filled below reads as "" rather than null. The same sequence of steps
			// (build URL, serialize, post, check, extract) repeats in every query method below.
			GetBatchHistoryReply reply = new GetBatchHistoryReply();

			// The endpoint path is appended to transURL verbatim, with no separator handling.
			// Whatever form the base has, the path follows it directly.
			string url = transURL + "/wswebservices/reports.asmx/GetBatchHistory2";
			// Serialize produces the whole POST body, with string values URL-encoded inside the
			// request class.
			string body = request.Serialize();
			// A timeout of 0 is turned into 60. Any other value, including a negative one, is
			// passed through to HttpPost unchanged.
			if ( timeout == 0 ) timeout = 60;
			// HttpPost returns a status (response, responsecode, description, responseurl)
			// together with the raw sent and received text.
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			// The debug copies are made before the success check, so even a failed call keeps the
			// raw traffic for inspection.
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			// Success means the HTTP layer's response reads SUCCESS after trimming and
			// upper-casing, so " success " also passes. Any other value returns at once with the
			// HTTP layer's four status fields and no parsing of the body.
			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			// On success the four status fields are read again from the service's own XML body.
			// They replace nothing, because the reply was still empty.
			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// Assigning the Batches property runs its setter, which also splits the fragment into
			// BatchRecord objects in the batches list.
			reply.Batches = Utility.XMLExtract( xmldata, "Batches" );

			return ( reply );
		}

		/// <summary>
		/// Forwards with the same timeout, so both names post to the same GetBatchHistory2
		/// endpoint.
		/// </summary>
		public GetBatchHistoryReply GetBatchHistory2( GetBatchHistoryRequest request, int timeout = 60 )
		{
			return GetBatchHistory( request, timeout );
		}

		public GetDailySummaryReply GetDailySummary( GetDailySummaryRequest request, int timeout = 60 )
		{
			// Flat summary query: the reply fields are plain strings taken one by one from the
			// body, with no record parsing.
			GetDailySummaryReply reply = new GetDailySummaryReply();

			// Unlike most endpoints here, this path has no numeric suffix.
			string url = transURL + "/wswebservices/reports.asmx/GetDailySummary";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// The totals are kept as the text the service sent. No numeric conversion happens, so
			// callers must parse amounts themselves.
			reply.totaltransactions = Utility.XMLExtract( xmldata, "totaltransactions" );
			reply.salesamount = Utility.XMLExtract( xmldata, "salesamount" );
			reply.creditamount = Utility.XMLExtract( xmldata, "creditamount" );
			reply.netamount = Utility.XMLExtract( xmldata, "netamount" );
			reply.netvisa = Utility.XMLExtract( xmldata, "netvisa" );
			reply.netmastercard = Utility.XMLExtract( xmldata, "netmastercard" );
			reply.netamex = Utility.XMLExtract( xmldata, "netamex" );
			reply.netdiscover = Utility.XMLExtract( xmldata, "netdiscover" );
			reply.netdiners = Utility.XMLExtract( xmldata, "netdiners" );
			reply.netjcb = Utility.XMLExtract( xmldata, "netjcb" );
			reply.netpindebit = Utility.XMLExtract( xmldata, "netpindebit" );
			reply.netpaperchecks = Utility.XMLExtract( xmldata, "netpaperchecks" );
			reply.netelectronicchecks = Utility.XMLExtract( xmldata, "netelectronicchecks" );
			reply.netgiftcards = Utility.XMLExtract( xmldata, "netgiftcards" );

			return ( reply );
		}

		public GetBatchSummaryReply GetBatchSummary( GetBatchSummaryRequest request, int timeout = 60 )
		{
			// Same request flow as GetBatchHistory, but the batch data stays a raw string in the
			// reply with no parsing into records.
			GetBatchSummaryReply reply = new GetBatchSummaryReply();

			string url = transURL + "/wswebservices/reports.asmx/GetBatchSummary2";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// Tag names are passed to XMLExtract exactly as written: lowercase "batches" here and
			// "Batches" in the history query.
			reply.batches = Utility.XMLExtract( xmldata, "batches" );
			reply.recordcount = Utility.XMLExtract( xmldata, "recordcount" );
			reply.amount = Utility.XMLExtract( xmldata, "amount" );

			return ( reply );
		}

		/// <summary>
		/// Forwards unchanged, so both names reach the GetBatchSummary2 endpoint.
		/// </summary>
		public GetBatchSummaryReply GetBatchSummary2( GetBatchSummaryRequest request, int timeout = 60 )
		{
			return GetBatchSummary( request, timeout );
		}

		public SearchTransactionsReply SearchTransactions( SearchTransactionsRequest request, int timeout = 60 )
		{
			// All SearchTransactions names end up here and post to the SearchTransactions4
			// endpoint.
			SearchTransactionsReply reply = new SearchTransactionsReply();

			string url = transURL + "/wswebservices/reports.asmx/SearchTransactions4";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// This recordcount is set before Transactions. The Transactions setter that follows
			// assigns recordcount again from the fragment, so its value is the one that normally
			// remains.
			reply.recordcount = Utility.XMLExtract( xmldata, "recordcount" );
			// Assigning Transactions either keeps a recordcount found inside the fragment or
			// parses each transaction and counts them. The SearchTransactionsReply setter shows
			// how.
			reply.Transactions = Utility.XMLExtract( xmldata, "Transactions" );

			return ( reply );
		}

		/// <summary>
		/// Version-named alias: 4, 3 and 2 all forward to the same method and endpoint.
		/// </summary>
		public SearchTransactionsReply SearchTransactions4( SearchTransactionsRequest request, int timeout = 60 )
		{
			return SearchTransactions( request, timeout );
		}

		public SearchTransactionsReply SearchTransactions3( SearchTransactionsRequest request, int timeout = 60 )
		{
			return SearchTransactions( request, timeout );
		}

		public SearchTransactionsReply SearchTransactions2( SearchTransactionsRequest request, int timeout = 60 )
		{
			return SearchTransactions( request, timeout );
		}

		public GetTransactionDetailsReply GetTransactionDetails( GetTransactionDetailsRequest request, int timeout = 60 )
		{
			// All three GetTransactionDetails names reach this method, which posts to the
			// GetTransactionDetails3 endpoint.
			GetTransactionDetailsReply reply = new GetTransactionDetailsReply();

			string url = transURL + "/wswebservices/reports.asmx/GetTransactionDetails3";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// The Transaction setter builds one Transaction object from this fragment. It does not
			// split it into a list.
			reply.Transaction = Utility.XMLExtract( xmldata, "Transaction" );

			return ( reply );
		}

		public GetTransactionDetailsReply GetTransactionDetails3( GetTransactionDetailsRequest request, int timeout = 60 )
		{
			return GetTransactionDetails( request, timeout );
		}

		public GetTransactionDetailsReply GetTransactionDetails2( GetTransactionDetailsRequest request, int timeout = 60 )
		{
			return GetTransactionDetails( request, timeout );
		}

		/// <summary>
		/// This overload has no default timeout, so callers must pass one. Passing 0 still becomes
		/// 60 below. GetOpenAuths2 supplies the usual default of 60.
		/// </summary>
		public GetOpenAuthsReply GetOpenAuths( GetOpenAuthsRequest request, int timeout )
		{
			GetOpenAuthsReply reply = new GetOpenAuthsReply();

			string url = transURL + "/wswebservices/reports.asmx/GetOpenAuths2";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// The element read is "openauthreport", but it is stored through OpenBatchReport,
			// whose setter fills the openauths list with BatchTransaction records.
			reply.OpenBatchReport = Utility.XMLExtract( xmldata, "openauthreport" );

			return ( reply );
		}

		public GetOpenAuthsReply GetOpenAuths2( GetOpenAuthsRequest request, int timeout = 60 )
		{
			return GetOpenAuths( request, timeout );
		}

		public GetClosedBatchTransactionsReply GetClosedBatchTransactions( GetClosedBatchTransactionsRequest request, int timeout = 60 )
		{
			// Posts to a path under statsURL rather than transURL.
			GetClosedBatchTransactionsReply reply = new GetClosedBatchTransactionsReply();

			string url = statsURL + "/wswebservices/reports.asmx/GetClosedBatchTransactions2";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// The "closebatchreport" element goes into the Batches property, whose setter builds
			// BatchTransaction records, not BatchRecord ones.
			reply.Batches = Utility.XMLExtract( xmldata, "closebatchreport" );

			return ( reply );
		}

		public GetClosedBatchTransactionsReply GetClosedBatchTransactions2( GetClosedBatchTransactionsRequest request, int timeout = 60 )
		{
			return GetClosedBatchTransactions( request, timeout );
		}

		public GetOpenBatchReply GetOpenBatch( GetOpenBatchRequest request, int timeout )
		{
			// Like GetOpenAuths, this overload requires an explicit timeout, and GetOpenBatch2
			// adds the default. The post goes to statsURL.
			GetOpenBatchReply reply = new GetOpenBatchReply();

			string url = statsURL + "/wswebservices/reports.asmx/GetOpenBatch2";
			string body = request.Serialize();
			if ( timeout == 0 ) timeout = 60;
			HttpPostReply httpreply = Utility.HttpPost( url, body, timeout, Proxy, UsePreconfigProxy );
			if ( debug )
			{
				reply.senddata = httpreply.senddata;
				reply.recvdata = httpreply.recvdata;
			}

			if ( httpreply.response.Trim().ToUpper() != "SUCCESS" )
			{
				reply.response = httpreply.response;
				reply.responsecode = httpreply.responsecode;
				reply.description = httpreply.description;
				reply.responseurl = httpreply.responseurl;
				return ( reply );
			}

			string xmldata = httpreply.recvdata;
			reply.response = Utility.XMLExtract( xmldata, "response" );
			reply.responsecode = Utility.XMLExtract( xmldata, "responsecode" );
			reply.description = Utility.XMLExtract( xmldata, "description" );
			reply.responseurl = Utility.XMLExtract( xmldata, "responseurl" );
			// Stored through OpenBatchReport, whose setter fills openbatchs.
			reply.OpenBatchReport = Utility.XMLExtract( xmldata, "openbatchreport" );

			return ( reply );
		}

		public GetOpenBatchReply GetOpenBatch2( GetOpenBatchRequest request, int timeout = 60 )
		{
			return GetOpenBatch( request, timeout );
		}


		//
		// The following Structure declarations are the structures
		// used to assist in the use of the methods available in 
		// this library. One Structure is available for each reply
		// type and one Structure is used for each result type when
		// applicable.
		//

		public class BatchRecord
		{
			/// <summary>
			/// One batch from the history report, with every value kept as text. The
			/// GetBatchHistoryReply parser fills id through errordata. It does not fill salescount,
			/// salesamount, refundcount or refundamount, so those stay "" when records come from
			/// it.
			/// </summary>
			public string id;
			public string batchdate;
			public string merchantid;
			public string batchnumber;
			public string recordcount;
			public string amount;

			public string salescount;
			public string salesamount;
			public string refundcount;
			public string refundamount;
			public string responsecode;
			public string responsetext;
			public string errorcodes;
			public string errordata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public BatchRecord()
			{
				// Clearing in the constructor means no field of a new record is ever null.
				Clear();
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				// Resets every field to "", so one instance can be reused without leftovers.
				id = "";
				batchdate = "";
				merchantid = "";
				batchnumber = "";
				recordcount = "";
				amount = "";
				salescount = "";
				salesamount = "";
				refundcount = "";
				refundamount = "";
				responsecode = "";
				responsetext = "";
				errorcodes = "";
				errordata = "";
			}
		}

		/// <summary>
		/// One transaction line from a batch-style report. It is filled by the parsers in
		/// GetOpenAuthsReply, GetClosedBatchTransactionsReply and GetOpenBatchReply. Those parsers
		/// differ in how they convert the integer fields and in which optional fields they read.
		/// </summary>
		public class BatchTransaction
		{
			/// <summary>
			/// gateid and siteid are the only integer fields. The open-auths parser converts them
			/// with a fallback of 0. The closed-batch and open-batch parsers use Convert.ToInt32,
			/// which throws on non-numeric text and so ends their parsing loop.
			/// </summary>
			public int gateid;
			public string transactiondate;
			public string transtype;
			public string processor;
			public int siteid;
			public string approved;
			public string cardtype;
			public string cardid;
			public string cardnumber;
			public string amount;
			public string authcode;
			public string cvv2reply;
			public string avsreply;
			public string trackindicator;
			public string requestingip;
			public string firstname;
			public string lastname;
			public string address;
			public string city;
			public string state;
			public string zip;
			public string country;
			public string phone;
			public string email;
			public string clerkname;
			public string clienttransref;

			// Extended Version:
			public string batchno;
			public string voided;
			public string po;
			public string salestax;
			public string salestaxtype;
			public string tip;
			public string giftbalance;
			public string cashback;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public BatchTransaction()
			{
				// Clear sets the two integers to 0 and every string to "".
				Clear();
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				// Both integer fields go back to 0, which is also what the open-auths parser
				// stores when the text cannot be converted.
				gateid = 0;
				transactiondate = "";
				transtype = "";
				processor = "";
				siteid = 0;
				approved = "";
				cardtype = "";
				cardid = "";
				cardnumber = "";
				amount = "";
				authcode = "";
				cvv2reply = "";
				avsreply = "";
				trackindicator = "";
				requestingip = "";
				firstname = "";
				lastname = "";
				address = "";
				city = "";
				state = "";
				zip = "";
				country = "";
				phone = "";
				email = "";
				clerkname = "";
				clienttransref = "";

				// Extended Version:
				batchno = "";
				voided = "";
				po = "";
				salestax = "";
				salestaxtype = "";
				tip = "";
				giftbalance = "";
				cashback = "";
			}
		}

		public class Transaction
		{
			/// <summary>
			/// Auto-properties rather than fields. Both parsers that build a Transaction read the
			/// two integer properties with Utility.XMLExtractI and every other property with
			/// Utility.XMLExtract.
			/// </summary>
			public int gateid { get; set; }
			public string transactiondate { get; set; }
			public string transtype { get; set; }
			public string processor { get; set; }
			public int siteid { get; set; }
			public string approved { get; set; }
			public string cardtype { get; set; }
			public string cardpresent { get; set; }
			public string proc_code { get; set; }
			public string cardid { get; set; }
			public string cardnumber { get; set; }
			public string amount { get; set; }
			public string authcode { get; set; }
			public string cvv2reply { get; set; }
			public string avsreply { get; set; }
			public string checkid { get; set; }
			public string checkno { get; set; }
			public string routeno { get; set; }
			public string accountnumber { get; set; }
			public string trackindicator { get; set; }
			public string voided { get; set; }
			public string requestingip { get; set; }
			public string remoteip { get; set; }
			public string firstname { get; set; }
			public string lastname { get; set; }
			public string address { get; set; }
			public string city { get; set; }
			public string state { get; set; }
			public string zip { get; set; }
			public string country { get; set; }
			public string phone { get; set; }
			public string email { get; set; }
			public string proc_response { get; set; }
			public string clerkname { get; set; }
			public string po { get; set; }
			public string salestax { get; set; }
			public string salestaxtype { get; set; }
			public string tip { get; set; }
			public string clienttransref { get; set; }
			public string giftbalance { get; set; }
			public string cashback { get; set; }
			public string surcharge { get; set; }
			public string checktype { get; set; }
			public string statecode { get; set; }

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public Transaction()
			{
				// The constructor clears, so a Transaction created before any parsing already has
				// "" and 0 everywhere.
				Clear();
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				// Resets all properties. An exception part-way through a parser leaves the
				// properties it did not reach at these values.
				gateid = 0;
				transactiondate = "";
				transtype = "";
				processor = "";
				siteid = 0;
				approved = "";
				cardtype = "";
				cardpresent = "";
				proc_code = "";
				cardid = "";
				cardnumber = "";
				amount = "";
				authcode = "";
				cvv2reply = "";
				avsreply = "";
				checkid = "";
				checkno = "";
				routeno = "";
				accountnumber = "";
				trackindicator = "";
				voided = "";
				requestingip = "";
				remoteip = "";
				firstname = "";
				lastname = "";
				address = "";
				city = "";
				state = "";
				zip = "";
				country = "";
				phone = "";
				email = "";
				proc_response = "";
				clerkname = "";
				po = "";
				salestax = "";
				salestaxtype = "";
				tip = "";
				clienttransref = "";
				giftbalance = "";
				cashback = "";
				surcharge = "";
				checktype = "";
				statecode = "";
			}
		}

		public class GetBatchHistoryRequest
		{
			/// <summary>
			/// Request for GetBatchHistory. The dates are sent as given, with no default or format
			/// check in this class.
			/// </summary>
			public string username;
			public string password;
			public int siteid;
			public string startdate;
			public string enddate;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetBatchHistoryRequest()
			{
				// The parameterless constructor leaves every field empty or 0, so the caller must
				// set the required fields before Serialize.
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetBatchHistoryRequest(
					string Username,
					string Password,
					int SiteId,
					string StartDate,
					string EndDate )
			{
				// Clear runs first and every field is then overwritten from the arguments,
				// including any null that is passed.
				Clear();
				username = Username;
				password = Password;
				siteid = SiteId;
				startdate = StartDate;
				enddate = EndDate;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				startdate = "";
				enddate = "";
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Builds the POST body. username, startdate and enddate go through
				// Utility.required. password and siteid go through Utility.defaulted with defaults
				// "" and "0". Each pair after the first is wrapped in Utility.and. Strings are
				// URL-encoded, and siteid is sent as its decimal text, so 42 becomes "42".
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.defaulted( "siteid", siteid.ToString(), "0" ) ) +
					Utility.and( Utility.required( "startdate", Utility.UrlEncode( startdate ) ) ) +
					Utility.and( Utility.required( "enddate", Utility.UrlEncode( enddate ) ) ) ) );
			}
		}

		public class GetBatchSummaryRequest
		{
			/// <summary>
			/// Same fields and serialization as GetBatchHistoryRequest, but used by
			/// GetBatchSummary.
			/// </summary>
			public string username;
			public string password;
			public int siteid;
			public string startdate;
			public string enddate;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetBatchSummaryRequest()
			{
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetBatchSummaryRequest(
					string Username,
					string Password,
					int SiteId,
					string StartDate,
					string EndDate )
			{
				Clear();
				username = Username;
				password = Password;
				siteid = SiteId;
				startdate = StartDate;
				enddate = EndDate;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				startdate = "";
				enddate = "";
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Produces the same parameter names and order as the batch history request.
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.defaulted( "siteid", siteid.ToString(), "0" ) ) +
					Utility.and( Utility.required( "startdate", Utility.UrlEncode( startdate ) ) ) +
					Utility.and( Utility.required( "enddate", Utility.UrlEncode( enddate ) ) ) ) );
			}
		}

		public class GetDailySummaryRequest
		{
			/// <summary>
			/// Adds three more integer scopes besides siteid. All four integers default to "0" when
			/// serialized.
			/// </summary>
			public string username;
			public string password;
			public int metabankid;
			public int bankid;
			public int clientid;
			public int siteid;
			public string startdate;
			public string enddate;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetDailySummaryRequest()
			{
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetDailySummaryRequest(
					string Username,
					string Password,
					int MetaBankId,
					int BankId,
					int ClientId,
					int SiteId,
					string StartDate,
					string EndDate )
			{
				Clear();
				username = Username;
				password = Password;
				metabankid = MetaBankId;
				bankid = BankId;
				clientid = ClientId;
				siteid = SiteId;
				startdate = StartDate;
				enddate = EndDate;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				metabankid = 0;
				bankid = 0;
				clientid = 0;
				siteid = 0;
				startdate = "";
				enddate = "";
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Each integer passes its decimal text to Utility.defaulted with a default of "0",
				// so a value left at 0 matches the default.
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.defaulted( "metabankid", metabankid.ToString(), "0" ) ) +
					Utility.and( Utility.defaulted( "bankid", bankid.ToString(), "0" ) ) +
					Utility.and( Utility.defaulted( "clientid", clientid.ToString(), "0" ) ) +
					Utility.and( Utility.defaulted( "siteid", siteid.ToString(), "0" ) ) +
					Utility.and( Utility.required( "startdate", Utility.UrlEncode( startdate ) ) ) +
					Utility.and( Utility.required( "enddate", Utility.UrlEncode( enddate ) ) ) ) );
			}
		}

		public class GetTransactionDetailsRequest
		{
			/// <summary>
			/// Identifies one transaction by gateid.
			/// </summary>
			public string username;
			public string password;
			public int gateid;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetTransactionDetailsRequest()
			{
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetTransactionDetailsRequest(
					string Username,
					string Password,
					int GateId )
			{
				Clear();
				username = Username;
				password = Password;
				gateid = GateId;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				gateid = 0;
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// gateid goes through Utility.required rather than Utility.defaulted, so it has no
				// "0" default as siteid does elsewhere. A value left at 0 is handed over as "0".
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.required( "gateid", gateid.ToString() ) ) ) );
			}
		}

		public class SearchTransactionsRequest
		{
			/// <summary>
			/// Search request with many optional filters. It has no convenience constructor, so
			/// callers set the fields directly after construction.
			/// </summary>
			public string username;
			public string password;
			public int clientid;
			public int siteid;
			public string startdate;
			public string enddate;
			public string firstname;
			public string lastname;
			public string city;
			public string state;
			public string zip;
			public string email;
			public string amount;
			public string clienttransref;
			public string transtype;
			public string cardnumber;
			public string cardid;
			public string cardpart;
			public string clerkname;
			public int gateid;
			public string reverseorder;
			public int maxrecords;
			/// <summary>
			/// When true the body sends recordcountonly=true. The reply parser then keeps a
			/// recordcount element if the service returns one, instead of parsing transactions.
			/// </summary>
			public bool recordcountonly;
			public int recurid;
			public string paymenttype;

			//v3.9
			public string approved;
			public string hide_voids;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public SearchTransactionsRequest()
			{
				// The constructor runs Clear, so a new search already covers today's date.
				Clear();
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				clientid = 0;
				siteid = 0;
				// Both dates default to the local current date, formatted as two-digit month, day
				// and year separated by slashes. The invariant culture keeps the separator a
				// literal slash on any machine. The date is taken when Clear runs, not when the
				// request is sent.
				startdate = DateTime.Today.ToString( "MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture );
				enddate = DateTime.Today.ToString( "MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture );
				firstname = "";
				lastname = "";
				city = "";
				state = "";
				zip = "";
				email = "";
				amount = "";
				clienttransref = "";
				transtype = "";
				cardnumber = "";
				cardid = "";
				cardpart = "";
				clerkname = "";
				gateid = 0;
				// reverseorder starts as "1", so the searchxml always carries that value unless
				// the caller changes it.
				reverseorder = "1";
				// maxrecords is sent through Utility.required, so the default 0 is sent as "0".
				// The service decides what that means.
				maxrecords = 0;
				recordcountonly = false;
				recurid = 0;
				paymenttype = "";

				//v3.9
				approved = "";
				hide_voids = "";
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Login, the dates, recordcountonly and maxrecords are top-level form parameters.
				// The filters are packed into one searchxml parameter holding a <search> element,
				// in which clerkname is sent under the tag "server" and clientid goes through
				// Utility.optionalxml. The filter values are not URL-encoded in this method.
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.required( "startdate", Utility.UrlEncode( startdate ) ) ) +
					Utility.and( Utility.required( "enddate", Utility.UrlEncode( enddate ) ) ) +
					Utility.and( Utility.required( "recordcountonly", recordcountonly ? "true" : "false" ) ) +
					Utility.and( Utility.required( "maxrecords", maxrecords.ToString() ) ) +
					Utility.and( Utility.required( "searchxml",
						"<search>" +
						Utility.optionalxml( "clientid", clientid.ToString() ) +
						Utility.xml( "siteid", siteid.ToString(), true ) +
						Utility.xml( "firstname", firstname, true ) +
						Utility.xml( "lastname", lastname, true ) +
						Utility.xml( "city", city, true ) +
						Utility.xml( "state", state, true ) +
						Utility.xml( "zip", zip, true ) +
						Utility.xml( "amount", amount, true ) +
						Utility.xml( "clienttransref", clienttransref, true ) +
						Utility.xml( "transtype", transtype, true ) +
						Utility.xml( "cardnumber", cardnumber, true ) +
						Utility.xml( "cardid", cardid, true ) +
						Utility.xml( "cardpart", cardpart, true ) +
						Utility.xml( "server", clerkname, true ) +
						Utility.xml( "gateid", gateid.ToString(), true ) +
						Utility.xml( "reverseorder", reverseorder, true ) +
						Utility.xml( "recurid", recurid.ToString(), true ) +
						Utility.xml( "paymenttype", paymenttype, true ) +
						Utility.xml( "approved", approved, true ) +
						Utility.xml( "hide_voids", hide_voids, true ) +
						"</search>" ) ) ) );
			}
		}

		public class GetOpenAuthsRequest
		{
			/// <summary>
			/// Request for GetOpenAuths. Unlike the batch requests, its dates default to today.
			/// </summary>
			public string username;
			public string password;
			public int siteid;
			public string startdate;
			public string enddate;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetOpenAuthsRequest()
			{
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetOpenAuthsRequest(
					string Username,
					string Password,
					int SiteId,
					string StartDate,
					string EndDate )
			{
				// Clear first sets today's dates, but the constructor then overwrites them with
				// the arguments, so the defaults only apply when the parameterless constructor is
				// used.
				Clear();
				username = Username;
				password = Password;
				siteid = SiteId;
				startdate = StartDate;
				enddate = EndDate;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				// Same local-date, invariant-culture format as the search request's defaults.
				startdate = DateTime.Today.ToString( "MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture );
				enddate = DateTime.Today.ToString( "MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture );
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Serialized with the same parameter names as the batch history request.
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.defaulted( "siteid", siteid.ToString(), "0" ) ) +
					Utility.and( Utility.required( "startdate", Utility.UrlEncode( startdate ) ) ) +
					Utility.and( Utility.required( "enddate", Utility.UrlEncode( enddate ) ) ) ) );
			}
		}

		public class GetClosedBatchTransactionsRequest
		{
			/// <summary>
			/// Request for GetClosedBatchTransactions, selecting one batch by batchid within a
			/// site.
			/// </summary>
			public string username;
			public string password;
			public int siteid;
			public int batchid;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetClosedBatchTransactionsRequest()
			{
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetClosedBatchTransactionsRequest(
					string Username,
					string Password,
					int SiteId,
					int BatchId )
			{
				Clear();
				username = Username;
				password = Password;
				siteid = SiteId;
				batchid = BatchId;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				batchid = 0;
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Both siteid and batchid are optional with default "0". Only username goes
				// through Utility.required.
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.defaulted( "siteid", siteid.ToString(), "0" ) ) +
					Utility.and( Utility.defaulted( "batchid", batchid.ToString(), "0" ) ) ) );
			}
		}

		public class GetOpenBatchRequest
		{
			/// <summary>
			/// Request for GetOpenBatch, scoped only by site.
			/// </summary>
			public string username;
			public string password;
			public int siteid;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetOpenBatchRequest()
			{
				Clear();
			}

			/// <summary>
			/// Public Method to be used for simplified instantiation.
			/// </summary>
			public GetOpenBatchRequest(
					string Username,
					string Password,
					int SiteId )
			{
				Clear();
				username = Username;
				password = Password;
				siteid = SiteId;
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
			}

			/// <summary>
			/// Returns this structure as a serialized HTTP query string.
			/// </summary>
			public string Serialize()
			{
				// Unlike most requests here, siteid goes through Utility.required rather than
				// Utility.defaulted.
				return ( Utility.parameters(
					Utility.required( "username", Utility.UrlEncode( username ) ) +
					Utility.and( Utility.defaulted( "password", Utility.UrlEncode( password ), "" ) ) +
					Utility.and( Utility.required( "siteid", siteid.ToString() ) ) ) );
			}
		}

		//
		// The following Structure declarations are the replies
		// provided by the methods available in this library. 
		// Each Structure is generally named according to the
		// method it is to be used with by appending the word
		// 'Reply' to the method name.
		//

		public class GetOpenAuthsReply
		{
			/// <summary>
			/// The four status fields come either from the HTTP layer, when the post did not
			/// succeed, or from the body's XML, when it did.
			/// </summary>
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Backing text for OpenBatchReport. Writing this public field directly skips parsing,
			/// so openauths keeps its previous list.
			/// </summary>
			public string _OpenBatchReport;
			/// <summary>
			/// Rebuilt from scratch on every OpenBatchReport assignment, in the order the records
			/// appear in the fragment.
			/// </summary>
			public List<BatchTransaction> openauths;
			/// <summary>
			/// Filled only when debug is on at the time of the query.
			/// </summary>
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetOpenAuthsReply()
			{
				Clear();
			}

			/// <summary>
			/// Assigning this property stores the text and then splits it into one BatchTransaction
			/// per closing BatchTransaction tag.
			/// </summary>
			public string OpenBatchReport
			{
				get
				{
					return _OpenBatchReport;
				}
				set
				{
					_OpenBatchReport = value;
					// Starting a new list means a second assignment replaces the records, rather
					// than adding to them.
					openauths = new List<BatchTransaction>();
					// Any exception ends the parsing silently. The list then holds only the
					// records added before the failure.
					try
					{
						// The search runs on an upper-cased copy, so the closing tag is found in
						// any letter case. Slices are cut from the original copy, so the values
						// keep their case. Indices from one copy are applied to the other, which
						// relies on ToUpper keeping the length.
						string tmpbatchs = ( _OpenBatchReport ?? "" ).ToUpper();
						string tmpbatchsorig = _OpenBatchReport ?? "";
						// A null or empty report gives an empty string here, so the loop does not
						// run and openauths stays empty.
						while ( tmpbatchs.Contains( "</BATCHTRANSACTION>" ) )
						{
							// Takes everything from the current start up to and including the
							// first closing tag, which is 19 characters long. If that tag ends at
							// index 80, the slice is the first 99 characters, including any
							// wrapper text before the first record.
							string batch = tmpbatchsorig.Substring( 0, tmpbatchs.IndexOf( "</BATCHTRANSACTION>" ) + ( "</BATCHTRANSACTION>" ).Length );
							// The same length is removed from both copies, which keeps them
							// aligned for the next search.
							tmpbatchs = tmpbatchs.Remove( 0, batch.Length );
							tmpbatchsorig = tmpbatchsorig.Remove( 0, batch.Length );
							BatchTransaction bt = new BatchTransaction();
							// A missing or non-numeric gateid becomes 0 rather than throwing, so
							// one bad value does not stop the loop.
							bt.gateid = Utility.safe_str_to_int( Utility.XMLExtract( batch, "gateid" ), 0 );
							bt.transactiondate = Utility.XMLExtract( batch, "transactiondate" );
							bt.transtype = Utility.XMLExtract( batch, "transtype" );
							bt.processor = Utility.XMLExtract( batch, "processor" );
							bt.siteid = Utility.safe_str_to_int( Utility.XMLExtract( batch, "siteid" ), 0 );
							bt.batchno = Utility.XMLExtract( batch, "batchno" );
							bt.approved = Utility.XMLExtract( batch, "approved" );
							bt.cardtype = Utility.XMLExtract( batch, "cardtype" );
							bt.cardid = Utility.XMLExtract( batch, "cardid" );
							bt.cardnumber = Utility.XMLExtract( batch, "cardnumber" );
							bt.amount = Utility.XMLExtract( batch, "amount" );
							bt.authcode = Utility.XMLExtract( batch, "authcode" );
							bt.cvv2reply = Utility.XMLExtract( batch, "cvv2reply" );
							bt.avsreply = Utility.XMLExtract( batch, "avsreply" );
							bt.trackindicator = Utility.XMLExtract( batch, "trackindicator" );
							bt.voided = Utility.XMLExtract( batch, "voided" );
							bt.requestingip = Utility.XMLExtract( batch, "requestingip" );
							bt.firstname = Utility.XMLExtract( batch, "firstname" );
							bt.lastname = Utility.XMLExtract( batch, "lastname" );
							bt.address = Utility.XMLExtract( batch, "address" );
							bt.city = Utility.XMLExtract( batch, "city" );
							bt.state = Utility.XMLExtract( batch, "state" );
							bt.zip = Utility.XMLExtract( batch, "zip" );
							bt.country = Utility.XMLExtract( batch, "country" );
							bt.phone = Utility.XMLExtract( batch, "phone" );
							bt.email = Utility.XMLExtract( batch, "email" );
							bt.clerkname = Utility.XMLExtract( batch, "clerkname" );
							bt.po = Utility.XMLExtract( batch, "po" );
							bt.salestax = Utility.XMLExtract( batch, "salestax" );
							bt.salestaxtype = Utility.XMLExtract( batch, "salestaxtype" );
							bt.tip = Utility.XMLExtract( batch, "tip" );
							bt.clienttransref = Utility.XMLExtract( batch, "clienttransref" );
							bt.giftbalance = Utility.XMLExtract( batch, "giftbalance" );
							bt.cashback = Utility.XMLExtract( batch, "cashback" );
							// XMLExtract searches only the current slice, so each record's fields
							// come from its own element.
							openauths.Add( bt );
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				// Resets the text and the list together without running the parser.
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				_OpenBatchReport = "";
				openauths = new List<BatchTransaction>();
				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Reply for SearchTransactions. It holds either a record count alone or a parsed list of
		/// Transaction objects.
		/// </summary>
		public class SearchTransactionsReply
		{
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Backing text for Transactions. Assigning it directly bypasses the parser.
			/// </summary>
			public string _Transactions;
			public List<Transaction> transactions;
			public string senddata;
			public string recvdata;
			/// <summary>
			/// Set by the query from the body, then set again by the Transactions setter.
			/// </summary>
			public string recordcount { get; set; }

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public SearchTransactionsReply()
			{
				Clear();
			}

			/// <summary>
			/// Assigning this property decides between count-only and full parsing.
			/// </summary>
			public string Transactions
			{
				get
				{
					return _Transactions;
				}
				set
				{
					_Transactions = value;
					// A fresh list on each assignment, so a count-only reply always leaves
					// transactions empty.
					transactions = new List<Transaction>();
					try
					{
						// If the fragment carries its own recordcount element, as a count-only
						// search is expected to, that value is kept and no records are parsed.
						recordcount = Utility.XMLExtract( _Transactions, "recordcount" );
						if ( string.IsNullOrWhiteSpace( recordcount ) )
						{
							string tmptrans = ( _Transactions ?? "" ).ToUpper();
							string tmptransorig = _Transactions ?? "";
							// Each closing Transaction tag ends one record. A tag such as
							// </TRANSACTIONS> does not match, because the ">" must follow
							// directly.
							while ( tmptrans.Contains( "</TRANSACTION>" ) )
							{
								// Slicing from the original text keeps the letter case of the
								// values while the uppercase copy drives the search, as in the
								// open-auths parser.
								string trans = tmptransorig.Substring( 0, tmptrans.IndexOf( "</TRANSACTION>" ) + ( "</TRANSACTION>" ).Length );
								tmptrans = tmptrans.Remove( 0, trans.Length );
								tmptransorig = tmptransorig.Remove( 0, trans.Length );
								Transaction t = new Transaction();
								// The integer properties use XMLExtractI. How it treats missing
								// text depends on Utility.
								t.gateid = Utility.XMLExtractI( trans, "gateid" );
								t.transactiondate = Utility.XMLExtract( trans, "transactiondate" );
								t.transtype = Utility.XMLExtract( trans, "transtype" );
								t.processor = Utility.XMLExtract( trans, "processor" );
								t.siteid = Utility.XMLExtractI( trans, "siteid" );
								t.approved = Utility.XMLExtract( trans, "approved" );
								t.cardtype = Utility.XMLExtract( trans, "cardtype" );
								t.cardpresent = Utility.XMLExtract( trans, "cardpresent" );
								t.proc_code = Utility.XMLExtract( trans, "proc_code" );
								t.cardid = Utility.XMLExtract( trans, "cardid" );
								t.cardnumber = Utility.XMLExtract( trans, "cardnumber" );
								t.amount = Utility.XMLExtract( trans, "amount" );
								t.authcode = Utility.XMLExtract( trans, "authcode" );
								t.cvv2reply = Utility.XMLExtract( trans, "cvv2reply" );
								t.avsreply = Utility.XMLExtract( trans, "avsreply" );
								t.checkid = Utility.XMLExtract( trans, "checkid" );
								t.checkno = Utility.XMLExtract( trans, "checkno" );
								t.routeno = Utility.XMLExtract( trans, "routeno" );
								t.accountnumber = Utility.XMLExtract( trans, "accountnumber" );
								t.trackindicator = Utility.XMLExtract( trans, "trackindicator" );
								t.voided = Utility.XMLExtract( trans, "voided" );
								t.requestingip = Utility.XMLExtract( trans, "requestingip" );
								t.remoteip = Utility.XMLExtract( trans, "remoteip" );
								t.firstname = Utility.XMLExtract( trans, "firstname" );
								t.lastname = Utility.XMLExtract( trans, "lastname" );
								t.address = Utility.XMLExtract( trans, "address" );
								t.city = Utility.XMLExtract( trans, "city" );
								t.state = Utility.XMLExtract( trans, "state" );
								t.zip = Utility.XMLExtract( trans, "zip" );
								t.country = Utility.XMLExtract( trans, "country" );
								t.phone = Utility.XMLExtract( trans, "phone" );
								t.email = Utility.XMLExtract( trans, "email" );
								t.proc_response = Utility.XMLExtract( trans, "proc_response" );
								t.clerkname = Utility.XMLExtract( trans, "clerkname" );
								t.po = Utility.XMLExtract( trans, "po" );
								t.salestax = Utility.XMLExtract( trans, "salestax" );
								t.salestaxtype = Utility.XMLExtract( trans, "salestaxtype" );
								t.tip = Utility.XMLExtract( trans, "tip" );
								t.clienttransref = Utility.XMLExtract( trans, "clienttransref" );
								t.giftbalance = Utility.XMLExtract( trans, "giftbalance" );
								t.cashback = Utility.XMLExtract( trans, "cashback" );
								t.surcharge = Utility.XMLExtract( trans, "surcharge" );
								t.checktype = Utility.XMLExtract( trans, "checktype" );
								t.statecode = Utility.XMLExtract( trans, "statecode" );
								transactions.Add( t );
							}
							// When parsing ran, recordcount becomes the number of records built:
							// three closing tags give "3". If an exception stops the loop, this
							// line is skipped.
							recordcount = transactions.Count.ToString();
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				_Transactions = "";
				transactions = new List<Transaction>();
				senddata = "";
				recvdata = "";
				recordcount = "";
			}
		}

		/// <summary>
		/// Reply for GetTransactionDetails, carrying a single parsed Transaction.
		/// </summary>
		public class GetTransactionDetailsReply
		{
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Backing text for the Transaction property. Writing it directly leaves transaction
			/// unchanged.
			/// </summary>
			public string _Transaction;
			public Transaction transaction;
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetTransactionDetailsReply()
			{
				Clear();
			}

			/// <summary>
			/// Assigning this property parses the whole fragment into one Transaction object. The
			/// fragment is not split into records.
			/// </summary>
			public string Transaction
			{
				get
				{
					return _Transaction;
				}
				set
				{
					_Transaction = value;
					// The name is qualified with Reports because inside this class the bare name
					// Transaction refers to this property, not the nested type.
					transaction = new Reports.Transaction();
					// An exception stops extraction part-way. The properties already assigned keep
					// their values, and the rest stay at their cleared defaults.
					try
					{
						// gateid and siteid come through XMLExtractI, and every other property
						// through XMLExtract on the same fragment.
						transaction.gateid = Utility.XMLExtractI( _Transaction, "gateid" );
						transaction.transactiondate = Utility.XMLExtract( _Transaction, "transactiondate" );
						transaction.transtype = Utility.XMLExtract( _Transaction, "transtype" );
						transaction.processor = Utility.XMLExtract( _Transaction, "processor" );
						transaction.siteid = Utility.XMLExtractI( _Transaction, "siteid" );
						transaction.approved = Utility.XMLExtract( _Transaction, "approved" );
						transaction.cardtype = Utility.XMLExtract( _Transaction, "cardtype" );
						transaction.cardpresent = Utility.XMLExtract( _Transaction, "cardpresent" );
						transaction.proc_code = Utility.XMLExtract( _Transaction, "proc_code" );
						transaction.cardid = Utility.XMLExtract( _Transaction, "cardid" );
						transaction.cardnumber = Utility.XMLExtract( _Transaction, "cardnumber" );
						transaction.amount = Utility.XMLExtract( _Transaction, "amount" );
						transaction.authcode = Utility.XMLExtract( _Transaction, "authcode" );
						transaction.cvv2reply = Utility.XMLExtract( _Transaction, "cvv2reply" );
						transaction.avsreply = Utility.XMLExtract( _Transaction, "avsreply" );
						transaction.checkid = Utility.XMLExtract( _Transaction, "checkid" );
						transaction.checkno = Utility.XMLExtract( _Transaction, "checkno" );
						transaction.routeno = Utility.XMLExtract( _Transaction, "routeno" );
						transaction.accountnumber = Utility.XMLExtract( _Transaction, "accountnumber" );
						transaction.trackindicator = Utility.XMLExtract( _Transaction, "trackindicator" );
						transaction.voided = Utility.XMLExtract( _Transaction, "voided" );
						transaction.requestingip = Utility.XMLExtract( _Transaction, "requestingip" );
						transaction.remoteip = Utility.XMLExtract( _Transaction, "remoteip" );
						transaction.firstname = Utility.XMLExtract( _Transaction, "firstname" );
						transaction.lastname = Utility.XMLExtract( _Transaction, "lastname" );
						transaction.address = Utility.XMLExtract( _Transaction, "address" );
						transaction.city = Utility.XMLExtract( _Transaction, "city" );
						transaction.state = Utility.XMLExtract( _Transaction, "state" );
						transaction.zip = Utility.XMLExtract( _Transaction, "zip" );
						transaction.country = Utility.XMLExtract( _Transaction, "country" );
						transaction.phone = Utility.XMLExtract( _Transaction, "phone" );
						transaction.email = Utility.XMLExtract( _Transaction, "email" );
						transaction.proc_response = Utility.XMLExtract( _Transaction, "proc_response" );
						transaction.clerkname = Utility.XMLExtract( _Transaction, "clerkname" );
						transaction.po = Utility.XMLExtract( _Transaction, "po" );
						transaction.salestax = Utility.XMLExtract( _Transaction, "salestax" );
						transaction.salestaxtype = Utility.XMLExtract( _Transaction, "salestaxtype" );
						transaction.tip = Utility.XMLExtract( _Transaction, "tip" );
						transaction.clienttransref = Utility.XMLExtract( _Transaction, "clienttransref" );
						transaction.giftbalance = Utility.XMLExtract( _Transaction, "giftbalance" );
						transaction.cashback = Utility.XMLExtract( _Transaction, "cashback" );
						transaction.surcharge = Utility.XMLExtract( _Transaction, "surcharge" );
						transaction.checktype = Utility.XMLExtract( _Transaction, "checktype" );
						transaction.statecode = Utility.XMLExtract( _Transaction, "statecode" );
					}
					catch { }
				}
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				// Clear resets the text and a new empty Transaction, so transaction is never null
				// after construction.
				_Transaction = "";
				transaction = new Reports.Transaction();
				senddata = "";
				recvdata = "";
			}
		}

		public class GetDailySummaryReply
		{
			/// <summary>
			/// Flat daily totals copied one by one from the body. This class has no parsing setter.
			/// </summary>
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Totals and per-type net amounts are stored exactly as the service formatted them.
			/// </summary>
			public string totaltransactions;
			public string salesamount;
			public string creditamount;
			public string netamount;
			public string netvisa;
			public string netmastercard;
			public string netamex;
			public string netdiscover;
			public string netdiners;
			public string netjcb;
			public string netpindebit;
			public string netpaperchecks;
			public string netelectronicchecks;
			public string netgiftcards;
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetDailySummaryReply()
			{
				// Every field starts as "", so an unsuccessful query leaves the totals empty
				// rather than null.
				Clear();
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				totaltransactions = "";
				salesamount = "";
				creditamount = "";
				netamount = "";
				netvisa = "";
				netmastercard = "";
				netamex = "";
				netdiscover = "";
				netdiners = "";
				netjcb = "";
				netpindebit = "";
				netpaperchecks = "";
				netelectronicchecks = "";
				netgiftcards = "";
				senddata = "";
				recvdata = "";
			}
		}

		public class GetBatchSummaryReply
		{
			/// <summary>
			/// Reply for GetBatchSummary. Its batches field stays raw XML text, unlike
			/// GetBatchHistoryReply.
			/// </summary>
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			public string batches;
			public string recordcount;
			public string amount;
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetBatchSummaryReply()
			{
				// The constructor clears, so every field reads "" until the query fills it.
				Clear();
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				batches = "";
				recordcount = "";
				amount = "";
				senddata = "";
				recvdata = "";
			}
		}

		public class GetBatchHistoryReply
		{
			/// <summary>
			/// Reply for GetBatchHistory. Its Batches setter turns the text into BatchRecord
			/// objects.
			/// </summary>
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Backing text for Batches. Assigning it directly skips building the batches list.
			/// </summary>
			public string _Batches;
			/// <summary>
			/// Rebuilt on each Batches assignment, in document order.
			/// </summary>
			public List<Reports.BatchRecord> batches;
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetBatchHistoryReply()
			{
				Clear();
			}

			/// <summary>
			/// Each closing BatchRecord tag, found in any letter case, ends one record.
			/// </summary>
			public string Batches
			{
				get
				{
					return _Batches;
				}
				set
				{
					_Batches = value;
					// A new list per assignment. A null value yields an empty list, because the
					// parse below treats null as "".
					batches = new List<Reports.BatchRecord>();
					// Any exception ends parsing silently, keeping the records added so far.
					try
					{
						string tmpbatches = ( _Batches ?? "" ).ToUpper();
						string tmpbatchesorig = _Batches ?? "";
						// Same upper-case search and original-case slicing as the other record
						// parsers. The closing tag here is 14 characters long.
						while ( tmpbatches.Contains( "</BATCHRECORD>" ) )
						{
							string batch = tmpbatchesorig.Substring( 0, tmpbatches.IndexOf( "</BATCHRECORD>" ) + ( "</BATCHRECORD>" ).Length );
							tmpbatches = tmpbatches.Remove( 0, batch.Length );
							tmpbatchesorig = tmpbatchesorig.Remove( 0, batch.Length );
							Reports.BatchRecord br = new Reports.BatchRecord();
							// Tags are passed in mixed case ("ID", "BatchDate" and so on), unlike
							// the lowercase names used by the other parsers. The sales and refund
							// fields of BatchRecord are not read here.
							br.id = Utility.XMLExtract( batch, "ID" );
							br.batchdate = Utility.XMLExtract( batch, "BatchDate" );
							br.merchantid = Utility.XMLExtract( batch, "MerchantID" );
							br.batchnumber = Utility.XMLExtract( batch, "BatchNumber" );
							br.recordcount = Utility.XMLExtract( batch, "RecordCount" );
							br.amount = Utility.XMLExtract( batch, "Amount" );
							br.responsecode = Utility.XMLExtract( batch, "ResponseCode" );
							br.responsetext = Utility.XMLExtract( batch, "ResponseText" );
							br.errorcodes = Utility.XMLExtract( batch, "ErrorCodes" );
							br.errordata = Utility.XMLExtract( batch, "ErrorData" );
							batches.Add( br );
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				_Batches = "";
				batches = new List<BatchRecord>();
				senddata = "";
				recvdata = "";
			}
		}

		public class GetClosedBatchTransactionsReply
		{
			/// <summary>
			/// Reply for GetClosedBatchTransactions, filled from the "closebatchreport" element.
			/// </summary>
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Backing text for Batches. Writing it directly skips the parser.
			/// </summary>
			public string _Batches;
			public List<Reports.BatchTransaction> batches;
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetClosedBatchTransactionsReply()
			{
				Clear();
			}

			/// <summary>
			/// Splits the text into BatchTransaction records on each closing BatchTransaction tag.
			/// </summary>
			public string Batches
			{
				get
				{
					return _Batches;
				}
				set
				{
					_Batches = value;
					// Replaced on every assignment, so records from an earlier report are not
					// kept.
					batches = new List<Reports.BatchTransaction>();
					// The catch also absorbs conversion errors from the integer fields, which end
					// the loop at the record where they happen.
					try
					{
						string tmpbatches = ( _Batches ?? "" ).ToUpper();
						string tmpbatchesorig = _Batches ?? "";
						while ( tmpbatches.Contains( "</BATCHTRANSACTION>" ) )
						{
							string batch = tmpbatchesorig.Substring( 0, tmpbatches.IndexOf( "</BATCHTRANSACTION>" ) + ( "</BATCHTRANSACTION>" ).Length );
							tmpbatches = tmpbatches.Remove( 0, batch.Length );
							tmpbatchesorig = tmpbatchesorig.Remove( 0, batch.Length );
							Reports.BatchTransaction bt = new Reports.BatchTransaction();
							// Convert.ToInt32 gives 0 for a null string but throws on empty or
							// non-numeric text, so a record without a numeric gateid or siteid
							// stops parsing of that record and all later ones.
							bt.gateid = Convert.ToInt32( Utility.XMLExtract( batch, "gateid" ) );
							bt.transactiondate = Utility.XMLExtract( batch, "transactiondate" );
							bt.transtype = Utility.XMLExtract( batch, "transtype" );
							bt.processor = Utility.XMLExtract( batch, "processor" );
							bt.siteid = Convert.ToInt32( Utility.XMLExtract( batch, "siteid" ) );
							bt.batchno = Utility.XMLExtract( batch, "batchno" );
							bt.approved = Utility.XMLExtract( batch, "approved" );
							bt.cardtype = Utility.XMLExtract( batch, "cardtype" );
							bt.cardid = Utility.XMLExtract( batch, "cardid" );
							bt.cardnumber = Utility.XMLExtract( batch, "cardnumber" );
							bt.amount = Utility.XMLExtract( batch, "amount" );
							bt.authcode = Utility.XMLExtract( batch, "authcode" );
							bt.cvv2reply = Utility.XMLExtract( batch, "cvv2reply" );
							bt.avsreply = Utility.XMLExtract( batch, "avsreply" );
							bt.trackindicator = Utility.XMLExtract( batch, "trackindicator" );
							bt.voided = Utility.XMLExtract( batch, "voided" );
							bt.requestingip = Utility.XMLExtract( batch, "requestingip" );
							bt.firstname = Utility.XMLExtract( batch, "firstname" );
							bt.lastname = Utility.XMLExtract( batch, "lastname" );
							bt.address = Utility.XMLExtract( batch, "address" );
							bt.city = Utility.XMLExtract( batch, "city" );
							bt.state = Utility.XMLExtract( batch, "state" );
							bt.zip = Utility.XMLExtract( batch, "zip" );
							bt.country = Utility.XMLExtract( batch, "country" );
							bt.phone = Utility.XMLExtract( batch, "phone" );
							bt.email = Utility.XMLExtract( batch, "email" );
							bt.clerkname = Utility.XMLExtract( batch, "clerkname" );
							bt.po = Utility.XMLExtract( batch, "po" );
							bt.salestax = Utility.XMLExtract( batch, "salestax" );
							bt.salestaxtype = Utility.XMLExtract( batch, "salestaxtype" );
							bt.tip = Utility.XMLExtract( batch, "tip" );
							bt.clienttransref = Utility.XMLExtract( batch, "clienttransref" );
							bt.giftbalance = Utility.XMLExtract( batch, "giftbalance" );
							bt.cashback = Utility.XMLExtract( batch, "cashback" );
							// Records are added only after every field is read, so a failing
							// record is never half-added.
							batches.Add( bt );
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				_Batches = "";
				batches = new List<BatchTransaction>();
				senddata = "";
				recvdata = "";
			}
		}

		public class GetOpenBatchReply
		{
			/// <summary>
			/// Reply for GetOpenBatch, filled from the "openbatchreport" element.
			/// </summary>
			public string response;
			public string responsecode;
			public string description;
			public string responseurl;
			/// <summary>
			/// Backing text for OpenBatchReport. A direct write leaves openbatchs as it was.
			/// </summary>
			public string _OpenBatchReport;
			public List<BatchTransaction> openbatchs;
			public string senddata;
			public string recvdata;

			/// <summary>
			/// Public Needed for Serialization.
			/// </summary>
			public GetOpenBatchReply()
			{
				Clear();
			}

			/// <summary>
			/// Splits the report into BatchTransaction records, as GetClosedBatchTransactionsReply
			/// does.
			/// </summary>
			public string OpenBatchReport
			{
				get
				{
					return _OpenBatchReport;
				}
				set
				{
					_OpenBatchReport = value;
					// A new list per assignment, so only the latest report's records remain.
					openbatchs = new List<BatchTransaction>();
					// Exceptions, including failed integer conversions, end parsing silently with
					// the records found so far.
					try
					{
						string tmpbatchs = ( _OpenBatchReport ?? "" ).ToUpper();
						string tmpbatchsorig = _OpenBatchReport ?? "";
						while ( tmpbatchs.Contains( "</BATCHTRANSACTION>" ) )
						{
							string batch = tmpbatchsorig.Substring( 0, tmpbatchs.IndexOf( "</BATCHTRANSACTION>" ) + ( "</BATCHTRANSACTION>" ).Length );
							tmpbatchs = tmpbatchs.Remove( 0, batch.Length );
							tmpbatchsorig = tmpbatchsorig.Remove( 0, batch.Length );
							BatchTransaction bt = new BatchTransaction();
							// Same Convert.ToInt32 behaviour as the closed-batch parser: empty or
							// non-numeric text throws and ends the loop.
							bt.gateid = Convert.ToInt32( Utility.XMLExtract( batch, "gateid" ) );
							bt.transactiondate = Utility.XMLExtract( batch, "transactiondate" );
							bt.transtype = Utility.XMLExtract( batch, "transtype" );
							bt.processor = Utility.XMLExtract( batch, "processor" );
							bt.siteid = Convert.ToInt32( Utility.XMLExtract( batch, "siteid" ) );
							bt.batchno = Utility.XMLExtract( batch, "batchno" );
							bt.approved = Utility.XMLExtract( batch, "approved" );
							bt.cardtype = Utility.XMLExtract( batch, "cardtype" );
							bt.cardid = Utility.XMLExtract( batch, "cardid" );
							bt.cardnumber = Utility.XMLExtract( batch, "cardnumber" );
							bt.amount = Utility.XMLExtract( batch, "amount" );
							bt.authcode = Utility.XMLExtract( batch, "authcode" );
							bt.cvv2reply = Utility.XMLExtract( batch, "cvv2reply" );
							bt.avsreply = Utility.XMLExtract( batch, "avsreply" );
							bt.trackindicator = Utility.XMLExtract( batch, "trackindicator" );
							bt.voided = Utility.XMLExtract( batch, "voided" );
							bt.requestingip = Utility.XMLExtract( batch, "requestingip" );
							bt.firstname = Utility.XMLExtract( batch, "firstname" );
							bt.lastname = Utility.XMLExtract( batch, "lastname" );
							bt.address = Utility.XMLExtract( batch, "address" );
							bt.city = Utility.XMLExtract( batch, "city" );
							bt.state = Utility.XMLExtract( batch, "state" );
							bt.zip = Utility.XMLExtract( batch, "zip" );
							bt.country = Utility.XMLExtract( batch, "country" );
							bt.phone = Utility.XMLExtract( batch, "phone" );
							bt.email = Utility.XMLExtract( batch, "email" );
							// clerkname is read from a "Clerk" element here, while the other
							// BatchTransaction parsers read "clerkname".
							bt.clerkname = Utility.XMLExtract( batch, "Clerk" );
							bt.po = Utility.XMLExtract( batch, "po" );
							bt.salestax = Utility.XMLExtract( batch, "salestax" );
							bt.salestaxtype = Utility.XMLExtract( batch, "salestaxtype" );
							bt.tip = Utility.XMLExtract( batch, "tip" );
							bt.clienttransref = Utility.XMLExtract( batch, "clienttransref" );
							// giftbalance and cashback are not read by this parser, so they stay
							// "" in every record it builds.
							openbatchs.Add( bt );
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// Return the structure to its' null state.
			/// </summary>
			public void Clear()
			{
				// Resets the text and the list together without running the parser.
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				_OpenBatchReport = "";
				openbatchs = new List<BatchTransaction>();
				senddata = "";
				recvdata = "";
			}
		}

	}
}
