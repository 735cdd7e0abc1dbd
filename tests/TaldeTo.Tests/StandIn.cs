/*
 * Starts the gateway server on a port chosen by FreePort, points a TaldeTo instance's transaction
 * and statistics URLs at it with debug on, and lets tests send a sale through Transact with fixed
 * credentials. Dispose disposes the server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Gateway;

namespace TaldeTo.Tests {
  // Starts the gateway stand-in (stubs/Gateway) in-process on a free loopback port and gives the library's Parent.
  public sealed class StandIn : IDisposable {
    public readonly GatewayServer Server;
    public readonly TaldeTo Parent;
    public const string User = "clerk", Password = "secret";

    public StandIn() {
      Server = new GatewayServer(FreePort());
      Server.Start();
      Parent = new TaldeTo { transURL = Server.Url, statsURL = Server.Url, debug = true };
    }

    public static int FreePort() {
      // Binding to port 0 makes the OS pick a free loopback port. The port is read from the bound
      // endpoint, and the listener is stopped so the server can bind that port.
      TcpListener l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      int port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      return port;
    }

    public static string NextYear() {
      return (DateTime.Today.Year + 1).ToString();
    }

    // A sale through Transact, as a caller makes it.
    public Transact.ProcessTransactionReply Sale(string cardnumber, string amount, string transtype = "SALE", string lastname = "") {
      Transact.ProcessTransactionRequest request = new Transact.ProcessTransactionRequest(User, Password);
      request.siteid = 1;
      request.transtype = transtype;
      request.cardnumber = cardnumber;
      request.expmonth = "12";
      // Month 12 of next year keeps the card's expiry in the future whenever the test runs.
      request.expyear = NextYear();
      request.amount = amount;
      request.lastname = lastname;
      return new Transact(Parent).ProcessTransaction(request);
    }

    public void Dispose() {
      Server.Dispose();
    }
  }
}
