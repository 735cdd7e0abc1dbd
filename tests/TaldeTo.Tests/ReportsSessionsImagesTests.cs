/*
 * Drives Reports, Sessions and Images against a StandIn. Transactions are made with g.Sale or
 * Transact and then read back through the report, session and image calls. The report test follows
 * one sale from the open batch through search, details and the daily summary, into a closed batch
 * and its history. The session test walks one session from creation through checking, sending,
 * spawning, searching, cancelling and destroying. FormPassword checks that each client's senddata
 * form-encodes the password so that it parses back intact.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using Xunit;

namespace TaldeTo.Tests {
  public class ReportsSessionsImagesTests {
    const string User = StandIn.User, Password = StandIn.Password;
    // a password with characters that a form body reserves
    const string FormPassword = "p&ss=1+2";
    /// <summary>
    /// Today in the MM/dd/yy form the report requests take. It is used as both ends of each date
    /// range, so only this day's records count.
    /// </summary>
    static readonly string Today = DateTime.Today.ToString("MM/dd/yy");

    [Fact]
    public void Reports_SaleInOpenBatchSearchAndDetailsThenInClosedBatchAndHistory() {
      using (StandIn g = new StandIn()) {
        // The third argument makes the second transaction an AUTH. The open batch, the daily
        // summary and the batch history below leave it out, while GetOpenAuths lists it.
        Transact.ProcessTransactionReply sale = g.Sale("4111111111111111", "25.00", lastname: "O'Neil & Sons");
        Transact.ProcessTransactionReply auth = g.Sale("5454545454545454", "8.00", "AUTH");
        int gateid = int.Parse(sale.gateid);
        Reports reports = new Reports(g.Parent);

        Reports.GetOpenBatchReply open = reports.GetOpenBatch(new Reports.GetOpenBatchRequest(User, Password, 1), 0);
        Assert.Equal("SUCCESS", open.response);
        Assert.Equal(gateid, Assert.Single(open.openbatchs).gateid);
        Assert.Equal("25.00", open.openbatchs[0].amount);

        Reports.SearchTransactionsRequest search = new Reports.SearchTransactionsRequest();
        search.username = User;
        search.password = Password;
        // A last name holding an apostrophe and '&' must survive the request and the reply intact
        // to match exactly one record.
        search.lastname = "O'Neil & Sons";
        Reports.SearchTransactionsReply found = reports.SearchTransactions(search);
        Assert.Equal("1", found.recordcount);
        Assert.Equal("O'Neil & Sons", Assert.Single(found.transactions).lastname);
        Assert.Equal(gateid, found.transactions[0].gateid);
        search.password = FormPassword;
        // senddata is the body the client sent. ParseQueryString decoding it back to FormPassword
        // shows that '&', '=' and '+' were encoded.
        Assert.Equal(FormPassword, HttpUtility.ParseQueryString(reports.SearchTransactions(search).senddata)["password"]);

        Reports.GetTransactionDetailsReply details = reports.GetTransactionDetails(new Reports.GetTransactionDetailsRequest(User, Password, gateid));
        Assert.Equal("VISA", details.transaction.cardtype);
        // Details mask the card number down to its last four digits.
        Assert.Equal("XXXXXXXXXXXX1111", details.transaction.cardnumber);
        Assert.Equal("Y", details.transaction.approved);

        Reports.GetOpenAuthsReply auths = reports.GetOpenAuths(new Reports.GetOpenAuthsRequest(User, Password, 1, Today, Today), 0);
        // The auth's gateid is text in the sale reply and a number in the record, hence ToString.
        Assert.Equal(auth.gateid, Assert.Single(auths.openauths).gateid.ToString());
        Reports.GetDailySummaryReply daily = reports.GetDailySummary(new Reports.GetDailySummaryRequest(User, Password, 0, 0, 1, 1, Today, Today));
        Assert.Equal("1", daily.totaltransactions);
        // The summary shows one transaction and 25.00 net for Visa, so the 8.00 auth is not
        // counted.
        Assert.Equal("25.00", daily.netvisa);

        // Closing with a blank batch number succeeds and empties the open batch. The closed batch
        // then appears in the history with the sale's count and amount.
        Assert.Equal("SUCCESS", new Transact(g.Parent).CloseBatch(new Transact.CloseBatchRequest(User, Password, 1, "")).response);
        Assert.Empty(reports.GetOpenBatch(new Reports.GetOpenBatchRequest(User, Password, 1), 0).openbatchs);
        Reports.GetBatchHistoryReply history = reports.GetBatchHistory(new Reports.GetBatchHistoryRequest(User, Password, 1, Today, Today));
        Reports.BatchRecord batch = Assert.Single(history.batches);
        Assert.Equal("1", batch.recordcount);
        Assert.Equal("25.00", batch.amount);
        Reports.GetBatchSummaryReply summary = reports.GetBatchSummary(new Reports.GetBatchSummaryRequest(User, Password, 1, Today, Today));
        Assert.Equal("25.00", summary.amount);
        // batch.id is text in the history record but an int in the request. The closed batch's
        // record carries that batch's number as batchno.
        Reports.GetClosedBatchTransactionsReply closed = reports.GetClosedBatchTransactions(
          new Reports.GetClosedBatchTransactionsRequest(User, Password, 1, int.Parse(batch.id)));
        Assert.Equal(gateid, Assert.Single(closed.batches).gateid);
        Assert.Equal(batch.batchnumber, closed.batches[0].batchno);
      }
    }

    [Fact]
    public void Reports_CountOnlyNewestFirstUnknownAndRefused() {
      using (StandIn g = new StandIn()) {
        g.Sale("4111111111111111", "1.00");
        Transact.ProcessTransactionReply last = g.Sale("4111111111111111", "2.00");
        Reports reports = new Reports(g.Parent);
        Reports.SearchTransactionsRequest search = new Reports.SearchTransactionsRequest();
        search.username = User;
        search.password = Password;
        search.recordcountonly = true;
        // recordcountonly returns the count of both sales and no records.
        Reports.SearchTransactionsReply count = reports.SearchTransactions(search);
        Assert.Equal("2", count.recordcount);
        Assert.Empty(count.transactions);
        search.recordcountonly = false;
        search.maxrecords = 1;
        // With maxrecords 1 the single record is the later sale, so search results come newest
        // first.
        Assert.Equal(last.gateid, Assert.Single(reports.SearchTransactions(search).transactions).gateid.ToString());

        Reports.GetTransactionDetailsReply unknown = reports.GetTransactionDetails(new Reports.GetTransactionDetailsRequest(User, Password, 99));
        Assert.Equal("ERROR", unknown.response);
        Assert.Equal("No transaction 99", unknown.description);
        // An empty password is refused by the reports as well.
        Assert.Equal("ERROR", reports.GetBatchHistory(new Reports.GetBatchHistoryRequest(User, "", 1, Today, Today)).response);
      }
    }

    [Fact]
    public void Sessions_CreateCheckSendSearchSpawnCancelDestroy() {
      using (StandIn g = new StandIn()) {
        Sessions sessions = new Sessions(g.Parent);
        Sessions.CreateSessionRequest create = new Sessions.CreateSessionRequest();
        create.username = User;
        create.password = Password;
        create.clientid = 1;
        create.siteid = 1;
        create.formname = "invoice";
        create.transtype = "SALE";
        create.amount = "15.00";
        // tip and bal are read back through CheckSessionReply's own tip and bal fields, and
        // customer_ref through its userfields.
        create.userfields["customer_ref"] = "C-42";
        create.userfields["tip"] = "2.00";
        create.userfields["bal"] = "10.00";
        Sessions.CreateSessionReply created = sessions.CreateSession(create);
        string id = created.sessionid;
        Assert.Equal("SUCCESS", created.response);
        // The reply's URL is the one ShowSessionURL builds from the session id.
        Assert.Equal(sessions.ShowSessionURL(id), created.responseurl);

        Sessions.CheckSessionReply check = sessions.CheckSession(Check(id));
        Assert.Equal("SUCCESS", check.response);
        Assert.Equal(id, check.sessionid);
        Assert.Equal("No", check.completed);
        Assert.Equal("C-42", check.userfields["customer_ref"]);
        Assert.Equal("2.00", check.tip);
        Assert.Equal("10.00", check.bal);
        Assert.Equal("15.00", sessions.GetSessionFields(new Sessions.GetSessionFieldsRequest { username = User, password = Password, sessionid = id }).fields["amount"]);

        Sessions.SendSessionRequest send = new Sessions.SendSessionRequest { username = User, password = Password, sessionid = id, email = "payer@example.test", send_email = "Yes" };
        Sessions.SendSessionReply sent = sessions.SendSession(send);
        Assert.Equal("SENT", sent.email_result.status);
        // Only email was asked for, so the SMS result is NOT REQUESTED.
        Assert.Equal("NOT REQUESTED", sent.sms_result.status);

        // SpawnSession is given no credentials here and creates a session with a new id.
        Sessions.SpawnSessionReply spawned = sessions.SpawnSession(new Sessions.SpawnSessionRequest { sessionid = id, amount = "5.00" });
        Assert.NotEqual(id, spawned.sessionid);
        // MultiSession returns the multisession URL built from the server's URL, the session id
        // and the amount.
        Assert.Equal(g.Server.Url + "/soft/multisession.asp?sessionid=" + id + "&amount=2.50",
                     sessions.MultiSession(new Sessions.MultiSessionRequest { sessionid = id, amount = "2.50" }));

        Sessions.SearchSessionsRequest search = new Sessions.SearchSessionsRequest { username = User, password = Password, siteid = 1, amount = "5.00" };
        // Searching by amount 5.00 finds only the spawned session, whose site name is that of site
        // 1.
        Sessions.Session listed = Assert.Single(sessions.SearchSessions(search).sessions);
        Assert.Equal(spawned.sessionid, listed.sessionid);
        Assert.Equal("Main Street", listed.sitename);
        search.password = FormPassword;
        Assert.Equal(FormPassword, HttpUtility.ParseQueryString(sessions.SearchSessions(search).senddata)["password"]);
        search.password = Password;

        Sessions.CancelSessionRequest cancel = new Sessions.CancelSessionRequest { username = User, password = Password, sessionid = id };
        Assert.Equal("SUCCESS", sessions.CancelSession(cancel).response);
        // A second cancel of the same session is an ERROR.
        Assert.Equal("ERROR", sessions.CancelSession(cancel).response);
        search.amount = "";
        search.cancelled = "Yes";
        // With the amount filter cleared and cancelled set to Yes, only the original session is
        // found, since the spawned one was never cancelled.
        Assert.Equal(id, Assert.Single(sessions.SearchSessions(search).sessions).sessionid);

        Assert.Equal("SUCCESS", sessions.DestroySession(new Sessions.DestroySessionRequest { username = User, password = Password, sessionid = id }).response);
        Sessions.CheckSessionReply gone = sessions.CheckSession(Check(id));
        Assert.Equal("ERROR", gone.response);
        Assert.Equal("Session " + id + " not found", gone.description);
        // After DestroySession the check fails with a not-found description and an empty
        // sessionid.
        Assert.Equal("", gone.sessionid);
      }
    }

    /// <summary>
    /// Builds a CheckSessionRequest for the given session id with the shared credentials.
    /// </summary>
    static Sessions.CheckSessionRequest Check(string id) {
      return new Sessions.CheckSessionRequest { username = User, password = Password, sessionid = id };
    }

    [Fact]
    public void Images_SignatureUploadDownloadImageAndReceipt() {
      using (StandIn g = new StandIn()) {
        int gateid = int.Parse(g.Sale("4111111111111111", "25.00").gateid);
        Images images = new Images(g.Parent);
        string png;
        // A blank 40x20 bitmap saved as PNG gives real image data, so GetSignatureImage can decode
        // it and report its width.
        using (Bitmap signature = new Bitmap(40, 20))
        using (MemoryStream data = new MemoryStream()) {
          signature.Save(data, ImageFormat.Png);
          png = Convert.ToBase64String(data.ToArray());
        }
        Assert.Equal("SUCCESS", images.UploadSignature(new Images.UploadSignatureRequest(User, Password, 1, gateid, "PNG", png)).response);
        Images.DownloadSignatureReply download = images.DownloadSignature(new Images.DownloadSignatureRequest(User, Password, gateid));
        // The download returns the uploaded Base64 text unchanged, along with its file type.
        Assert.Equal(png, download.imagedata);
        Assert.Equal("PNG", download.filetype);

        Images.GetSignatureImageRequest request = new Images.GetSignatureImageRequest { username = User, password = Password, gateid = gateid, filetype = "PNG" };
        Images.GetSignatureImageReply image = images.GetSignatureImage(request);
        Assert.Equal("SUCCESS", image.response);
        Assert.Equal(40, image.image.Width);

        Images.GetReceiptReply receipt = images.GetReceipt(new Images.GetReceiptRequest(User, Password, gateid));
        Assert.Equal("SUCCESS", receipt.response);
        Assert.Contains("SALE  VISA XXXXXXXXXXXX1111", receipt.receipttext);
        Assert.Contains("AMOUNT: 25.00", receipt.receipttext);
        Assert.Contains("APPROVED", receipt.receipttext);
      }
    }

    [Fact]
    public void Images_ReceiptUploadEmvDataSendReceiptAndMissing() {
      using (StandIn g = new StandIn()) {
        Transact.ProcessTransactionRequest emv = new Transact.ProcessTransactionRequest(User, Password);
        emv.cardnumber = "4111111111111111";
        emv.expmonth = "12";
        emv.expyear = StandIn.NextYear();
        emv.amount = "3.00";
        // Replace removes the space inside the tag literal before it is sent.
        emv.emvtags = "9F0607A0000000031010500B56495341204352454449549505 0000008000".Replace(" ", "");
        int gateid = int.Parse(new Transact(g.Parent).ProcessTransaction(emv).gateid);
        Images images = new Images(g.Parent);

        // These bytes give Base64 text containing '+', which a form body would read as a space
        // unless encoded. The download matching it shows that it was encoded.
        string data = Convert.ToBase64String(new byte[] { 0xFB, 0xFF, 0xBE, 0x01 });
        Assert.Contains("+", data);
        // The upload is sent with FormPassword, and its senddata decodes back to it.
        Images.UploadReceiptReply upload = images.UploadReceipt(new Images.UploadReceiptRequest(User, FormPassword, 1, gateid, "JPG", data));
        Assert.Equal("SUCCESS", upload.response);
        Assert.Equal(FormPassword, HttpUtility.ParseQueryString(upload.senddata)["password"]);
        Assert.Equal(data, images.DownloadReceipt(new Images.DownloadReceiptRequest(User, Password, gateid)).imagedata);
        // Only a receipt was uploaded for this card sale, so there is no check image to download.
        Assert.Equal("ERROR", images.DownloadCheck(new Images.DownloadCheckRequest(User, Password, gateid)).response);

        // The last argument "1" asks for the XML form, whose aid, applabel and tvr come from the
        // emvtags sent. An empty string instead gives the text form with labelled lines.
        Images.GetEMVReceiptDataReply xml = images.GetEMVReceiptData(new Images.GetEMVReceiptDataRequest(User, "1", Password, gateid, "1"));
        Assert.Equal("SUCCESS", xml.response);
        Assert.Contains("<aid>A0000000031010</aid><applabel>VISA CREDIT</applabel><tvr>0000008000</tvr>", xml.receipttext);
        Images.GetEMVReceiptDataReply text = images.GetEMVReceiptData(new Images.GetEMVReceiptDataRequest(User, "1", Password, gateid, ""));
        Assert.Contains("APPLABEL: VISA CREDIT", text.receipttext);

        // Only the email flag is set, so the SMS result is NOT REQUESTED.
        Images.SendReceiptReply sent = images.SendReceipt(new Images.SendReceiptRequest(User, Password, gateid, "", "", "Y", "payer@example.test", "", ""));
        Assert.Equal("SENT", sent.email_result.status);
        Assert.Equal("NOT REQUESTED", sent.sms_result.status);

        // No signature was uploaded for this sale, so the reply is ERROR with responsecode 404 and
        // no image.
        Images.GetSignatureImageReply none = images.GetSignatureImage(new Images.GetSignatureImageRequest { username = User, password = Password, gateid = gateid });
        Assert.Equal("ERROR", none.response);
        Assert.Equal("404", none.responsecode);
        Assert.Null(none.image);
        // An empty password is refused for receipts too.
        Assert.Equal("ERROR", images.GetReceipt(new Images.GetReceiptRequest(User, "", gateid)).response);
      }
    }
  }
}
