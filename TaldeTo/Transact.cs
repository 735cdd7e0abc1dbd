/*
 * Wraps four gateway calls: card transactions, batch close, transaction completion and surcharge
 * lookup. Each call follows the same path: a request object serializes itself into a posted body,
 * Utility.HttpPost sends it to a path appended to transURL, and the reply's fields are filled from
 * the transport result or from tags pulled out of the returned XML. Connection settings (transURL,
 * statsURL, debug) are not stored here but read and written through a TaldeTo parent object, which
 * is created on first use if none was supplied. Proxy and UsePreconfigProxy are passed unchanged
 * to every post. In debug mode the raw sent and received text is copied into each reply.
 */
using System;
using System.Net;
using System.Web;
using System.Collections.Generic;

namespace TaldeTo
{
    /// <summary>
    /// Client object for the gateway: holds the parent that carries the URLs and debug flag, the
    /// proxy settings, and one method per remote operation. The nested request and reply classes
    /// below define what each operation sends and returns.
    /// </summary>
    public class Transact
    {
        /// <summary>
        /// Base address for all four operations; each method appends its own endpoint path to this
        /// value, so it should not end with a slash if the paths are to join cleanly.
        /// </summary>
        public string transURL
        {
            // Reading the value creates a parent when none exists, so even a getter call leaves
            // Parent non-null afterwards.
            get
            {
                if (Parent == null)
                {
                    Parent = new TaldeTo();
                }
                return Parent.transURL;
            }
            // The value is stored on Parent, not on this object, so every Transact that shares the
            // same parent sees the change.
            set
            {
                if (Parent == null)
                {
                    Parent = new TaldeTo();
                }
                Parent.transURL = value;
            }
        }
        /// <summary>
        /// Kept on Parent in the same lazy way as transURL; none of the four operation methods here
        /// reads it.
        /// </summary>
        public string statsURL
        {
            get
            {
                if (Parent == null)
                {
                    Parent = new TaldeTo();
                }
                return Parent.statsURL;
            }
            set
            {
                if (Parent == null)
                {
                    Parent = new TaldeTo();
                }
                Parent.statsURL = value;
            }
        }
        /// <summary>
        /// Controls whether replies carry the raw senddata and recvdata; like the URLs it lives on
        /// Parent, so toggling it on a shared parent affects every Transact using that parent.
        /// </summary>
        public bool debug
        {
            get
            {
                if (Parent == null)
                {
                    Parent = new TaldeTo();
                }
                return Parent.debug;
            }
            set
            {
                if (Parent == null)
                {
                    Parent = new TaldeTo();
                }
                Parent.debug = value;
            }
        }
        /// <summary>
        /// Holds the URL and debug settings; left null by most constructors and filled lazily by
        /// the property accessors above.
        /// </summary>
        public TaldeTo Parent = null;
        /// <summary>
        /// Passed to every Utility.HttpPost call together with UsePreconfigProxy; null by default.
        /// </summary>
        public IWebProxy Proxy = null;
        public bool UsePreconfigProxy = false;

        /// <summary>
        /// Leaves Parent null; the first access to transURL, statsURL or debug creates it.
        /// </summary>
        public Transact()
        {
        }

        /// <summary>
        /// Setting debug goes through the property, so this constructor creates a new parent
        /// immediately.
        /// </summary>
        public Transact(bool Debug)
        {
            debug = Debug;
        }

        /// <summary>
        /// Both assignments go through the properties, so the first one creates the parent and the
        /// second reuses it.
        /// </summary>
        public Transact(string transurl, string statsurl)
        {
            transURL = transurl;
            statsURL = statsurl;
        }

        /// <summary>
        /// Same as the two-URL constructor, with the debug flag stored on the same newly created
        /// parent.
        /// </summary>
        public Transact(string transurl, string statsurl, bool Debug)
        {
            transURL = transurl;
            statsURL = statsurl;
            debug = Debug;
        }

        /// <summary>
        /// Shares the given parent, so its URLs and debug flag are used directly; passing null
        /// falls back to lazy creation on first property access.
        /// </summary>
        public Transact(TaldeTo parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// Sends one transaction and maps the reply. If the transport reports ERROR and the body
        /// carries no gateid, only approved is set, to "E", alongside the copied transport fields;
        /// otherwise the reply tags are extracted from the body. Default timeout is 90; 0 is
        /// replaced by 60.
        /// </summary>
        public ProcessTransactionReply ProcessTransaction(ProcessTransactionRequest request, int timeout = 90)
        {
            ProcessTransactionReply ret = new ProcessTransactionReply();
            // The endpoint path is appended to whatever transURL holds, read through Parent.
            string url = transURL + "/wswebservices/transact.asmx/ProcessTransaction";
            // Serialization runs before the post, so a request with a null industry_specifics
            // dictionary throws here rather than during the network call.
            string sendstring = request.Serialize();
            // A zero timeout is treated as "unset" and becomes 60; any other value, including
            // negative ones, is passed through unchanged.
            if (timeout == 0)
            {
                timeout = 60;
            }
            HttpPostReply httpreply = Utility.HttpPost(url, sendstring, timeout, Proxy, UsePreconfigProxy);
            // Without debug, senddata and recvdata keep the empty strings set by the reply's
            // constructor; parsing below still reads httpreply.recvdata directly, so debug does
            // not affect the extracted fields.
            if (debug)
            {
                ret.senddata = httpreply.senddata;
                ret.recvdata = httpreply.recvdata;
            }

            // The transport-level status is copied on every path, including the approved = "E"
            // branch, so callers can always read response and description.
            ret.response = httpreply.response;
            ret.responsecode = httpreply.responsecode;
            ret.description = httpreply.description;
            ret.responseurl = httpreply.responseurl;
            // Both conditions are needed for the short-circuit: " error " matches after Trim and
            // ToUpper, but an ERROR response whose body still contains a gateid falls through to
            // full parsing so that the gateway's own result is kept.
            if (httpreply.response.Trim().ToUpper() == "ERROR" && Utility.XMLExtract(httpreply.recvdata, "gateid") == "")
            {
                ret.approved = "E";
            }
            else
            {
                // Each field is looked up by tag name in the received body; with the rest of this
                // method it keeps the empty-string defaults from Clear wherever Utility.XMLExtract
                // returns empty for a tag.
                string recvdata = httpreply.recvdata;
                ret.authcode = Utility.XMLExtract(recvdata, "authcode");
                ret.approved = Utility.XMLExtract(recvdata, "approved");
                ret.cvv2reply = Utility.XMLExtract(recvdata, "cvv2reply");
                ret.avsreply = Utility.XMLExtract(recvdata, "avsreply");
                ret.gateid = Utility.XMLExtract(recvdata, "gateid");
                ret.bankid = Utility.XMLExtract(recvdata, "bankid");
                ret.corporatecardindicator = Utility.XMLExtract(recvdata, "corporatecardindicator");
                ret.invoiceno = Utility.XMLExtract(recvdata, "invoiceno");
                ret.firstname = Utility.XMLExtract(recvdata, "firstname");
                ret.lastname = Utility.XMLExtract(recvdata, "lastname");
                ret.cardtype = Utility.XMLExtract(recvdata, "cardtype");
                ret.last4 = Utility.XMLExtract(recvdata, "last4");
                ret.expmonth = Utility.XMLExtract(recvdata, "expmonth");
                ret.expyear = Utility.XMLExtract(recvdata, "expyear");
                ret.processor_token = Utility.XMLExtract(recvdata, "processor_token");
                ret.approvedhsaamt = Utility.XMLExtract(recvdata, "approvedhsaamt");
                ret.approvedamt = Utility.XMLExtract(recvdata, "approvedamt");
                ret.bal = Utility.XMLExtract(recvdata, "bal");
                // The balance may come under either of two tag names; "bal" is tried first, and
                // "balance" is used only when the first result is null, empty or whitespace.
                if (String.IsNullOrWhiteSpace(ret.bal))
                {
                    ret.bal = Utility.XMLExtract(recvdata, "balance");
                }
                ret.emvreplytags = Utility.XMLExtract(recvdata, "emvreplytags");
                ret.returncheckservicecharge = Utility.XMLExtract(recvdata, "returncheckservicecharge");
                // Tip and cashback are copied from the request, not read from the reply, so they
                // echo what was sent even if the gateway adjusted them.
                ret.tip = request.gratuity;
                ret.cashback = request.cashback;

                // ECCresponse is extracted as a block and each listed tag is then searched inside
                // that block only; the values land in additionalfields under upper-cased keys, for
                // example "message1" becomes "MESSAGE1".
                string ecc = Utility.XMLExtract(recvdata, "ECCresponse");
                // When the block is missing or blank, additionalfields stays empty.
                if (!String.IsNullOrWhiteSpace(ecc))
                {
                    ret.AddAdditionalField(ecc, "financialinstitution");
                    ret.AddAdditionalField(ecc, "referencenumber");
                    ret.AddAdditionalField(ecc, "addlreceiptinfo");
                    ret.AddAdditionalField(ecc, "transactiondatetime");
                    ret.AddAdditionalField(ecc, "lanenumber");
                    ret.AddAdditionalField(ecc, "message1");
                    ret.AddAdditionalField(ecc, "message2");
                    ret.AddAdditionalField(ecc, "message3");
                    ret.AddAdditionalField(ecc, "printreceipt");
                    ret.AddAdditionalField(ecc, "returncheckservicecharge");
                    ret.AddAdditionalField(ecc, "authorizationcode");
                    ret.AddAdditionalField(ecc, "responsecode");
                    ret.AddAdditionalField(ecc, "thirdpartyref");
                }
            }

            return ret;
        }

        /// <summary>
        /// Closes a batch. Default timeout is 600; 0 becomes 60. On a transport response other than
        /// SUCCESS the transport fields are returned as-is; on SUCCESS the same four status fields
        /// are instead read from tags in the body, plus datablock.
        /// </summary>
        public CloseBatchReply CloseBatch(CloseBatchRequest request, int timeout = 600)
        {
            CloseBatchReply ret = new CloseBatchReply();
            string url = transURL + "/wswebservices/transact.asmx/CloseBatch";
            string sendstring = request.Serialize();
            if (timeout == 0)
            {
                timeout = 60;
            }
            HttpPostReply httpreply = Utility.HttpPost(url, sendstring, timeout, Proxy, UsePreconfigProxy);
            if (debug)
            {
                ret.senddata = httpreply.senddata;
                ret.recvdata = httpreply.recvdata;
            }
            // Compared after Trim and ToUpper, so " success " also counts as success.
            if (httpreply.response.Trim().ToUpper() != "SUCCESS")
            {
                ret.response = httpreply.response;
                ret.responsecode = httpreply.responsecode;
                ret.description = httpreply.description;
                ret.responseurl = httpreply.responseurl;
                // The early return leaves datablock as the empty string set by the reply's
                // constructor.
                return ret;
            }
            // On this path the status fields come from the body's own tags, so a body without them
            // yields empty strings even though the transport reported SUCCESS.
            string recvdata = httpreply.recvdata;
            ret.response = Utility.XMLExtract(recvdata, "response");
            ret.responsecode = Utility.XMLExtract(recvdata, "responsecode");
            ret.description = Utility.XMLExtract(recvdata, "description");
            ret.responseurl = Utility.XMLExtract(recvdata, "responseurl");
            ret.datablock = Utility.XMLExtract(recvdata, "datablock");
            return ret;
        }

        /// <summary>
        /// Same flow as CloseBatch, against a different endpoint path under transURL and without a
        /// datablock field.
        /// </summary>
        public ProcessTransactionCompletionReply ProcessTransactionCompletion(ProcessTransactionCompletionRequest request, int timeout = 600)
        {
            ProcessTransactionCompletionReply ret = new ProcessTransactionCompletionReply();
            string url = transURL + "/soft/ProcessTransactionCompletion.asp";
            string sendstring = request.Serialize();
            if (timeout == 0)
            {
                timeout = 60;
            }
            // The request body is form-style name/value pairs produced by
            // ProcessTransactionCompletionRequest.Serialize, not the XMLData wrapper used by
            // ProcessTransaction.
            HttpPostReply httpreply = Utility.HttpPost(url, sendstring, timeout, Proxy, UsePreconfigProxy);
            if (debug)
            {
                ret.senddata = httpreply.senddata;
                ret.recvdata = httpreply.recvdata;
            }
            // A non-SUCCESS transport response returns the transport fields and skips body
            // parsing.
            if (httpreply.response.Trim().ToUpper() != "SUCCESS")
            {
                ret.response = httpreply.response;
                ret.responsecode = httpreply.responsecode;
                ret.description = httpreply.description;
                ret.responseurl = httpreply.responseurl;
                return ret;
            }
            string recvdata = httpreply.recvdata;
            ret.response = Utility.XMLExtract(recvdata, "response");
            ret.responsecode = Utility.XMLExtract(recvdata, "responsecode");
            ret.description = Utility.XMLExtract(recvdata, "description");
            ret.responseurl = Utility.XMLExtract(recvdata, "responseurl");
            return ret;
        }

        /// <summary>
        /// Asks for the surcharge on a card and amount. Unlike the other operations it checks no
        /// transport status: every field, including response, is read from the body, so a transport
        /// failure shows up as empty fields rather than as the transport's description.
        /// </summary>
        public GetSurchargeReply GetSurcharge(GetSurchargeRequest request, int timeout = 600)
        {
            GetSurchargeReply ret = new GetSurchargeReply();
            string url = transURL + "/soft/getsurcharge.asp";
            string sendstring = request.Serialize();
            if (timeout == 0)
            {
                timeout = 60;
            }
            HttpPostReply httpreply = Utility.HttpPost(url, sendstring, timeout, Proxy, UsePreconfigProxy);
            if (debug)
            {
                ret.senddata = httpreply.senddata;
                ret.recvdata = httpreply.recvdata;
            }
            // The transport's response, responsecode, description and responseurl are not copied
            // anywhere in this method.
            string recvdata = httpreply.recvdata;
            ret.response = Utility.XMLExtract(recvdata, "response");
            ret.responsecode = Utility.XMLExtract(recvdata, "responsecode");
            ret.description = Utility.XMLExtract(recvdata, "description");
            ret.responseurl = Utility.XMLExtract(recvdata, "responseurl");
            ret.amount = Utility.XMLExtract(recvdata, "amount");
            ret.surcharge = Utility.XMLExtract(recvdata, "surcharge");
            ret.surcharge_message = Utility.XMLExtract(recvdata, "surcharge_message");
            return ret;
        }

        #region "Classes"
        /// <summary>
        /// Input for ProcessTransaction. Every field is emitted as an XML tag inside one request
        /// element, which is URL-encoded and posted as XMLData; username and password travel as
        /// separate parameters.
        /// </summary>
        public class ProcessTransactionRequest
        {
            /// <summary>
            /// Backing fields for the properties below; each string starts as "" and each integer
            /// as 0 after Clear.
            /// </summary>
            private string _username;
            private string _password;
            private int _clientid;
            private int _siteid;
            private int _priceid;
            private string _key;
            private string _product;
            private string _version;
            private string _postype;
            private string _kiosk;
            private string _readerpresent;
            private string _pinpadpresent;
            private string _contactlessreader;
            private string _chipreaderpresent;
            private string _encryption_device;
            private string _encryption_type;
            private string _encryption_key;
            private string _deviceid;
            private string _firstname;
            private string _lastname;
            private string _address;
            private string _city;
            private string _state;
            private string _zip;
            private string _country;
            private string _phone;
            private string _email;
            private string _birthdate;
            private string _driverlic;
            private string _ssn;
            private string _customerid;
            /// <summary>
            /// Stored as an integer here, while ProcessTransactionReply.gateid is a string; it is
            /// sent through ToString, so 0 is sent as "0".
            /// </summary>
            private int _gateid;
            private string _usepooled;
            private string _processor_token;
            private string _temporary_token;
            private string _cardtype;
            private string _corporatecard;
            private string _trackdata;
            private string _cardnumber;
            private string _expmonth;
            private string _expyear;
            private string _cvv2;
            private string _pinblockdata;
            private string _pinblock;
            private string _ksn;
            private string _checks;
            private string _micrreader;
            private string _accttype;
            private string _checktype;
            private string _routeno;
            private string _accountno;
            private string _checkno;
            private string _fullmicr;
            private string _serialno;
            private string _statecode;
            private string _achcode;
            private string _transtype;
            private string _amount;
            private string _clienttransref;
            private string _po;
            private string _salestax;
            private string _salestaxtype;
            private string _authcode;

            private string _cashback;
            private string _surcharge;
            private string _gratuity;
            private string _allow_partial;
            private string _allow_duplicates;
            private string _blind_credit;
            private string _extra_credit;

            private string _recurring;
            private string _installmentcount;
            private string _installmentseqno;
            private string _billpayment;
            private string _debtindicator;
            private string _clientip;
            private string _clerkname;
            private string _cardpresent;
            private string _contactless;
            private string _send_email;
            private string _send_cc;
            private string _send_sms;
            private string _cc_email;

            private string _devicemake;
            private string _devicemodel;
            private string _deviceserialno;
            private string _emvkernel;
            private string _emvtags;
            private string _emvmode;
            private string _dllversion;
            /// <summary>
            /// Extra name/value pairs appended as XML tags after all fixed fields; each key becomes
            /// a tag name as-is.
            /// </summary>
            private Dictionary<string, string> _industry_specifics;

            /// <summary>
            /// Plain pass-through properties over the backing fields; no validation or trimming is
            /// done on set.
            /// </summary>
            public string username { get => _username; set => _username = value; }
            public string password { get => _password; set => _password = value; }
            public int clientid { get => _clientid; set => _clientid = value; }
            public int siteid { get => _siteid; set => _siteid = value; }
            public int priceid { get => _priceid; set => _priceid = value; }
            public string key { get => _key; set => _key = value; }
            public string product { get => _product; set => _product = value; }
            public string version { get => _version; set => _version = value; }
            public string postype { get => _postype; set => _postype = value; }
            public string kiosk { get => _kiosk; set => _kiosk = value; }
            public string readerpresent { get => _readerpresent; set => _readerpresent = value; }
            public string pinpadpresent { get => _pinpadpresent; set => _pinpadpresent = value; }
            public string contactlessreader { get => _contactlessreader; set => _contactlessreader = value; }
            public string chipreaderpresent { get => _chipreaderpresent; set => _chipreaderpresent = value; }
            public string encryption_device { get => _encryption_device; set => _encryption_device = value; }
            public string encryption_type { get => _encryption_type; set => _encryption_type = value; }
            public string encryption_key { get => _encryption_key; set => _encryption_key = value; }
            public string deviceid { get => _deviceid; set => _deviceid = value; }
            public string firstname { get => _firstname; set => _firstname = value; }
            public string lastname { get => _lastname; set => _lastname = value; }
            public string address { get => _address; set => _address = value; }
            public string city { get => _city; set => _city = value; }
            public string state { get => _state; set => _state = value; }
            public string zip { get => _zip; set => _zip = value; }
            public string country { get => _country; set => _country = value; }
            public string phone { get => _phone; set => _phone = value; }
            public string email { get => _email; set => _email = value; }
            public string birthdate { get => _birthdate; set => _birthdate = value; }
            public string driverlic { get => _driverlic; set => _driverlic = value; }
            public string ssn { get => _ssn; set => _ssn = value; }
            public string customerid { get => _customerid; set => _customerid = value; }
            public int gateid { get => _gateid; set => _gateid = value; }
            public string usepooled { get => _usepooled; set => _usepooled = value; }
            public string processor_token { get => _processor_token; set => _processor_token = value; }
            public string temporary_token { get => _temporary_token; set => _temporary_token = value; }
            public string cardtype { get => _cardtype; set => _cardtype = value; }
            public string corporatecard { get => _corporatecard; set => _corporatecard = value; }
            public string trackdata { get => _trackdata; set => _trackdata = value; }
            public string cardnumber { get => _cardnumber; set => _cardnumber = value; }
            public string expmonth { get => _expmonth; set => _expmonth = value; }
            public string expyear { get => _expyear; set => _expyear = value; }
            public string cvv2 { get => _cvv2; set => _cvv2 = value; }
            public string pinblockdata { get => _pinblockdata; set => _pinblockdata = value; }
            public string pinblock { get => _pinblock; set => _pinblock = value; }
            public string ksn { get => _ksn; set => _ksn = value; }
            public string checks { get => _checks; set => _checks = value; }
            public string micrreader { get => _micrreader; set => _micrreader = value; }
            public string accttype { get => _accttype; set => _accttype = value; }
            public string checktype { get => _checktype; set => _checktype = value; }
            public string routeno { get => _routeno; set => _routeno = value; }
            public string accountno { get => _accountno; set => _accountno = value; }
            public string checkno { get => _checkno; set => _checkno = value; }
            public string fullmicr { get => _fullmicr; set => _fullmicr = value; }
            public string serialno { get => _serialno; set => _serialno = value; }
            public string statecode { get => _statecode; set => _statecode = value; }
            public string achcode { get => _achcode; set => _achcode = value; }
            public string transtype { get => _transtype; set => _transtype = value; }
            public string amount { get => _amount; set => _amount = value; }
            public string clienttransref { get => _clienttransref; set => _clienttransref = value; }
            public string po { get => _po; set => _po = value; }
            public string salestax { get => _salestax; set => _salestax = value; }
            public string salestaxtype { get => _salestaxtype; set => _salestaxtype = value; }
            public string authcode { get => _authcode; set => _authcode = value; }
            public string cashback { get => _cashback; set => _cashback = value; }
            public string surcharge { get => _surcharge; set => _surcharge = value; }
            public string gratuity { get => _gratuity; set => _gratuity = value; }
            public string allow_partial { get => _allow_partial; set => _allow_partial = value; }
            public string allow_duplicates { get => _allow_duplicates; set => _allow_duplicates = value; }
            public string blind_credit { get => _blind_credit; set => _blind_credit = value; }
            public string extra_credit { get => _extra_credit; set => _extra_credit = value; }

            public string recurring { get => _recurring; set => _recurring = value; }
            public string installmentcount { get => _installmentcount; set => _installmentcount = value; }
            public string installmentseqno { get => _installmentseqno; set => _installmentseqno = value; }
            public string billpayment { get => _billpayment; set => _billpayment = value; }
            public string debtindicator { get => _debtindicator; set => _debtindicator = value; }
            public string clientip { get => _clientip; set => _clientip = value; }
            public string clerkname { get => _clerkname; set => _clerkname = value; }
            public string cardpresent { get => _cardpresent; set => _cardpresent = value; }
            public string contactless { get => _contactless; set => _contactless = value; }
            public string send_email { get => _send_email; set => _send_email = value; }
            public string send_cc { get => _send_cc; set => _send_cc = value; }
            public string send_sms { get => _send_sms; set => _send_sms = value; }
            public string cc_email { get => _cc_email; set => _cc_email = value; }

            public string devicemake { get => _devicemake; set => _devicemake = value; }
            public string devicemodel { get => _devicemodel; set => _devicemodel = value; }
            public string deviceserialno { get => _deviceserialno; set => _deviceserialno = value; }
            public string emvkernel { get => _emvkernel; set => _emvkernel = value; }
            public string emvtags { get => _emvtags; set => _emvtags = value; }
            public string emvmode { get => _emvmode; set => _emvmode = value; }
            public string dllversion { get => _dllversion; set => _dllversion = value; }
            /// <summary>
            /// The setter replaces the dictionary outright; assigning null makes a later Clear or
            /// Serialize throw NullReferenceException, since both dereference it.
            /// </summary>
            public Dictionary<string, string> industry_specifics { get => _industry_specifics; set => _industry_specifics = value; }

            /// <summary>
            /// The dictionary is created before Clear runs because Clear calls
            /// industry_specifics.Clear() and would throw on null.
            /// </summary>
            public ProcessTransactionRequest()
            {
                industry_specifics = new Dictionary<string, string>();
                Clear();
            }

            /// <summary>
            /// Same setup as the default constructor, then fills in the credentials after Clear so
            /// they are not wiped.
            /// </summary>
            public ProcessTransactionRequest(string Username, string Password)
            {
                industry_specifics = new Dictionary<string, string>();
                Clear();
                username = Username;
                password = Password;
            }

            /// <summary>
            /// Resets every field to "" or 0 and empties industry_specifics, then fills clientip
            /// from the local host's DNS entry. Both constructors call it, so constructing a
            /// request performs a DNS lookup.
            /// </summary>
            public void Clear()
            {
                username = "";
                password = "";
                clientid = 0;
                siteid = 0;
                priceid = 0;
                key = "";
                product = "";
                version = "";
                postype = "";
                kiosk = "";
                readerpresent = "";
                pinpadpresent = "";
                contactlessreader = "";
                chipreaderpresent = "";
                encryption_device = "";
                encryption_type = "";
                encryption_key = "";
                deviceid = "";
                firstname = "";
                lastname = "";
                address = "";
                city = "";
                state = "";
                zip = "";
                country = "";
                phone = "";
                email = "";
                birthdate = "";
                driverlic = "";
                ssn = "";
                customerid = "";
                gateid = 0;
                usepooled = "";
                processor_token = "";
                temporary_token = "";
                cardtype = "";
                corporatecard = "";
                trackdata = "";
                cardnumber = "";
                expmonth = "";
                expyear = "";
                cvv2 = "";
                pinblockdata = "";
                pinblock = "";
                ksn = "";
                checks = "";
                micrreader = "";
                accttype = "";
                checktype = "";
                routeno = "";
                accountno = "";
                checkno = "";
                fullmicr = "";
                serialno = "";
                statecode = "";
                achcode = "";
                transtype = "";
                amount = "";
                clienttransref = "";
                po = "";
                salestax = "";
                salestaxtype = "";
                authcode = "";

                cashback = "";
                surcharge = "";
                gratuity = "";
                allow_partial = "";
                allow_duplicates = "";
                blind_credit = "";
                extra_credit = "";

                recurring = "";
                installmentcount = "";
                installmentseqno = "";
                billpayment = "";
                debtindicator = "";
                clientip = "";
                clerkname = "";
                cardpresent = "";
                contactless = "";
                send_email = "";
                send_cc = "";
                send_sms = "";
                cc_email = "";

                devicemake = "";
                devicemodel = "";
                deviceserialno = "";
                emvkernel = "";
                emvtags = "";
                emvmode = "";
                dllversion = "";

                // Empties the existing dictionary in place instead of allocating a new one, so any
                // outside reference to it sees the entries vanish too.
                industry_specifics.Clear();

                // clientip was set to "" just above, so this branch runs on every Clear and
                // overwrites nothing a caller set.
                if (clientip == "")
                {
                    string hostName = Dns.GetHostName();
                    // Dns.GetHostEntry throws SocketException when the host name cannot be
                    // resolved, and that exception propagates out of Clear and out of the
                    // constructors.
                    var ipHostEntry = Dns.GetHostEntry(hostName);
                    if (ipHostEntry != null && ipHostEntry.AddressList != null)
                    {
                        var addresslist = ipHostEntry.AddressList;
                        // Takes the first IPv4 (InterNetwork) address in list order; if the host
                        // has only IPv6 addresses the loop finds nothing and clientip stays "".
                        for (int i = 0; i < addresslist.Length; i++)
                        {
                            if (addresslist[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                clientip = addresslist[i].ToString();
                                break;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the posted body: username and password as URL-encoded parameters, and the
            /// full XML request as a single URL-encoded XMLData parameter. Null string fields are
            /// coalesced to "" before being passed to the helpers.
            /// </summary>
            public string Serialize()
            {
                // The extra tags are built first so they can be appended just before the closing
                // request tag, after every fixed field.
                string cust_ind = "";
                foreach (var ind in industry_specifics.Keys)
                {
                    // A null dictionary value is sent as an empty string; the key is used as the
                    // tag name unchanged.
                    var val = industry_specifics[ind] ?? "";
                    cust_ind += Utility.optionalxml(ind, val);
                }

                // Several tag names differ from the property names: version is sent as "ver",
                // firstname as "first_name", lastname as "last_name" and clienttransref as
                // "client_transref". The yes/no flags (kiosk, readerpresent, pinpadpresent,
                // chipreaderpresent, send_email, send_cc, send_sms) go through
                // Utility.optionalyesno first. The XML is assembled unencoded and URL-encoded once
                // as a whole.
                return Utility.parameters(
                    Utility.and(Utility.optional("username", Utility.UrlEncode(username ?? ""))) +
                    Utility.and(Utility.defaulted("password", Utility.UrlEncode(password ?? ""), "")) +
                    Utility.and(Utility.required("XMLData", Utility.UrlEncode(
                        "<request>" +
                        Utility.optionalxml("clientid", clientid.ToString()) +
                        Utility.optionalxml("siteid", siteid.ToString()) +
                        Utility.optionalxml("priceid", priceid.ToString()) +
                        Utility.optionalxml("ver", version ?? "") +
                        Utility.optionalxml("product", product ?? "") +
                        Utility.optionalxml("key", key ?? "") +
                        Utility.optionalxml("postype", postype ?? "") +
                        Utility.optionalxml("kiosk", Utility.optionalyesno(kiosk ?? "")) +
                        Utility.optionalxml("readerpresent", Utility.optionalyesno(readerpresent ?? "")) +
                        Utility.optionalxml("pinpadpresent", Utility.optionalyesno(pinpadpresent ?? "")) +
                        Utility.optionalxml("contactlessreader", contactlessreader ?? "") +
                        Utility.optionalxml("chipreaderpresent", Utility.optionalyesno(chipreaderpresent ?? "")) +
                        Utility.optionalxml("encryption_device", encryption_device ?? "") +
                        Utility.optionalxml("encryption_type", encryption_type ?? "") +
                        Utility.optionalxml("encryption_key", encryption_key ?? "") +
                        Utility.optionalxml("deviceid", deviceid ?? "") +
                        Utility.optionalxml("first_name", firstname ?? "") +
                        Utility.optionalxml("last_name", lastname ?? "") +
                        Utility.optionalxml("address", address ?? "") +
                        Utility.optionalxml("city", city ?? "") +
                        Utility.optionalxml("state", state ?? "") +
                        Utility.optionalxml("zip", zip ?? "") +
                        Utility.optionalxml("country", country ?? "") +
                        Utility.optionalxml("phone", phone ?? "") +
                        Utility.optionalxml("email", email ?? "") +
                        Utility.optionalxml("birthdate", birthdate ?? "") +
                        Utility.optionalxml("driverlic", driverlic ?? "") +
                        Utility.optionalxml("ssn", ssn ?? "") +
                        Utility.optionalxml("customerid", customerid ?? "") +
                        Utility.optionalxml("gateid", gateid.ToString()) +
                        Utility.optionalxml("usepooled", usepooled ?? "") +
                        Utility.optionalxml("processor_token", processor_token ?? "") +
                        Utility.optionalxml("temporary_token", temporary_token ?? "") +
                        Utility.optionalxml("cardtype", cardtype ?? "") +
                        Utility.optionalxml("corporatecard", corporatecard ?? "") +
                        Utility.optionalxml("trackdata", trackdata ?? "") +
                        Utility.optionalxml("cardnumber", cardnumber ?? "") +
                        Utility.optionalxml("expmonth", expmonth ?? "") +
                        Utility.optionalxml("expyear", expyear ?? "") +
                        Utility.optionalxml("cvv2", cvv2 ?? "") +
                        Utility.optionalxml("pinblockdata", pinblockdata ?? "") +
                        Utility.optionalxml("pinblock", pinblock ?? "") +
                        Utility.optionalxml("ksn", ksn ?? "") +
                        Utility.optionalxml("checks", checks ?? "") +
                        Utility.optionalxml("micrreader", micrreader ?? "") +
                        Utility.optionalxml("accttype", accttype ?? "") +
                        Utility.optionalxml("checktype", checktype ?? "") +
                        Utility.optionalxml("routeno", routeno ?? "") +
                        Utility.optionalxml("accountno", accountno ?? "") +
                        Utility.optionalxml("checkno", checkno ?? "") +
                        Utility.optionalxml("fullmicr", fullmicr ?? "") +
                        Utility.optionalxml("serialno", serialno ?? "") +
                        Utility.optionalxml("statecode", statecode ?? "") +
                        Utility.optionalxml("achcode", achcode ?? "") +
                        Utility.optionalxml("transtype", transtype ?? "") +
                        Utility.optionalxml("amount", amount ?? "") +
                        Utility.optionalxml("client_transref", clienttransref ?? "") +
                        Utility.optionalxml("po", po ?? "") +
                        Utility.optionalxml("salestax", salestax ?? "") +
                        Utility.optionalxml("salestaxtype", salestaxtype ?? "") +
                        Utility.optionalxml("authcode", authcode ?? "") +
                        Utility.optionalxml("cashback", cashback ?? "") +
                        Utility.optionalxml("surcharge", surcharge ?? "") +
                        Utility.optionalxml("gratuity", gratuity ?? "") +
                        Utility.optionalxml("allow_partial", allow_partial ?? "") +
                        Utility.optionalxml("allow_duplicates", allow_duplicates ?? "") +
                        Utility.optionalxml("blind_credit", blind_credit ?? "") +
                        Utility.optionalxml("extra_credit", extra_credit ?? "") +
                        Utility.optionalxml("recurring", recurring ?? "") +
                        Utility.optionalxml("installmentcount", installmentcount ?? "") +
                        Utility.optionalxml("installmentseqno", installmentseqno ?? "") +
                        Utility.optionalxml("billpayment", billpayment ?? "") +
                        Utility.optionalxml("debtindicator", debtindicator ?? "") +
                        Utility.optionalxml("clientip", clientip ?? "") +
                        Utility.optionalxml("clerkname", clerkname ?? "") +
                        Utility.optionalxml("cardpresent", cardpresent ?? "") +
                        Utility.optionalxml("contactless", contactless ?? "") +
                        Utility.optionalxml("send_email", Utility.optionalyesno(send_email ?? "")) +
                        Utility.optionalxml("send_cc", Utility.optionalyesno(send_cc ?? "")) +
                        Utility.optionalxml("send_sms", Utility.optionalyesno(send_sms ?? "")) +
                        Utility.optionalxml("cc_email", cc_email ?? "") +
                        Utility.optionalxml("devicemake", devicemake ?? "") +
                        Utility.optionalxml("devicemodel", devicemodel ?? "") +
                        Utility.optionalxml("deviceserialno", deviceserialno ?? "") +
                        Utility.optionalxml("emvkernel", emvkernel ?? "") +
                        Utility.optionalxml("emvtags", emvtags ?? "") +
                        Utility.optionalxml("emvmode", emvmode ?? "") +
                        Utility.optionalxml("dllversion", dllversion ?? "") +
                        cust_ind +
                        "</request>"))));
            }
        }

        /// <summary>
        /// Input for CloseBatch, exposed as public fields rather than properties.
        /// </summary>
        public class CloseBatchRequest
        {
            public string username;
            public string password;
            public int siteid;
            public string batchnumber;

            public CloseBatchRequest()
            {
                Clear();
            }

            /// <summary>
            /// Clear runs first and then the four arguments overwrite every field it reset.
            /// </summary>
            public CloseBatchRequest(string Username, string Password, int SiteId, string BatchNumber)
            {
                Clear();
                username = Username;
                password = Password;
                siteid = SiteId;
                batchnumber = BatchNumber;
            }

            /// <summary>
            /// Gives every field a non-null starting value, so Serialize can pass them to
            /// Utility.UrlEncode without coalescing.
            /// </summary>
            public void Clear()
            {
                username = "";
                password = "";
                siteid = 0;
                batchnumber = "";
            }

            /// <summary>
            /// Unlike ProcessTransactionRequest.Serialize this does not coalesce nulls, so it
            /// relies on the fields keeping the non-null values Clear gives them. siteid is turned
            /// into text before encoding, so 0 is sent as "0".
            /// </summary>
            public string Serialize()
            {
                return Utility.parameters(
                    Utility.required("username", Utility.UrlEncode(username)) +
                    Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
                    Utility.and(Utility.required("siteid", Utility.UrlEncode(siteid.ToString()))) +
                    Utility.and(Utility.defaulted("batchnumber", Utility.UrlEncode(batchnumber), "")));
            }
        }

        /// <summary>
        /// Input for ProcessTransactionCompletion: the gateway id of a prior transaction and its
        /// EMV tag data.
        /// </summary>
        public class ProcessTransactionCompletionRequest
        {
            private string _username;
            private string _password;
            private int _gateid;
            private string _emvtags;
            public string username { get => _username; set => _username = value; }
            public string password { get => _password; set => _password = value; }
            public int gateid { get => _gateid; set => _gateid = value; }
            public string emvtags { get => _emvtags; set => _emvtags = value; }

            /// <summary>
            /// Clear gives the strings non-null values, which Serialize needs because it does not
            /// coalesce them.
            /// </summary>
            public ProcessTransactionCompletionRequest()
            {
                Clear();
            }

            public void Clear()
            {
                username = "";
                password = "";
                gateid = 0;
                emvtags = "";
            }

            /// <summary>
            /// Sent as form-style parameters; gateid goes through ToString, so the cleared value 0
            /// is sent as "0".
            /// </summary>
            public string Serialize()
            {
                return Utility.parameters(
                    Utility.required("username", Utility.UrlEncode(username)) +
                    Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
                    Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
                    Utility.and(Utility.defaulted("emvtags", Utility.UrlEncode(emvtags), "")));
            }
        }

        /// <summary>
        /// Input for GetSurcharge: identifies the card by number, track data or EMV tags, plus
        /// transaction type and amount.
        /// </summary>
        public class GetSurchargeRequest
        {
            private string _username;
            private string _password;
            private int _clientid;
            private int _siteid;
            private string _cardnumber;
            private string _trackdata;
            private string _emvtags;
            private string _encryption_type;
            private string _transtype;
            private string _amount;

            public string username { get => _username; set => _username = value; }
            public string password { get => _password; set => _password = value; }
            public int clientid { get => _clientid; set => _clientid = value; }
            public int siteid { get => _siteid; set => _siteid = value; }
            public string cardnumber { get => _cardnumber; set => _cardnumber = value; }
            public string trackdata { get => _trackdata; set => _trackdata = value; }
            public string emvtags { get => _emvtags; set => _emvtags = value; }
            public string encryption_type { get => _encryption_type; set => _encryption_type = value; }
            public string transtype { get => _transtype; set => _transtype = value; }
            public string amount { get => _amount; set => _amount = value; }

            public GetSurchargeRequest()
            {
                Clear();
            }

            public void Clear()
            {
                username = "";
                password = "";
                clientid = 0;
                siteid = 0;
                cardnumber = "";
                trackdata = "";
                emvtags = "";
                encryption_type = "";
                // The defaults make a freshly built request a "SALE" of "0.00" until the caller
                // sets real values.
                transtype = "SALE";
                amount = "0.00";
            }

            /// <summary>
            /// The integer ids are converted with ToString, and for them Utility.defaulted receives
            /// "0" as its third argument, matching the value Clear gives them; string fields
            /// receive "".
            /// </summary>
            public string Serialize()
            {
                return Utility.parameters(
                    Utility.required("username", Utility.UrlEncode(username)) +
                    Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
                    Utility.and(Utility.defaulted("clientid", Utility.UrlEncode(clientid.ToString()), "0")) +
                    Utility.and(Utility.defaulted("siteid", Utility.UrlEncode(siteid.ToString()), "0")) +
                    Utility.and(Utility.defaulted("cardnumber", Utility.UrlEncode(cardnumber), "")) +
                    Utility.and(Utility.defaulted("trackdata", Utility.UrlEncode(trackdata), "")) +
                    Utility.and(Utility.defaulted("emvtags", Utility.UrlEncode(emvtags), "")) +
                    Utility.and(Utility.defaulted("encryption_type", Utility.UrlEncode(encryption_type), "")) +
                    Utility.and(Utility.defaulted("transtype", Utility.UrlEncode(transtype), "")) +
                    Utility.and(Utility.defaulted("amount", Utility.UrlEncode(amount), "")));
            }
        }

        /// <summary>
        /// Result of ProcessTransaction. approved is "E" when the transport reported ERROR and no
        /// gateid came back; otherwise it holds the extracted approved tag. Extra values from the
        /// ECCresponse block go into additionalfields.
        /// </summary>
        public class ProcessTransactionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string authcode;
            public string approved;
            public string cvv2reply;
            public string avsreply;
            public string gateid;
            public string bankid;
            public string corporatecardindicator;
            public string invoiceno;
            public string firstname;
            public string lastname;
            public string cardtype;
            public string last4;
            public string expmonth;
            public string expyear;
            public string processor_token;
            public string approvedhsaamt;
            public string approvedamt;
            public string bal;
            public string tip;
            public string cashback;
            public string returncheckservicecharge;
            public string senddata;
            public string recvdata;
            public string emvreplytags;
            /// <summary>
            /// Keyed by upper-cased tag name; use GetAdditionalField to read, which upper-cases the
            /// lookup key the same way.
            /// </summary>
            public Dictionary<string, string> additionalfields;

            /// <summary>
            /// The dictionary must exist before Clear, which calls additionalfields.Clear().
            /// </summary>
            public ProcessTransactionReply()
            {
                additionalfields = new Dictionary<string, string>();
                Clear();
            }

            /// <summary>
            /// Sets every string to "" so unset fields read as empty, not null, and empties
            /// additionalfields in place.
            /// </summary>
            public void Clear()
            {
                response = "";
                responsecode = "";
                description = "";
                responseurl = "";
                authcode = "";
                approved = "";
                cvv2reply = "";
                avsreply = "";
                gateid = "";
                bankid = "";
                corporatecardindicator = "";
                invoiceno = "";
                firstname = "";
                lastname = "";
                cardtype = "";
                last4 = "";
                expmonth = "";
                expyear = "";
                processor_token = "";
                approvedhsaamt = "";
                approvedamt = "";
                bal = "";
                tip = "";
                cashback = "";
                returncheckservicecharge = "";
                senddata = "";
                recvdata = "";
                emvreplytags = "";
                additionalfields.Clear();
            }

            /// <summary>
            /// Extracts tag from source and stores it under tag.ToUpper(). Null, empty or
            /// whitespace values are skipped, so an absent tag never overwrites a value stored
            /// earlier; a repeated tag overwrites the stored value.
            /// </summary>
            public void AddAdditionalField(string source, string tag)
            {
                var val = Utility.XMLExtract(source, tag);
                if (!String.IsNullOrWhiteSpace(val))
                {
                    // The explicit check avoids the ArgumentException that Dictionary.Add throws
                    // on a duplicate key.
                    if (!additionalfields.ContainsKey(tag.ToUpper()))
                    {
                        additionalfields.Add(tag.ToUpper(), val);
                    }
                    else
                    {
                        additionalfields[tag.ToUpper()] = val;
                    }
                }
            }

            /// <summary>
            /// Lookup is by upper-cased key, so "message1" and "MESSAGE1" return the same value; an
            /// unknown tag returns "" rather than throwing.
            /// </summary>
            public string GetAdditionalField(string tag)
            {
                if (additionalfields.ContainsKey(tag.ToUpper()))
                {
                    return additionalfields[tag.ToUpper()];
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Result of CloseBatch. When the transport status is not SUCCESS only the four status
        /// fields (and debug data) are filled.
        /// </summary>
        public class CloseBatchReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            /// <summary>
            /// Filled only on the SUCCESS path, from the body's datablock tag.
            /// </summary>
            public string datablock;
            public string senddata;
            public string recvdata;

            /// <summary>
            /// Clear gives all fields "" so the fields CloseBatch leaves untouched read as empty,
            /// not null.
            /// </summary>
            public CloseBatchReply()
            {
                Clear();
            }

            public void Clear()
            {
                response = "";
                responsecode = "";
                description = "";
                responseurl = "";
                datablock = "";
                senddata = "";
                recvdata = "";
            }
        }

        /// <summary>
        /// Result of ProcessTransactionCompletion. With no constructor calling Clear, its fields
        /// start as null; ProcessTransactionCompletion assigns the four status fields on every
        /// path, while senddata and recvdata are assigned only in debug mode.
        /// </summary>
        public class ProcessTransactionCompletionReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string senddata;
            public string recvdata;

            /// <summary>
            /// Sets every field to "", which turns the initial null values into empty strings.
            /// </summary>
            public void Clear()
            {
                response = "";
                responsecode = "";
                description = "";
                responseurl = "";
                senddata = "";
                recvdata = "";
            }
        }

        /// <summary>
        /// Result of GetSurcharge. With no constructor calling Clear, fields start as null;
        /// GetSurcharge assigns all but senddata and recvdata on every call, and those two only in
        /// debug mode.
        /// </summary>
        public class GetSurchargeReply
        {
            public string response;
            public string responsecode;
            public string description;
            public string responseurl;
            public string senddata;
            public string recvdata;
            public string amount;
            public string surcharge;
            public string surcharge_message;

            /// <summary>
            /// Sets every field to "", including the amount and surcharge strings read from the
            /// reply.
            /// </summary>
            public void Clear()
            {
                response = "";
                responsecode = "";
                description = "";
                responseurl = "";
                senddata = "";
                recvdata = "";
                amount = "";
                surcharge = "";
                surcharge_message = "";
            }
        }
        #endregion
    }
}
