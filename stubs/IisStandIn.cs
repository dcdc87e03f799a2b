// IIS stand-in: does the host's part for GodIisFireWall.dll, as IIS's ISAPI filter would. It
// creates DataProcessing, initializes it with the DLL's path written as Windows writes it, passes
// each request on 127.0.0.1:PORT to Monitor, sends the block page or a short page of its own, and
// calls Dispose when it is stopped (SIGTERM or SIGINT; stubs/iisreset restarts it).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;
using anticcfirewall;

class IisStandIn
{
	static int Main(string[] args)
	{
		string AppPath = Path.GetDirectoryName(typeof(DataProcessing).Assembly.Location) + @"\GodIisFireWall.dll";
		DataProcessing filter = new DataProcessing();
		if (!filter.Initialize(AppPath))
		{
			Console.Error.WriteLine("DataProcessing.Initialize(" + AppPath + ") returned false: no Data\\data.xml, or not Windows Server 2003.");
			return 1;
		}
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
		listener.Start();
		Thread stopper = new Thread(delegate ()
		{
			UnixSignal.WaitAny(new UnixSignal[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) });
			listener.Stop();
		});
		stopper.IsBackground = true;
		stopper.Start();
		Console.WriteLine("IIS stand-in listening on http://127.0.0.1:" + args[0] + "/");
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				break;
			}
			HttpListenerRequest request = context.Request;
			int q = request.RawUrl.IndexOf('?');
			bool HeadOff;
			string page = filter.Monitor("1", request.Url.AbsolutePath, q < 0 ? "" : request.RawUrl.Substring(q + 1),
				request.Headers["Cookie"] ?? "", request.RemoteEndPoint.Address.ToString(), request.Url.Host, request.HttpMethod, out HeadOff);
			if (!HeadOff)
				page = "<html><body>IIS stand-in: " + WebUtility.HtmlEncode(request.Url.AbsolutePath) + "</body></html>";
			byte[] body = Encoding.UTF8.GetBytes(page);
			context.Response.ContentType = "text/html; charset=utf-8";
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
		filter.Dispose();
		return 0;
	}
}
