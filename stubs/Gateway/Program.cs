// Stand-in for the TaldeTo payment gateway's web services (NOT the real gateway): a small HTTP server on
// 127.0.0.1 that answers the endpoints the TaldeTo client library (TaldeTo) posts to, in the forms that the
// library's own reply parsing reads. Replies are computed from the request and from what it holds in memory
// (see GatewayServer.cs). Start: mono Gateway.exe <port>   (then give the library http://127.0.0.1:<port>)
using System;
using System.Threading;

namespace Gateway {
  static class Program {
    static int Main(string[] args) {
      int port;
      if (args.Length < 1 || !Int32.TryParse(args[0], out port)) {
        Console.WriteLine("usage: Gateway <port>   (listens on http://127.0.0.1:<port>/)");
        return 1;
      }
      GatewayServer server = new GatewayServer(port);
      server.Start();
      Console.WriteLine("TaldeTo gateway stand-in listening on " + server.Url + "/");
      Thread.Sleep(Timeout.Infinite);
      return 0;
    }
  }
}
