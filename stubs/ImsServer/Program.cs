// Stand-in for an IMS metadata server: a plain replacement so the publisher can be run; not the real product.
using System;
using System.Threading;

namespace Stubs
{
	internal static class Program
	{
		// ImsServer <port>: serves until Ctrl+C.
		private static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: ImsServer <port>");
				return 2;
			}
			ImsServer server = new ImsServer(port);
			server.Start();
			Console.WriteLine("IMS server at http://127.0.0.1:{0}/ root docid {1}; Ctrl+C stops it", port, server.RootDocId);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
