/*
 * Wraps a set of remote image and receipt calls. Each call serializes a request object into a
 * parameter string and posts it with Utility to a path appended to statsURL or transURL. The reply
 * is then mapped into a matching reply object. Request classes hold the inputs, with Clear
 * restoring defaults and Serialize building the post body; reply classes hold output strings that
 * Clear resets to empty. The URLs and the debug flag live on a TaldeTo Parent that the properties
 * create on first access, so several Images objects built on one TaldeTo share those settings.
 * Most calls stop at a transport response other than SUCCESS and copy only its status fields; the
 * others copy the transport reply or parse XML without that check.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace TaldeTo
{
	public class Images
	{
		/// <summary>
		/// Delegates to Parent, creating a new TaldeTo first if none is assigned, so reading or
		/// writing never meets a null Parent and the value lives on Parent, not here. It is the
		/// base for GetReceipt, GetEMVReceiptData and SendReceipt.
		/// </summary>
		public string transURL
		{
			get
			{
				if(Parent==null)
					Parent = new TaldeTo();
				return Parent.transURL;
			}
			set
			{
				if(Parent==null)
					Parent = new TaldeTo();
				Parent.transURL = value;
			}
		}

		/// <summary>
		/// Same lazy delegation as transURL; it is the base for the download, upload and signature
		/// image calls.
		/// </summary>
		public string statsURL
		{
			get
			{
				if(Parent==null)
					Parent = new TaldeTo();
				return Parent.statsURL;
			}
			set
			{
				if(Parent==null)
					Parent = new TaldeTo();
				Parent.statsURL = value;
			}
		}

		/// <summary>
		/// When true, every call copies the raw posted and received data into the reply's senddata
		/// and recvdata; when false, those stay "". The flag is stored on Parent like the URLs.
		/// </summary>
		public bool debug
		{
			get
			{
				if(Parent==null)
					Parent = new TaldeTo();
				return Parent.debug;
			}
			set
			{
				if(Parent==null)
					Parent = new TaldeTo();
				Parent.debug = value;
			}
		}

		/// <summary>
		/// Holds the shared settings. The parameterless constructor, or passing null to
		/// Images(TaldeTo), leaves it null until the first property access fills it. Assigning
		/// another TaldeTo later switches all three settings at once.
		/// </summary>
		public TaldeTo Parent = null;
		/// <summary>
		/// Passed unchanged, together with UsePreconfigProxy, to every Utility post call below.
		/// </summary>
		public System.Net.IWebProxy Proxy = null;
		public bool UsePreconfigProxy = false;

		public Images()
		{
		}
		/// <summary>
		/// Setting debug creates Parent as a side effect, so Parent is non-null after this
		/// constructor.
		/// </summary>
		public Images(bool Debug)
		{
			debug = Debug;
		}
		/// <summary>
		/// The first assignment creates Parent, and the second writes into that same object.
		/// </summary>
		public Images(string transurl, string statsurl)
		{
			transURL = transurl;
			statsURL = statsurl;
		}
		public Images(string transurl, string statsurl, bool Debug)
		{
			transURL = transurl;
			statsURL = statsurl;
			debug = Debug;
		}
		/// <summary>
		/// Shares the given TaldeTo's URLs and debug flag with any other Images built on it; a null
		/// parent is replaced on first property use.
		/// </summary>
		public Images(TaldeTo parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// Input for DownloadCheck: credentials plus a gate id. The three Download request classes
		/// and GetReceiptRequest have the same fields and serialize the same three parameters.
		/// </summary>
		public class DownloadCheckRequest
		{
			public string username = "";
			public string password = "";
			public int gateid = 0;
			public DownloadCheckRequest()
			{
				Clear();
			}
			public DownloadCheckRequest(string Username,
										string Password,
										int Gateid)
			{
				Clear();
				username = Username;
				password = Password;
				gateid = Gateid;
			}
			/// <summary>
			/// Restores the initializer values, so one request object can be reused across calls.
			/// </summary>
			public void Clear()
			{
				username = "";
				password = "";
				gateid = 0;
			}
			/// <summary>
			/// Every value is URL-encoded first. username and gateid go through required, while
			/// password goes through defaulted with "" as its third argument. Each piece after the
			/// first is passed through Utility.and, and parameters wraps the joined result. gateid
			/// 0 is sent as the text "0".
			/// </summary>
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString())))
				);
			}
		}

		/// <summary>
		/// Same fields and serialization as DownloadCheckRequest; DownloadReceipt posts it.
		/// </summary>
		public class DownloadReceiptRequest
		{
			public string username = "";
			public string password = "";
			public int gateid = 0;
			public DownloadReceiptRequest()
			{
				Clear();
			}
			public DownloadReceiptRequest(string Username,
										  string Password,
										  int Gateid)
			{
				Clear();
				username = Username;
				password = Password;
				gateid = Gateid;
			}
			public void Clear()
			{
				username = "";
				password = "";
				gateid = 0;
			}
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString())))
				);
			}
		}

		/// <summary>
		/// Same fields and serialization as DownloadCheckRequest; DownloadSignature posts it.
		/// </summary>
		public class DownloadSignatureRequest
		{
			public string username = "";
			public string password = "";
			public int gateid = 0;
			public DownloadSignatureRequest()
			{
				Clear();
			}
			public DownloadSignatureRequest(string Username,
											string Password,
											int Gateid)
			{
				Clear();
				username = Username;
				password = Password;
				gateid = Gateid;
			}
			public void Clear()
			{
				username = "";
				password = "";
				gateid = 0;
			}
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString())))
				);
			}
		}

		/// <summary>
		/// Input for UploadCheck: adds siteid, filetype and imagedata to the credentials and gate
		/// id. imagedata is a string, so image content must already be text when assigned, and
		/// Serialize only URL-encodes it.
		/// </summary>
		public class UploadCheckRequest
		{
			public string username = "";
			public string password = "";
			public int siteid = 0;
			public int gateid = 0;
			public string filetype = "";
			public string imagedata = "";
			public UploadCheckRequest()
			{
				Clear();
			}
			public UploadCheckRequest(string Username,
									 string Password,
									 int Siteid,
									 int Gateid,
									 string Filetype,
									 string Imagedata)
			{
				Clear();
				username = Username;
				password = Password;
				siteid = Siteid;
				gateid = Gateid;
				filetype = Filetype;
				imagedata = Imagedata;
			}
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				gateid = 0;
				filetype = "";
				imagedata = "";
			}
			/// <summary>
			/// Parameter order is username, password, siteid, gateid, filetype, imagedata, and only
			/// password uses defaulted. Both ids go out as decimal text, e.g. siteid 12 becomes
			/// "12".
			/// </summary>
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("siteid", Utility.UrlEncode(siteid.ToString()))) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
					Utility.and(Utility.required("filetype", Utility.UrlEncode(filetype))) +
					Utility.and(Utility.required("imagedata", Utility.UrlEncode(imagedata)))
				);
			}
		}

		/// <summary>
		/// Same fields and serialization as UploadCheckRequest; UploadReceipt posts it.
		/// </summary>
		public class UploadReceiptRequest
		{
			public string username = "";
			public string password = "";
			public int siteid = 0;
			public int gateid = 0;
			public string filetype = "";
			public string imagedata = "";
			public UploadReceiptRequest()
			{
				Clear();
			}
			public UploadReceiptRequest(string Username,
							            string Password,
									    int Siteid,
										int Gateid,
									    string Filetype,
									    string Imagedata)
			{
				Clear();
				username = Username;
				password = Password;
				siteid = Siteid;
				gateid = Gateid;
				filetype = Filetype;
				imagedata = Imagedata;
			}
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				gateid = 0;
				filetype = "";
				imagedata = "";
			}
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("siteid", Utility.UrlEncode(siteid.ToString()))) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
					Utility.and(Utility.required("filetype", Utility.UrlEncode(filetype))) +
					Utility.and(Utility.required("imagedata", Utility.UrlEncode(imagedata)))
				);
			}
		}

		/// <summary>
		/// Same fields and serialization as UploadCheckRequest; UploadSignature posts it.
		/// </summary>
		public class UploadSignatureRequest
		{
			public string username = "";
			public string password = "";
			public int siteid = 0;
			public int gateid = 0;
			public string filetype = "";
			public string imagedata = "";
			public UploadSignatureRequest()
			{
				Clear();
			}
			public UploadSignatureRequest(string Username,
										  string Password,
										  int Siteid,
										  int Gateid,
										  string Filetype,
										  string Imagedata)
			{
				Clear();
				username = Username;
				password = Password;
				siteid = Siteid;
				gateid = Gateid;
				filetype = Filetype;
				imagedata = Imagedata;
			}
			public void Clear()
			{
				username = "";
				password = "";
				siteid = 0;
				gateid = 0;
				filetype = "";
				imagedata = "";
			}
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("siteid", Utility.UrlEncode(siteid.ToString()))) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
					Utility.and(Utility.required("filetype", Utility.UrlEncode(filetype))) +
					Utility.and(Utility.required("imagedata", Utility.UrlEncode(imagedata)))
				);
			}
		}

		/// <summary>
		/// Rendering options for GetSignatureImage. Unlike the other requests, filetype starts as
		/// "JPG" and penwidth as 1, and Clear restores those same values rather than empty ones.
		/// </summary>
		public class GetSignatureImageRequest
		{
			public string username = "";
			public string password = "";
			public int gateid = 0;
			public string filetype = "JPG";
			public int width = 0;
			public int height = 0;
			public int penwidth = 1;
			public bool transparent = false;
			public int edge = 0;
			public bool border = false;
			public bool testmode = false;
			public GetSignatureImageRequest()
			{
				Clear();
			}
			public GetSignatureImageRequest(string Username,
											string Password,
											int Gateid,
											string FileType,
											int Width,
											int Height,
											int PenWidth,
											bool Transparent,
											int Edge,
											bool Border,
											bool TestMode)
			{
				// Clear runs first, but every field is assigned right after, so the result depends
				// only on the arguments.
				Clear();
				username = Username;
				password = Password;
				gateid = Gateid;
				filetype = FileType;
				width = Width;
				height = Height;
				penwidth = PenWidth;
				transparent = Transparent;
				edge = Edge;
				border = Border;
				testmode = TestMode;
			}
			public void Clear()
			{
				username  = "";
				password  = "";
				gateid = 0;
				filetype  = "JPG";
				width  = 0;
				height  = 0;
				penwidth  = 1;
				transparent  = false;
				edge  = 0;
				border  = false;
				testmode  = false;
			}
			/// <summary>
			/// The three booleans are sent as the words "Yes" or "No", e.g. transparent true and
			/// border false give Yes and No before URL encoding. width, height, penwidth and edge
			/// go out as decimal text, so the default width and height are sent as "0".
			/// </summary>
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
					Utility.and(Utility.required("filetype", Utility.UrlEncode(filetype))) +
					Utility.and(Utility.required("width", Utility.UrlEncode(width.ToString()))) +
					Utility.and(Utility.required("height", Utility.UrlEncode(height.ToString()))) +
					Utility.and(Utility.required("penwidth", Utility.UrlEncode(penwidth.ToString()))) +
					Utility.and(Utility.required("transparent", Utility.UrlEncode((transparent ? "Yes" : "No")))) +
					Utility.and(Utility.required("edge", Utility.UrlEncode(edge.ToString()))) +
					Utility.and(Utility.required("border", Utility.UrlEncode((border ? "Yes" : "No")))) +
					Utility.and(Utility.required("testmode", Utility.UrlEncode((testmode ? "Yes" : "No"))))
				);
			}
		}

		/// <summary>
		/// Same fields and Serialize as the download requests, but GetReceipt posts it to transURL
		/// instead of statsURL.
		/// </summary>
		public class GetReceiptRequest
		{
			public string username = "";
			public string password = "";
			public int gateid = 0;
			public GetReceiptRequest()
			{
				Clear();
			}
			public GetReceiptRequest(string Username,
									 string Password,
									 int GateId)
			{
				Clear();
				username = Username;
				password = Password;
				gateid = GateId;
			}
			public void Clear()
			{
				username = "";
				password = "";
				gateid = 0;
			}
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString())))
				);
			}
		}

		/// <summary>
		/// Adds clientid and an xml switch. The xml string is sent to the server, and
		/// GetEMVReceiptData also uses it to decide whether the reply is read as XML or as text.
		/// </summary>
		public class GetEMVReceiptDataRequest
		{
			public string username = "";
			public string clientid = "";
			public string password = "";
			public int gateid = 0;
			public string xml = "";

			public GetEMVReceiptDataRequest()
			{
				Clear();
			}
			public GetEMVReceiptDataRequest(string Username,
											string ClientId,
											string Password,
										    int GateId,
											string xml)
			{
				Clear();
				username = Username;
				clientid = ClientId;
				password = Password;
				gateid = GateId;
				this.xml = xml;
			}
			public void Clear()
			{
				username = "";
				clientid = "";
				password = "";
				gateid = 0;
				xml = "";
			}
			/// <summary>
			/// clientid goes through defaulted with a third argument chosen here: "0" when clientid
			/// is null or empty, otherwise the same encoded clientid as the second argument.
			/// Parameter order is username, password, clientid, gateid, xml.
			/// </summary>
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.defaulted("clientid", Utility.UrlEncode(clientid), (String.IsNullOrEmpty(clientid) ? "0" : Utility.UrlEncode(clientid)))) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
					Utility.and(Utility.required("xml", Utility.UrlEncode(xml)))
				);
			}
		}

		/// <summary>
		/// Delivery options for SendReceipt. The send_ fields are strings, not booleans, and
		/// Serialize passes each through Utility.yesno before encoding.
		/// </summary>
		public class SendReceiptRequest
		{
			public string username = "";
			public string password = "";
			public int gateid = 0;
			public string send_sms = "";
			public string phone = "";
			public string send_email = "";
			public string email = "";
			public string send_cc = "";
			public string ccemail = "";

			public SendReceiptRequest()
			{
				Clear();
			}
			public SendReceiptRequest(string Username,
									  string Password,
									  int GateId,
									  string Send_SMS,
									  string Phone,
									  string Send_Email,
									  string Email,
									  string Send_CC,
									  string CCEmail)
			{
				Clear();
				username = Username;
				password = Password;
				gateid = GateId;
				send_sms = Send_SMS;
				phone = Phone;
				send_email = Send_Email;
				email = Email;
				send_cc = Send_CC;
				ccemail = CCEmail;
			}
			public void Clear()
			{
				username = "";
				password = "";
				gateid = 0;
				send_sms = "";
				phone = "";
				send_email = "";
				email = "";
				send_cc = "";
				ccemail = "";
			}
			/// <summary>
			/// Order differs from field order: send_email, send_sms, send_cc, gateid, then email,
			/// phone, and the ccemail field under the parameter name cc_email. The three flags use
			/// required, while the three addresses use defaulted with "" as the third argument.
			/// </summary>
			public string Serialize()
			{
				return Utility.parameters
				(
					Utility.required("username", Utility.UrlEncode(username)) +
					Utility.and(Utility.defaulted("password", Utility.UrlEncode(password), "")) +
					Utility.and(Utility.required("send_email", Utility.UrlEncode(Utility.yesno(send_email)))) +
					Utility.and(Utility.required("send_sms", Utility.UrlEncode(Utility.yesno(send_sms)))) +
					Utility.and(Utility.required("send_cc", Utility.UrlEncode(Utility.yesno(send_cc)))) +
					Utility.and(Utility.required("gateid", Utility.UrlEncode(gateid.ToString()))) +
					Utility.and(Utility.defaulted("email", Utility.UrlEncode(email), "")) +
					Utility.and(Utility.defaulted("phone", Utility.UrlEncode(phone), "")) +
					Utility.and(Utility.defaulted("cc_email", Utility.UrlEncode(ccemail), ""))
				);
			}
		}

		/// <summary>
		/// Output of DownloadCheck. On a non-SUCCESS transport reply only response, responsecode,
		/// description and responseurl are set, and filetype, fileformat and imagedata stay "".
		/// </summary>
		public class DownloadCheckReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public string filetype = "";
			public string fileformat = "";
			public string imagedata = "";

			public string senddata = "";
			public string recvdata = "";

			public DownloadCheckReply()
			{
				Clear();
			}
			/// <summary>
			/// Strings reset to "" rather than null, so unfilled fields read as empty.
			/// </summary>
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				filetype = "";
				fileformat = "";
				imagedata = "";

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Same shape as DownloadCheckReply, filled by DownloadReceipt.
		/// </summary>
		public class DownloadReceiptReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public string filetype = "";
			public string fileformat = "";
			public string imagedata = "";

			public string senddata = "";
			public string recvdata = "";

			public DownloadReceiptReply()
			{
				Clear();
			}
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				filetype = "";
				fileformat = "";
				imagedata = "";

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Same shape as DownloadCheckReply, filled by DownloadSignature.
		/// </summary>
		public class DownloadSignatureReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public string filetype = "";
			public string fileformat = "";
			public string imagedata = "";

			public string senddata = "";
			public string recvdata = "";

			public DownloadSignatureReply()
			{
				Clear();
			}
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				filetype = "";
				fileformat = "";
				imagedata = "";

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Output of UploadCheck. datablock holds the extracted datablock element text and stays ""
		/// when the transport reply is not SUCCESS.
		/// </summary>
		public class UploadCheckReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public string datablock = "";

			public string senddata = "";
			public string recvdata = "";

			public UploadCheckReply()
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
		/// Same shape as UploadCheckReply, filled by UploadReceipt.
		/// </summary>
		public class UploadReceiptReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public string datablock = "";

			public string senddata = "";
			public string recvdata = "";

			public UploadReceiptReply()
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
		/// Same shape as UploadCheckReply, filled by UploadSignature.
		/// </summary>
		public class UploadSignatureReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public string datablock = "";

			public string senddata = "";
			public string recvdata = "";

			public UploadSignatureReply()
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
		/// image is a System.Drawing Image taken straight from the transport reply, and Clear sets
		/// it back to null. The caller receives that object, which as a System.Drawing Image holds
		/// resources released by Dispose.
		/// </summary>
		public class GetSignatureImageReply
		{
			public string response = "";
			public string responsecode = "";
			public string description = "";
			public string responseurl = "";
			public Image image;
			
			public string senddata = "";
			public string recvdata = "";

			public GetSignatureImageReply()
			{
				Clear();
			}
			public void Clear()
			{
				response = "";
				responsecode = "";
				description = "";
				responseurl = "";
				image = null;

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Filled straight from a text transport reply. responsecode is stored as a string after
		/// ToString, and receipttext is the text body.
		/// </summary>
		public class GetReceiptReply
		{
			public string response = "";
			public string responsecode = "";
			public string responseurl = "";
			public string description = "";
			public string receipttext = "";

			public string senddata = "";
			public string recvdata = "";

			public GetReceiptReply()
			{
				Clear();
			}
			public void Clear()
			{
				response = "";
				responsecode = "";
				responseurl = "";
				description = "";
				receipttext = "";

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Same fields as GetReceiptReply. In XML mode receipttext holds the datablock contents
		/// rewrapped in a datablock element; otherwise it holds the plain text body.
		/// </summary>
		public class GetEMVReceiptDataReply
		{
			public string response = "";
			public string responsecode = "";
			public string responseurl = "";
			public string description = "";
			public string receipttext = "";

			public string senddata = "";
			public string recvdata = "";

			public GetEMVReceiptDataReply()
			{
				Clear();
			}
			public void Clear()
			{
				response = "";
				responsecode = "";
				responseurl = "";
				description = "";
				receipttext = "";

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Status and info for one delivery channel, read from the nested email_result, cc_result
		/// or sms_result element.
		/// </summary>
		public class SendReceiptResult
		{
			public string status = "";
			public string info = "";
			public SendReceiptResult()
			{
				Clear();
			}
			public void Clear()
			{
				status = "";
				info = "";
			}
		}

		/// <summary>
		/// The three result objects stay null when the transport reply is not SUCCESS. On the
		/// success path all three are created whatever the server sent, so a null result means
		/// parsing never ran.
		/// </summary>
		public class SendReceiptReply
		{
			public string response = "";
			public string responsecode = "";
			public string responseurl = "";
			public string description = "";

			public SendReceiptResult email_result = null;
			public SendReceiptResult cc_result = null;
			public SendReceiptResult sms_result = null;

			public string senddata = "";
			public string recvdata = "";

			public SendReceiptReply()
			{
				Clear();
			}
			public void Clear()
			{
				response = "";
				responsecode = "";
				responseurl = "";
				description = "";

				email_result = null;
				cc_result = null;
				sms_result = null;

				senddata = "";
				recvdata = "";
			}
		}

		/// <summary>
		/// Posts to the DownloadCheck method under statsURL and always returns a new reply object.
		/// The steps are: serialize, post, copy raw traffic if debug is on, then either copy the
		/// transport status on failure or parse the XML body on SUCCESS. DownloadSignature and
		/// DownloadReceipt follow the same path.
		/// </summary>
		public DownloadCheckReply DownloadCheck(DownloadCheckRequest request, int timeout = 60)
		{
			DownloadCheckReply reply = new DownloadCheckReply();

			// The appended path starts with "/", so a statsURL ending in "/" produces a doubled
			// slash in the URL.
			string url = statsURL + "/wswebservices/images.asmx/DownloadCheck";
			string senddata = request.Serialize();
			// Zero falls back to 60, the same as the default; any other value, negative included,
			// passes to HttpPost unchanged. E.g. timeout 0 gives 60 and timeout 15 gives 15.
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			// Raw traffic is copied before the status check, so it is also available on the
			// failure path.
			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			// The comparison ignores surrounding spaces and case, so " success " counts as
			// SUCCESS. This tests the transport-level result, not the server's own response
			// element.
			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			// On success the fields come from the received XML body. reply.response is overwritten
			// with the server's response element, which may differ from the transport's SUCCESS.
			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			reply.filetype = Utility.XMLExtract(xmldata, "filetype");
			reply.fileformat = Utility.XMLExtract(xmldata, "fileformat");
			reply.imagedata = Utility.XMLExtract(xmldata, "imagedata");
			return reply;
		}

		/// <summary>
		/// Same flow as DownloadCheck, posted to the DownloadSignature method.
		/// </summary>
		public DownloadSignatureReply DownloadSignature(DownloadSignatureRequest request, int timeout = 60)
		{
			DownloadSignatureReply reply = new DownloadSignatureReply();

			string url = statsURL + "/wswebservices/images.asmx/DownloadSignature";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			reply.filetype = Utility.XMLExtract(xmldata, "filetype");
			reply.fileformat = Utility.XMLExtract(xmldata, "fileformat");
			reply.imagedata = Utility.XMLExtract(xmldata, "imagedata");
			return reply;
		}

		/// <summary>
		/// Same flow as DownloadCheck, posted to the DownloadReceipt method.
		/// </summary>
		public DownloadReceiptReply DownloadReceipt(DownloadReceiptRequest request, int timeout = 60)
		{
			DownloadReceiptReply reply = new DownloadReceiptReply();

			string url = statsURL + "/wswebservices/images.asmx/DownloadReceipt";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			reply.filetype = Utility.XMLExtract(xmldata, "filetype");
			reply.fileformat = Utility.XMLExtract(xmldata, "fileformat");
			reply.imagedata = Utility.XMLExtract(xmldata, "imagedata");
			return reply;
		}

		/// <summary>
		/// Same flow as the downloads, but on success only datablock is parsed besides the four
		/// status fields. UploadSignature and UploadReceipt differ only in method path and types.
		/// </summary>
		public UploadCheckReply UploadCheck(UploadCheckRequest request, int timeout = 60)
		{
			UploadCheckReply reply = new UploadCheckReply();

			string url = statsURL + "/wswebservices/images.asmx/UploadCheck";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			reply.datablock = Utility.XMLExtract(xmldata, "datablock");
			return reply;
		}

		/// <summary>
		/// Same flow as UploadCheck, posted to the UploadSignature method.
		/// </summary>
		public UploadSignatureReply UploadSignature(UploadSignatureRequest request, int timeout = 60)
		{
			UploadSignatureReply reply = new UploadSignatureReply();

			string url = statsURL + "/wswebservices/images.asmx/UploadSignature";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			reply.datablock = Utility.XMLExtract(xmldata, "datablock");
			return reply;
		}

		/// <summary>
		/// Same flow as UploadCheck, posted to the UploadReceipt method.
		/// </summary>
		public UploadReceiptReply UploadReceipt(UploadReceiptRequest request, int timeout = 60)
		{
			UploadReceiptReply reply = new UploadReceiptReply();

			string url = statsURL + "/wswebservices/images.asmx/UploadReceipt";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			reply.datablock = Utility.XMLExtract(xmldata, "datablock");
			return reply;
		}

		/// <summary>
		/// Uses HttpPostImage against a handler under statsURL and has no SUCCESS check. The status
		/// fields and the image are copied from the transport reply whatever its result, so callers
		/// must read response themselves.
		/// </summary>
		public GetSignatureImageReply GetSignatureImage(GetSignatureImageRequest request, int timeout = 60)
		{
			GetSignatureImageReply reply = new GetSignatureImageReply();

			string url = statsURL + "/wswebservices/GetSignatureImage.ashx";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);

			HttpPostReplyImage http_reply = Utility.HttpPostImage(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}
			reply.response = http_reply.response;
			// responsecode is converted with ToString here, while the XML-based calls store
			// extracted text.
			reply.responsecode = http_reply.responsecode.ToString();
			reply.description = http_reply.description;
			reply.responseurl = http_reply.responseurl;
			// The transport's datablock is already an Image, handed to the caller without copying
			// in this method.
			reply.image = http_reply.datablock;
			return reply;
		}

		/// <summary>
		/// Posts to transURL via HttpPostText and, like GetSignatureImage, copies the transport
		/// reply without a SUCCESS check; receipttext is the text datablock.
		/// </summary>
		public GetReceiptReply GetReceipt(GetReceiptRequest request, int timeout = 60)
		{
			GetReceiptReply reply = new GetReceiptReply();

			string url = transURL + "/wswebservices/getreceipt.asp";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);

			HttpPostReplyText http_reply = Utility.HttpPostText(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}
			reply.response = http_reply.response;
			reply.responsecode = http_reply.responsecode.ToString();
			reply.description = http_reply.description;
			reply.responseurl = http_reply.responseurl;
			reply.receipttext = http_reply.datablock;
			return reply;
		}

		/// <summary>
		/// Chooses XML or text handling from request.xml. Both branches post the same body to the
		/// same transURL address, and neither checks for SUCCESS.
		/// </summary>
		public GetEMVReceiptDataReply GetEMVReceiptData(GetEMVReceiptDataRequest request, int timeout = 60)
		{
			GetEMVReceiptDataReply reply = new GetEMVReceiptDataReply();

			string url = transURL + "/wswebservices/GetEMVReceiptData.asp";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);

			// Only "1" exactly, or "yes" in any casing, selects XML. E.g. "YES" and "Yes" do,
			// while "true" or "" fall to the text branch.
			if (request.xml == "1" || request.xml.ToLower() == "yes")
			{
				HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);
				if (debug)
				{
					reply.senddata = http_reply.senddata;
					reply.recvdata = http_reply.recvdata;
				}
				// XML mode reads the four status fields from the body rather than from the
				// transport reply.
				string xmldata = http_reply.recvdata;
				reply.response = Utility.XMLExtract(xmldata, "response");
				reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
				reply.description = Utility.XMLExtract(xmldata, "description");
				reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
				// The extracted inner content is wrapped back in datablock tags, so receipttext is
				// a single XML element.
				reply.receipttext = ("<datablock>" + Utility.XMLExtract(xmldata, "datablock") + "</datablock>");
			}
			else
			{
				// Text mode copies the status fields straight from the transport reply, as
				// GetReceipt does.
				HttpPostReplyText http_reply = Utility.HttpPostText(url, senddata, to, Proxy, UsePreconfigProxy);
				if (debug)
				{
					reply.senddata = http_reply.senddata;
					reply.recvdata = http_reply.recvdata;
				}
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode.ToString();
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				reply.receipttext = http_reply.datablock;
			}
			return reply;
		}

		/// <summary>
		/// Posts to transURL with the usual SUCCESS check. On success it reads the four status
		/// fields and then three nested result elements.
		/// </summary>
		public SendReceiptReply SendReceipt(SendReceiptRequest request, int timeout = 60)
		{
			SendReceiptReply reply = new SendReceiptReply();

			string url = transURL + "/wswebservices/sendreceipt.asp";
			string senddata = request.Serialize();
			int to = (timeout == 0 ? 60 : timeout);
			HttpPostReply http_reply = Utility.HttpPost(url, senddata, to, Proxy, UsePreconfigProxy);

			if (debug)
			{
				reply.senddata = http_reply.senddata;
				reply.recvdata = http_reply.recvdata;
			}

			// Failure returns here with email_result, cc_result and sms_result still null.
			if (http_reply.response.Trim().ToUpper() != "SUCCESS")
			{
				reply.response = http_reply.response;
				reply.responsecode = http_reply.responsecode;
				reply.description = http_reply.description;
				reply.responseurl = http_reply.responseurl;
				return reply;
			}

			string xmldata = http_reply.recvdata;
			reply.response = Utility.XMLExtract(xmldata, "response");
			reply.responsecode = Utility.XMLExtract(xmldata, "responsecode");
			reply.description = Utility.XMLExtract(xmldata, "description");
			reply.responseurl = Utility.XMLExtract(xmldata, "responseurl");
			// Each result element is first extracted as a fragment, then status and info are read
			// from that fragment, so the same tag names under different parents stay apart.
			string email_result = Utility.XMLExtract(xmldata, "email_result");
			string cc_result = Utility.XMLExtract(xmldata, "cc_result");
			string sms_result = Utility.XMLExtract(xmldata, "sms_result");
			// All three result objects are created on this path, whichever channels the request
			// asked for.
			reply.email_result = new SendReceiptResult();
			reply.email_result.status = Utility.XMLExtract(email_result, "status");
			reply.email_result.info = Utility.XMLExtract(email_result, "info");
			reply.cc_result = new SendReceiptResult();
			reply.cc_result.status = Utility.XMLExtract(cc_result, "status");
			reply.cc_result.info = Utility.XMLExtract(cc_result, "info");
			reply.sms_result = new SendReceiptResult();
			reply.sms_result.status = Utility.XMLExtract(sms_result, "status");
			reply.sms_result.info = Utility.XMLExtract(sms_result, "info");
			return reply;
		}
	}
}
