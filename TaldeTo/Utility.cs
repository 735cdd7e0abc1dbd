/*
 * Client helpers for the TaldeTo gateway. Three public post methods share one private Post, which
 * sends a UTF-8 form body and gives back the HTTP status, the raw bytes and an error text. Each
 * post method wraps that outcome in its own reply type, holding either XML fields, an Image or
 * plain text. The other static members build the form body from name=value pieces joined by and
 * and trimmed by parameters. They also read the gateway's XML replies by plain text matching
 * rather than an XML parser, and convert strings to bool and int with fallback defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace TaldeTo {
  // What Utility.HttpPost gives back: SUCCESS or ERROR, the gateway's code, description and URL when its reply
  // carries them, and what was sent and received.
  public class HttpPostReply {
    public string response = "";
    public string responsecode = "";
    public string description = "";
    public string responseurl = "";
    public string senddata = "";
    public string recvdata = "";
  }

  // Utility.HttpPostImage's reply: the HTTP status and the image received.
  public class HttpPostReplyImage {
    public string response = "";
    public int responsecode = 0;
    public string description = "";
    public string responseurl = "";
    public string senddata = "";
    public string recvdata = "";
    public Image datablock = null;
  }

  // Utility.HttpPostText's reply: the HTTP status and the text received.
  public class HttpPostReplyText {
    public string response = "";
    public int responsecode = 0;
    public string description = "";
    public string responseurl = "";
    public string senddata = "";
    public string recvdata = "";
    public string datablock = "";
  }

  // Helpers of the gateway client: form posts, the builders of the posted parameters and the readers of the
  // gateway's XML replies.
  public static class Utility {
    public static HttpPostReply HttpPost(string url, string data, int timeout, IWebProxy proxy, bool usepreconfigproxy) {
      HttpPostReply reply = new HttpPostReply();
      reply.senddata = data ?? "";
      byte[] received;
      string error;
      int status = Post(url, reply.senddata, timeout, proxy, usepreconfigproxy, out received, out error);
      // Post always sets received, at worst to an empty array, so this decode also runs on
      // failures and recvdata keeps any error body the server sent.
      reply.recvdata = Encoding.UTF8.GetString(received);
      // With no transport error, the fields come from the body's XML. A body without a <response>
      // element still counts as SUCCESS, so a 200 reply of plain text reads as success with empty
      // code and description.
      if (error == "") {
        reply.response = XMLExtract(reply.recvdata, "response");
        if (reply.response == "") { reply.response = "SUCCESS"; }
        reply.responsecode = XMLExtract(reply.recvdata, "responsecode");
        reply.description = XMLExtract(reply.recvdata, "description");
        reply.responseurl = XMLExtract(reply.recvdata, "responseurl");
      } else {
        reply.response = "ERROR";
        // On failure, responsecode is the HTTP status as text, or "0" when no HTTP response
        // arrived at all (timeout, name lookup).
        reply.responsecode = status.ToString();
        reply.description = error;
        reply.responseurl = url;
      }
      return reply;
    }

    public static HttpPostReplyImage HttpPostImage(string url, string data, int timeout, IWebProxy proxy, bool usepreconfigproxy) {
      HttpPostReplyImage reply = new HttpPostReplyImage();
      reply.senddata = data ?? "";
      byte[] received;
      string error;
      reply.responsecode = Post(url, reply.senddata, timeout, proxy, usepreconfigproxy, out received, out error);
      // The image bytes are binary, so recvdata holds them as Base64 rather than decoded text.
      reply.recvdata = Convert.ToBase64String(received);
      if (error == "") {
        try {
          reply.datablock = Image.FromStream(new MemoryStream(received));
          reply.response = "SUCCESS";
        } catch (Exception ex) {
          // Setting error here sends a decode failure through the ERROR block below, while
          // responsecode keeps the HTTP status, e.g. 200.
          error = "Not an image: " + ex.Message;
        }
      }
      if (error != "") {
        reply.response = "ERROR";
        reply.description = error;
        reply.responseurl = url;
      }
      return reply;
    }

    public static HttpPostReplyText HttpPostText(string url, string data, int timeout, IWebProxy proxy, bool usepreconfigproxy) {
      HttpPostReplyText reply = new HttpPostReplyText();
      reply.senddata = data ?? "";
      byte[] received;
      string error;
      reply.responsecode = Post(url, reply.senddata, timeout, proxy, usepreconfigproxy, out received, out error);
      reply.recvdata = Encoding.UTF8.GetString(received);
      if (error == "") {
        reply.response = "SUCCESS";
        reply.datablock = reply.recvdata;
      } else {
        reply.response = "ERROR";
        reply.description = error;
        reply.responseurl = url;
      }
      return reply;
    }

    // Posts form data; gives the HTTP status (0 when none came back), the bytes received and "" or the error.
    private static int Post(string url, string data, int timeout, IWebProxy proxy, bool usepreconfigproxy, out byte[] received, out string error) {
      received = new byte[0];
      error = "";
      try {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        // timeout is in seconds and covers both the response wait and stream reads: 30 becomes
        // 30000 ms.
        request.Timeout = timeout * 1000;
        request.ReadWriteTimeout = timeout * 1000;
        // An explicit proxy wins. Without one, usepreconfigproxy true keeps the default system
        // proxy, and false sets Proxy to null to connect directly.
        if (proxy != null) { request.Proxy = proxy; } else if (!usepreconfigproxy) { request.Proxy = null; }
        byte[] sent = Encoding.UTF8.GetBytes(data);
        // The length is the UTF-8 byte count, not the string length: "é" counts as 2 bytes.
        request.ContentLength = sent.Length;
        using (Stream stream = request.GetRequestStream()) { stream.Write(sent, 0, sent.Length); }
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
          received = ReadAll(response);
          return (int)response.StatusCode;
        }
      } catch (WebException ex) {
        error = ex.Message;
        // An HTTP error status such as 404 or 500 arrives as a WebException that still carries the
        // response. Its status and body are returned along with the message.
        HttpWebResponse response = ex.Response as HttpWebResponse;
        if (response == null) { return 0; }
        using (response) {
          received = ReadAll(response);
          string text = Encoding.UTF8.GetString(received).Trim();
          // Only a non-empty body that does not start with "<" is added to the message. For
          // example, "The remote server returned an error: (400) Bad Request." plus ": bad
          // amount".
          if (text != "" && !text.StartsWith("<")) { error += ": " + text; }
          return (int)response.StatusCode;
        }
      } catch (Exception ex) {
        // Any other failure, such as a malformed URL, gives status 0 with an empty received.
        error = ex.Message;
        return 0;
      }
    }

    private static byte[] ReadAll(WebResponse response) {
      using (Stream stream = response.GetResponseStream())
      using (MemoryStream buffer = new MemoryStream()) {
        stream.CopyTo(buffer);
        return buffer.ToArray();
      }
    }

    public static string UrlEncode(string value) {
      // A null value is encoded as "". HttpUtility.UrlEncode writes spaces as "+".
      return HttpUtility.UrlEncode(value ?? "");
    }

    // The text between the first <tag> and the </tag> after it (tag names in any case), "" when absent.
    public static string XMLExtract(string xml, string tag) {
      if (String.IsNullOrEmpty(xml) || String.IsNullOrEmpty(tag)) { return ""; }
      // Only the exact form "<tag>" is found; an opening tag with attributes, such as <response
      // a="1">, is not.
      int start = xml.IndexOf("<" + tag + ">", StringComparison.OrdinalIgnoreCase);
      if (start < 0) { return ""; }
      // Moves past the "<" and ">" around the name. In "<response>OK</response>", start goes from
      // 0 to 10, the closing tag is at 12, and the result is "OK".
      start += tag.Length + 2;
      int end = xml.IndexOf("</" + tag + ">", start, StringComparison.OrdinalIgnoreCase);
      return end < 0 ? "" : xml.Substring(start, end - start);
    }

    public static int XMLExtractI(string xml, string tag) {
      // A missing or non-numeric value gives 0.
      return safe_str_to_int(XMLExtract(xml, tag), 0);
    }

    // Puts each element of xml whose name (in upper case) is not among skip into fields.
    public static void XMLExtractAll(string xml, Dictionary<string, string> fields, List<string> skip) {
      // Matches are lazy, do not overlap and need an opening tag without attributes. An element
      // that holds others is taken whole, so "<a><b>1</b></a>" yields only a = "<b>1</b>".
      foreach (Match m in Regex.Matches(xml ?? "", @"<(\w+)>(.*?)</\1>", RegexOptions.Singleline | RegexOptions.IgnoreCase)) {
        string name = m.Groups[1].Value;
        // Names are compared in upper case, so skip must hold upper-case names. A repeated name
        // overwrites the earlier value, with its original case as the key.
        if (!skip.Contains(name.ToUpper())) { fields[name] = m.Groups[2].Value; }
      }
    }

    // Builders of posted parameters: parameters(required(..) + and(optional(..)) + and(defaulted(..)) ..).
    public static string parameters(string list) {
      // Example: required("a","1") + and(optional("b","")) + and(defaulted("c","","9")) gives
      // "a=1&c=9". A leading "&", left when the list starts with and(...), is trimmed. Values are
      // joined as given, without URL encoding.
      return (list ?? "").TrimStart('&');
    }

    public static string required(string name, string value) {
      return name + "=" + (value ?? "");
    }

    public static string optional(string name, string value) {
      // A null or empty value drops the whole pair, name included.
      return String.IsNullOrEmpty(value) ? "" : name + "=" + value;
    }

    public static string defaulted(string name, string value, string defaultvalue) {
      // The default replaces only a null or empty value; a value of spaces is sent as is.
      return name + "=" + (String.IsNullOrEmpty(value) ? defaultvalue : value);
    }

    public static string and(string parameter) {
      // An empty piece adds nothing, so a skipped optional leaves no stray "&".
      return String.IsNullOrEmpty(parameter) ? "" : "&" + parameter;
    }

    // <name>value</name>, the value URL-encoded when encode is set (XML posted inside a form field).
    public static string xml(string name, string value, bool encode) {
      return "<" + name + ">" + (encode ? UrlEncode(value) : (value ?? "")) + "</" + name + ">";
    }

    public static string optionalxml(string name, string value) {
      // A value of only whitespace counts as absent. Unlike xml, the value is never URL-encoded.
      return String.IsNullOrWhiteSpace(value) ? "" : "<" + name + ">" + value + "</" + name + ">";
    }

    public static string yesno(string value) {
      // Anything not recognised as true, null included, gives "No".
      return safe_str_to_bool(value, false) ? "Yes" : "No";
    }

    public static string optionalyesno(string value) {
      return String.IsNullOrWhiteSpace(value) ? "" : yesno(value);
    }

    public static bool safe_str_to_bool(string value, bool defaultvalue) {
      switch ((value ?? "").Trim().ToUpper()) {
        // The spellings are compared after trimming and upper-casing, so " yes " and "On" both
        // count.
        case "Y": case "YES": case "T": case "TRUE": case "1": case "ON": return true;
        case "N": case "NO": case "F": case "FALSE": case "0": case "OFF": return false;
        default: return defaultvalue;
      }
    }

    public static int safe_str_to_int(string value, int defaultvalue) {
      int result;
      // Surrounding spaces are ignored. Overflow such as "99999999999" and empty text both give
      // the default.
      return Int32.TryParse((value ?? "").Trim(), out result) ? result : defaultvalue;
    }
  }
}
