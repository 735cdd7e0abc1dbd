/*
 * Runs Login and Transact against a StandIn, building each client from g.Parent, and checks the
 * parsed replies. These cover user settings, clients, and sites with their ecc, cer and cgw
 * blocks, then a sale with its completion, a surcharge quote and a batch close. A check sale
 * follows, along with the refused, declined and unreachable cases. The last test needs no StandIn
 * and only checks how requests serialize into form bodies.
 */
using System;
using Xunit;

namespace TaldeTo.Tests {
  public class LoginTransactTests {
    [Fact]
    public void Login_ReadsSettingsClientsAndSitesWithTheirBlocks() {
      using (StandIn g = new StandIn()) {
        Login login = new Login(g.Parent);
        Login.GetUserSettingsReply settings = login.GetUserSettings(StandIn.User, StandIn.Password);
        Assert.Equal("SUCCESS", settings.response);
        Assert.True(settings.allowsale);
        Assert.False(settings.viewotherusers);
        Assert.Equal(1, settings.defaultsiteid);
        Assert.Equal("Welcome, clerk", settings.messageline1);

        Login.GetUserClientsReply clients = login.GetUserClients(StandIn.User, StandIn.Password);
        Assert.Equal(2, clients.clients.Count);
        Assert.Equal("Stand-in Second Co", clients.clients[1].company);

        // Client 1 has two sites, and client 2, asked for below, has one.
        Login.GetUserClientSiteReply reply = login.GetUserClientSite(StandIn.User, StandIn.Password, 1, 0);
        Assert.Equal("SUCCESS", reply.response);
        Assert.Equal(2, reply.sites.Count);
        Login.Site store = reply.sites[0], web = reply.sites[1];
        Assert.Equal(1, store.clientid);
        Assert.Equal("SIM000001", store.merchantid);
        Assert.Equal("1 Main Street", store.address);
        Assert.Equal("3.00", store.surcharge_percent);
        Assert.Equal("Y", store.ecc.active);
        Assert.Equal("ECC000001", store.ecc.certegy_merchant_id);
        Assert.Equal("CER000001", store.cer.merchantid);
        // Blocks with no data still come back as objects holding empty strings, as store.cgw and
        // web.ecc show, so their fields read without null checks.
        Assert.Equal("", store.cgw.defaultseccode);
        Assert.Equal(2, web.siteid);
        Assert.True(web.level3indicator);
        Assert.Equal("WEB", web.cgw.defaultseccode);
        Assert.Equal("", web.ecc.active);

        Assert.Single(login.GetUserClientSite(StandIn.User, StandIn.Password, 2, 0).sites);
      }
    }

    [Fact]
    public void Login_RefusedOrUnreachableGivesTheErrorReply() {
      using (StandIn g = new StandIn()) {
        Login.GetUserSettingsReply refused = new Login(g.Parent).GetUserSettings(StandIn.User, "");
        Assert.Equal("ERROR", refused.response);
        Assert.Equal("Invalid username or password", refused.description);
        Assert.False(refused.allowsale);
      }
      // This client is built outside the using block, from a port that StandIn.FreePort() gives.
      // The failed call comes back as an ERROR reply, not an exception, with a description and an
      // empty clients list.
      Login offline = new Login("http://127.0.0.1:" + StandIn.FreePort(), "");
      Login.GetUserClientsReply down = offline.GetUserClients(StandIn.User, StandIn.Password, 5);
      Assert.Equal("ERROR", down.response);
      Assert.NotEqual("", down.description);
      Assert.Empty(down.clients);
    }

    [Fact]
    public void Transact_SaleCompletionSurchargeAndCloseBatch() {
      using (StandIn g = new StandIn()) {
        Transact transact = new Transact(g.Parent);
        Transact.ProcessTransactionRequest request = new Transact.ProcessTransactionRequest(StandIn.User, StandIn.Password);
        request.siteid = 1;
        request.transtype = "SALE";
        // Track 1 data whose expiry is the last two digits of NextYear() followed by month 12, so
        // the card has not expired.
        request.trackdata = "%B4111111111111111^DOE/JANE^" + StandIn.NextYear().Substring(2) + "121010000000000?";
        request.amount = "10.00";
        request.gratuity = "2.00";
        request.zip = "62701";
        request.emvtags = "9F02060000000010009F2701809F2608AABBCCDDEEFF0011";
        Transact.ProcessTransactionReply sale = transact.ProcessTransaction(request);
        Assert.Equal("SUCCESS", sale.response);
        Assert.Equal("Y", sale.approved);
        Assert.Equal("VISA", sale.cardtype);
        Assert.Equal("1111", sale.last4);
        Assert.Equal("DOE", sale.lastname);
        // approvedamt is amount plus gratuity: 10.00 + 2.00 = 12.00. The gratuity also comes back
        // as tip.
        Assert.Equal("12.00", sale.approvedamt);
        Assert.Equal("2.00", sale.tip);
        Assert.Equal("Z", sale.avsreply);
        Assert.Equal("8A023030", sale.emvreplytags);
        Assert.NotEqual("", sale.gateid);

        Transact.ProcessTransactionCompletionRequest completion = new Transact.ProcessTransactionCompletionRequest();
        completion.username = StandIn.User;
        completion.password = StandIn.Password;
        // The completion names the sale by its gateid, which the sale reply carries as text.
        completion.gateid = int.Parse(sale.gateid);
        completion.emvtags = "9B02E800";
        Assert.Equal("SUCCESS", transact.ProcessTransactionCompletion(completion).response);

        Transact.GetSurchargeRequest surcharge = new Transact.GetSurchargeRequest();
        surcharge.username = StandIn.User;
        surcharge.password = StandIn.Password;
        surcharge.siteid = 1;
        surcharge.cardnumber = "5454545454545454";
        surcharge.amount = "100.00";
        Transact.GetSurchargeReply fee = transact.GetSurcharge(surcharge);
        // Site 1's surcharge_percent is 3.00, as the Login test shows. 3% of 100.00 is 3.00, so
        // the quoted amount is 103.00.
        Assert.Equal("3.00", fee.surcharge);
        Assert.Equal("103.00", fee.amount);

        Transact.CloseBatchReply batch = transact.CloseBatch(new Transact.CloseBatchRequest(StandIn.User, StandIn.Password, 1, "77"));
        Assert.Equal("SUCCESS", batch.response);
        Assert.Equal("1", Utility.XMLExtract(batch.datablock, "RecordCount"));
        // The batch total is the sale's amount, 10.00, not its approvedamt of 12.00.
        Assert.Equal("10.00", Utility.XMLExtract(batch.datablock, "Amount"));
        Assert.Equal("77", Utility.XMLExtract(batch.datablock, "BatchNumber"));
        // Closing again finds the batch empty, because the first close took the only sale. A blank
        // batch number on its own is accepted when a sale is open, as the Reports test shows.
        Transact.CloseBatchReply empty = transact.CloseBatch(new Transact.CloseBatchRequest(StandIn.User, StandIn.Password, 1, ""));
        Assert.Equal("ERROR", empty.response);
      }
    }

    [Fact]
    public void Transact_CheckSaleReadsTheEccResponsesAdditionalFields() {
      using (StandIn g = new StandIn()) {
        // There is no card or track data here: routeno, accountno and checkno make this a check
        // sale, and last4 comes from the account number.
        Transact.ProcessTransactionRequest request = new Transact.ProcessTransactionRequest(StandIn.User, StandIn.Password);
        request.routeno = "011000015";
        request.accountno = "000123456789";
        request.checkno = "1001";
        request.amount = "42.50";
        Transact.ProcessTransactionReply check = new Transact(g.Parent).ProcessTransaction(request);
        Assert.Equal("Y", check.approved);
        Assert.Equal("CHECK", check.cardtype);
        Assert.Equal("6789", check.last4);
        Assert.Equal("25.00", check.returncheckservicecharge);
        // The field name matches in any case, as REFERENCENUMBER shows. A field the response lacks
        // gives an empty string.
        Assert.Equal("Bank 011000015", check.GetAdditionalField("financialinstitution"));
        Assert.Equal("ECC" + check.gateid, check.GetAdditionalField("REFERENCENUMBER"));
        Assert.Equal("00", check.GetAdditionalField("responsecode"));
        Assert.Equal("CHECK ACCEPTED", check.GetAdditionalField("message1"));
        Assert.Equal("", check.GetAdditionalField("thirdpartyref"));
      }
    }

    [Fact]
    public void Transact_RefusedUnreachableAndDeclined() {
      using (StandIn g = new StandIn()) {
        // An empty password is refused before processing, giving ERROR with approved E and no
        // gateid.
        Transact.ProcessTransactionRequest nopassword = new Transact.ProcessTransactionRequest(StandIn.User, "");
        nopassword.cardnumber = "4111111111111111";
        nopassword.amount = "5.00";
        Transact.ProcessTransactionReply denied = new Transact(g.Parent).ProcessTransaction(nopassword);
        Assert.Equal("ERROR", denied.response);
        Assert.Equal("E", denied.approved);
        Assert.Equal("", denied.gateid);

        // 4111111111111112 fails the Luhn check digit that 4111111111111111 passes. The request
        // itself goes through, so response is SUCCESS while approved is N, and the decline still
        // gets a gateid.
        Transact.ProcessTransactionReply declined = g.Sale("4111111111111112", "5.00");
        Assert.Equal("SUCCESS", declined.response);
        Assert.Equal("N", declined.approved);
        Assert.Equal("DECLINED: invalid card number", declined.description);
        Assert.NotEqual("", declined.gateid);
      }
      Transact offline = new Transact("http://127.0.0.1:" + StandIn.FreePort(), "");
      Transact.ProcessTransactionReply down = offline.ProcessTransaction(new Transact.ProcessTransactionRequest(StandIn.User, StandIn.Password), 5);
      Assert.Equal("ERROR", down.response);
      Assert.Equal("E", down.approved);
    }

    [Fact]
    public void Requests_SerializeTheirParametersAndXml() {
      // Fields go out in a fixed order and form-encoded: the space in "a b" becomes '+' and '&'
      // becomes %26. Empty fields are still sent as name=.
      Assert.Equal("username=a+b&password=p%26q&clientid=0&siteid=7",
                   new Login.GetUserClientSiteRequest("a b", "p&q", 0, 7).Serialize());
      Assert.Equal("username=u&password=&siteid=1&batchnumber=",
                   new Transact.CloseBatchRequest("u", "", 1, "").Serialize());

      Transact.ProcessTransactionRequest sale = new Transact.ProcessTransactionRequest("", "pw");
      sale.kiosk = "y";
      sale.readerpresent = "false";
      sale.amount = "1.00";
      sale.industry_specifics.Add("roomnumber", "12");
      string sent = sale.Serialize();
      // With an empty username the body starts at password. The rest of the fields travel as XML
      // inside XMLData.
      Assert.StartsWith("password=pw&XMLData=", sent);
      // Replacing '+' before unescaping turns form-encoded spaces back into spaces, while an
      // encoded %2B still comes out as '+'. UnescapeDataString alone leaves '+' as it is.
      string xml = Uri.UnescapeDataString(sent.Substring("password=pw&XMLData=".Length).Replace('+', ' '));
      Assert.StartsWith("<request><clientid>0</clientid>", xml);
      // The values "y" and "false" come out as Yes and No. Unset fields such as pinpadpresent and
      // cardnumber are left out, and industry_specifics entries follow the standard fields.
      Assert.Contains("<kiosk>Yes</kiosk><readerpresent>No</readerpresent>", xml);
      Assert.DoesNotContain("<pinpadpresent>", xml);
      Assert.DoesNotContain("<cardnumber>", xml);
      Assert.EndsWith("<roomnumber>12</roomnumber></request>", xml);
    }
  }
}
