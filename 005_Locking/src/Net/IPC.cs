/*
 * Holds the process-wide lock server address and service name and turns them into the WCF endpoint
 * URI and binding, which the client proxy reads on every connection. Url reads and writes go
 * through a lock, but Service does not. SetLocalUrl switches to the local service, ResetUrl
 * returns to the default bank service, and both then replace an Any protocol with Tcp.
 */
using Locking.API;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Locking.Net
{
	static class IPC
	{
		const string LockBankService = "MetaLockBank";
		const string MetaLockService = "MetaLocker";

		static readonly object _Sync = new object();
		public static LockUrl Url { get { lock (_Sync) return sUrl; } private set { lock (_Sync) sUrl = value; } }
		public static readonly LockUrl CloudDefault = new LockUrl(
			Lib.Developer ? "localhost" : "aegis.licensing.example",
			7567);
		public static readonly LockUrl CloudAlternate = new LockUrl("lock-alternate.example", 7567);
		static LockUrl sUrl = CloudDefault; static string Service = LockBankService;
		public static Uri GetAddress(LockUrl url = null)
		{
			if (url == null) url = Url;
			var http = url.Type == LockUrl.EType.Http;
			var scheme = http ? "http" : "net.tcp";
			var port = url.Port;
			if (http) port += 10000;
			var target = url.Target;
			if (string.IsNullOrEmpty(target)) target = "localhost";
			return new Uri(scheme + "://" + target + ":" + port + "/Lanmetec/" + Service);
		}
		public static Binding GetBinding(LockUrl url = null)
		{
			if (url == null) url = Url;
			return GetBinding2(url.Type == LockUrl.EType.Http);
		}
		public static Binding GetBinding2(bool iHttp = false)
		{
			var b = iHttp ? GetHttpBinding() : (Binding)GetTcpBinding();
			// Send and receive wait up to 24 hours, and open and close never time out.
			b.SendTimeout = b.ReceiveTimeout = TimeSpan.FromHours(24);
			b.OpenTimeout = b.CloseTimeout = TimeSpan.MaxValue;
			return b;
		}
		internal static Binding GetTcpBinding()
		{
			return new NetTcpBinding() {
				Security = { Mode = SecurityMode.None },
				MaxBufferPoolSize = int.MaxValue,
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue,
				ReliableSession = { Enabled = false }, // very important to turn off session reliability! -- dropped messages, lost lock prem otherwise
				ReaderQuotas = { MaxArrayLength = int.MaxValue, MaxBytesPerRead = int.MaxValue, MaxDepth = 64, MaxNameTableCharCount = 16384, MaxStringContentLength = int.MaxValue }
			};
		}
		internal static Binding GetHttpBinding()
		{
			return new BasicHttpBinding() {
				Security = { Mode = BasicHttpSecurityMode.None },
				MaxBufferPoolSize = int.MaxValue,
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue,
				ReaderQuotas = { MaxArrayLength = int.MaxValue, MaxBytesPerRead = int.MaxValue, MaxDepth = 64, MaxNameTableCharCount = 16384, MaxStringContentLength = int.MaxValue }
			};
		}
		/// <summary>
		/// The URL is put back to CloudDefault only when the local service was selected; otherwise
		/// the current Url is kept and only its protocol is resolved.
		/// </summary>
		public static void ResetUrl()
		{
			if (Service != LockBankService)
			{
				Service = LockBankService;
				Url = CloudDefault;
			}
			ResolveAnyProtocol();
		}
		public static void SetLocalUrl(LockUrl url)
		{
			Service = MetaLockService;
			// A port of 0 becomes 5776.
			Url = new LockUrl(url.Target, url.Port == 0 ? 5776 : url.Port, url.Type);
			ResolveAnyProtocol();
		}
		/// <summary>
		/// Both branches do the same thing: an Any type becomes Tcp, keeping the target and port,
		/// and any other type is left as it is.
		/// </summary>
		static void ResolveAnyProtocol()
		{
			var url = Url;
			if (url.Type == LockUrl.EType.Any)
			{
				if (Service == LockBankService)
				{
					url = new LockUrl(url.Target, url.Port, LockUrl.EType.Tcp);
					Url = url;
				}
				else
					Url = new LockUrl(url.Target, url.Port, LockUrl.EType.Tcp);
			}
		}

	}
}
