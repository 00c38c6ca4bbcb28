using Locking.API;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace Locking.Net
{
	using OPResult = Tuple<ERR, byte[]>;

	class Client
	{
		static List<string> Errors = new List<string>();

		// increased when fixes compatibility
		public static readonly int Version = 2;
		public static OPResult Perform(OP op) { return Perform(op, new byte[] { }); }
		public static OPResult Perform(OP op, byte[] data) { return Perform(Proxy.It, op, data); }
		internal static OPResult Perform(LockUrl url, OP op, byte[] data)
		{
			using var proxy = new Proxy(url);
			return Perform(proxy.GetChannel(), op, data);
		}
		static OPResult Perform(ILockingChannel channel, OP op, byte[] data)
		{
			try
			{
				var r = channel.Perform((int)op, data.EncodeC(2));
				return Tuple.Create((ERR)r.Item1, r.Item2.DecodeC());
			}
			catch (Exception x) { RecordError(x); Proxy.ResetIfFaulted(); }
			finally { Proxy.Shutdown(); }
			return Tuple.Create(ERR.Communication, (byte[])null);
		}
		public static async Task<OPResult> PerformAsync(OP op, byte[] data)
		{
			var it = Proxy.It;
			try
			{
				var r = await it.PerformAsync((int)op, data.EncodeC(2));
				return Tuple.Create((ERR)r.Item1, r.Item2.DecodeC());
			}
			catch (Exception x) { RecordError(x); Proxy.ResetIfFaulted(); }
			finally { Proxy.Shutdown(); }
			return Tuple.Create(ERR.Communication, (byte[])null);
		}
		static void RecordError(Exception ex)
		{
			if (ex == null)
				return;
			var sb = new StringBuilder();
			sb.AppendLine("Exception: " + ex.GetType()?.ToString());
			sb.AppendLine("Msg: " + ex.Message);
			if (ex.InnerException != null)
				sb.AppendLine("Inner: " + ex.InnerException.GetType()?.ToString() + ", " + ex.InnerException.Message);
			var s = ex.StackTrace;
			if (s.Length > 2048)
				s = s.Substring(0, 2048);
			sb.AppendLine("Trace: " + s);
			sb.AppendLine();
			Errors.Add(sb.ToString());
		}
		public static string ReqVersion(int ver = 1) { return $"{Version}\n{ver}"; }

		// singleton connection mostly for efficiency
		#region Proxy
		[DebuggerStepThrough]
		[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		class Proxy : ClientBase<ILockingChannel>
		{
			internal Proxy(LockUrl url) : base(IPC.GetBinding(url), EndPoint(IPC.GetAddress(url))) { ConnectedOn = url.Type; }
			Proxy(System.ServiceModel.Channels.Binding binding, EndpointAddress addr) : base(binding, addr) { ConnectedOn = IPC.Url.Type; }
			LockUrl.EType ConnectedOn;
			static Proxy sIt = null;
			static readonly object _Sync = new object();
			public static ILockingChannel It
			{
				get
				{
					lock (_Sync)
					{
						// handles protocol change
						if (sIt != null && sIt.ConnectedOn != IPC.Url.Type)
						{
							DoShutdown(null);
							sIt = null;
						}
						if (sIt == null)
						{
							var addr = EndPoint(IPC.GetAddress());
							sIt = new Proxy(IPC.GetBinding(), addr); // default channel
						}
						ResetTimer();
						return sIt.Channel;
					}
				}
			}
			internal ILockingChannel GetChannel() { return Channel; }
			public static void Shutdown()
			{
				lock (_Sync)
				{
					if (sTimer == null)
					{
						sTimer = new Timer(DoShutdown);
						ResetTimer();
					}
				}
			}
			static Timer sTimer;
			static void ResetTimer()
			{
				lock (_Sync)
					if (sTimer != null)
						sTimer.Change(1000, 1000); // long timeout allows multiple op efficiency
			}
			static void DoShutdown(object arg)
			{
				lock (_Sync)
				{
					if (sIt != null && sIt.State == CommunicationState.Opened)
					{
						try { sIt.Close(); }
						catch { }
						finally { sIt = null; }
					}
					if (sTimer != null)
					{
						sTimer.Dispose();
						sTimer = null;
					}
				}
			}

			public static void ResetIfFaulted()
			{
				if (sIt != null && sIt.State == CommunicationState.Faulted)
					sIt = null;
			}
			static EndpointAddress EndPoint(Uri uri) { return new EndpointAddress(uri, new DnsEndpointIdentity("metadms"), null); }
		}
		#endregion Proxy
	}
}
