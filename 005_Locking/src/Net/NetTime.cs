/*
 * Gives a clock that must not run backwards. It keeps a last-known time, persisted through Stg,
 * and the local clock reading at which that time was set. Between those points it advances the
 * stored time by local elapsed time. It asks network sources when the local clock is more than a
 * minute behind, or when it cannot extend from a recent value. Network sources are NTP, HTTP Date
 * headers and AzGet, queried in parallel with the first valid answer winning.
 */
using Locking.API;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Locking.Net
{
	class NetTime
	{
		const string TimeKey = "LastClockValue";

		static DateTime? sLastTime = default(DateTime?), sLocalLast = default(DateTime?);
		static readonly object _sync = new object();

		public static DateTime Now(bool iCheckClockRegress = true)
		{
			var time = DateTime.Now;
			TimeSpan diff;
			lock (_sync)
			{
				var refresh = true;
				if (sLocalLast.HasValue)
				{
					// A positive diff means the local clock is behind the stored time; for
					// example, a stored time of 12:00:00 against a local 11:58:00 gives 120 s,
					// which forces a refresh.
					diff = LastTime - time;
					// if time was reset backward, start over again
					refresh = diff.TotalSeconds > 60;
				}
				if (refresh)
				{
					// On the first call only, a stored time within two minutes before now, or any
					// time ahead of now, is taken as the anchor for extending.
					if (!sLocalLast.HasValue && LastTime > DateTime.MinValue && LastTime < DateTime.MaxValue)
					{
						// if time was set recently
						diff = time - LastTime;
						if (diff.TotalMinutes <= 2)
							sLocalLast = LastTime;
					}
					if (sLocalLast.HasValue && sLocalLast <= time)
					{
						if (sLocalLast == time)
							return LastTime;
						// For example, an anchor of 10:00:00, a stored time of 10:00:00 and a
						// local 10:01:00 give 10:01:00, which is stored and returned.
						time = LastTime.Add(time - sLocalLast.Value);
						if (LastTime < time)
						{
							LastTime = time;
							return time;
						}
					}
					// clock probably reset or dst; time to refresh
					try
					{
						time = Get();
					}
					catch { }
					// When every network source failed, the stored time is used, or the local
					// clock if nothing was stored, and a stored time ahead of the local clock
					// throws SystemClockRegressed.
					if (time == DateTime.MinValue)
					{
						// Set time to overlock to keep it at least safe.
						time = LastTime == DateTime.MaxValue ? DateTime.Now : LastTime;
						if (iCheckClockRegress)
							if (time > DateTime.Now)
								throw new LockException(ELockError.SystemClockRegressed);
					}
				}
			}
			LastTime = time;
			return time;
		}
		// Last clock value covers situation where clock is reset backwards - in which time between rebooting and getting a new lock causes it to backtrack, compromising lock times.
		// MaxValue as first value allows programmer to set system time back for debugging.
		static DateTime LastTime {
			get => sLastTime ??= Stg.Get(TimeKey, DateTime.MaxValue);
			set {
				sLastTime = value;
				sLocalLast = DateTime.Now;
				Locking.UI.ActAfter.Delay(() => Stg.Set(TimeKey, sLastTime), 0.001); // wait for messages to stop roll in
			}
		}
		/// <summary>
		/// Sources run concurrently; a task that returns MinValue is dropped and AzGet is added
		/// once, and the loop ends on the first valid result or when none remain, leaving the
		/// slower tasks running.
		/// </summary>
		static DateTime Get()
		{
			var list = new[] {
				(Func<DateTime>)(() => Get("time.windows.com", 5000)),
				() => Get("http://www.microsoft.com", 500),
				() => Get("http://www.google.com", 5000),
				() => Get("http://www.amazon.com", 5000)
			}.Select(x => Task.Run(x)).ToList();
			var result = DateTime.MinValue;
			var added = false;
			while (true)
			{
				if (list.Count == 0) break;
				var tasks = list.ToArray();
				var i = Task.WaitAny(tasks);
				result = list[i].Result;
				if (result > DateTime.MinValue)
					break;
				list.RemoveAt(i);
				// azure
				if (!added)
				{
					added = true;
					list.Add(Task.Run(AzGet));
				}
			}
			return result;
		}
		static DateTime AzGet()
		{
			try
			{
				var x = LUtil.TSNow;
				if (x <= 0L)
					return DateTime.MinValue;
				// TSNow is read as a UTC file time and converted to local time.
				return DateTime.FromFileTimeUtc(x).ToLocalTime();
			}
			catch { }
			return DateTime.MinValue;
		}
		static DateTime Get(string url, int timeout = 5000)
		{
			var time = DateTime.MinValue;
			try
			{
				time = url.StartsWith("http") ? FromWeb(url, timeout) : FromNTP(url, timeout);
			}
			catch { }
			return time;
		}
		static DateTime FromWeb(string site, int timeout)
		{
			if (timeout <= 0) timeout = 5000;
			var request = (HttpWebRequest)WebRequest.Create(site);
			request.Timeout = timeout;
			var dateString = request.GetResponse().Headers["date"];
			// AssumeUniversal reads the header as GMT and yields local time.
			var time = DateTime.ParseExact(dateString, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
			return time;
		}
		static DateTime FromNTP(string url, int timeout)
		{
			if (timeout <= 0) timeout = 5000;
			var ntpServer = url;
			var ntpData = new byte[48];
			ntpData[0] = 0x1b;
			var addresses = Dns.GetHostEntry(ntpServer).AddressList;
			var ipEndPoint = new IPEndPoint(addresses[0], 123);
			ulong fractPart;
			using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.Connect(ipEndPoint);
				socket.SendTimeout = socket.ReceiveTimeout = timeout;
				socket.Send(ntpData);
				socket.Receive(ntpData);
				socket.Close();
			}
			// Bytes 40 to 47 hold the transmit timestamp, as whole seconds since 1900 followed by
			// a 32-bit fraction; a fraction of 0x80000000 adds 500 ms.
			ulong intPartCopy = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
			fractPart = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | ntpData[47];
			var milliseconds = (intPartCopy * 1000) + ((fractPart * 1000) / 0x100000000L);
			var time = new DateTime(1900, 1, 1);
			time = time.AddMilliseconds((long)milliseconds);
			return time.ToLocalTime();
		}
	}
}
