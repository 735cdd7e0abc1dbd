using System;
using TaldeTo;

namespace Example
{
    // The TaldeTo gateway client run as a caller runs it, against the URL given (the stand-in: stubs/Gateway).
    static class TaldeToExample
    {
        public static void Run(string url)
        {
            // Both services are sent to the one URL given.
            var gateway = new TaldeTo.TaldeTo { transURL = url, statsURL = url };
            const string user = "demo", password = "demo";

            var sites = new Login(gateway).GetUserClientSite(user, password, 0, 0);
            Console.WriteLine("GetUserClientSite: " + sites.response + ", " + sites.sites.Count + " sites");

            var transact = new Transact(gateway);
            var request = new Transact.ProcessTransactionRequest(user, password);
            request.siteid = 1;
            request.transtype = "SALE";
            request.cardnumber = "4111111111111111";
            request.expmonth = "12";
            // Next year as the expiry, so the card is never expired on the day this runs.
            request.expyear = (DateTime.Today.Year + 1).ToString();
            request.amount = "19.99";
            var sale = transact.ProcessTransaction(request);
            Console.WriteLine("ProcessTransaction: " + sale.description + ", approved " + sale.approved + ", gateid " + sale.gateid + ", " + sale.cardtype + " " + sale.last4);

            var batch = transact.CloseBatch(new Transact.CloseBatchRequest(user, password, 1, ""));
            Console.WriteLine("CloseBatch: " + batch.response + ", " + batch.description);

            // Invariant culture keeps the slashes literal. Today is both the start and the end of
            // the range.
            string today = DateTime.Today.ToString("MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture);
            var history = new Reports(gateway).GetBatchHistory(new Reports.GetBatchHistoryRequest(user, password, 1, today, today));
            Console.WriteLine("GetBatchHistory: " + history.response + ", " + history.batches.Count + " batches today");

            var sessions = new Sessions(gateway);
            var session = sessions.CreateSession(new Sessions.CreateSessionRequest { username = user, password = password, clientid = 1, siteid = 1, transtype = "SALE", amount = "5.00" });
            var check = sessions.CheckSession(new Sessions.CheckSessionRequest { username = user, password = password, sessionid = session.sessionid });
            Console.WriteLine("CreateSession/CheckSession: " + session.sessionid + ", " + check.response + ", completed " + check.completed);

            // int.Parse throws if the sale returned a non-numeric gateid.
            var receipt = new Images(gateway).GetReceipt(new Images.GetReceiptRequest(user, password, int.Parse(sale.gateid)));
            Console.WriteLine("GetReceipt: " + receipt.response + Environment.NewLine + receipt.receipttext);
        }
    }
}
