using System;

namespace Locking.API
{
	/// <summary>
	/// Marker for server access types to a one-time upload src - typically a server url
	/// </summary>
	public interface ILockSrc { }
	/// <summary>
	/// Refers to a specific locking bank by host name
	/// </summary>
	public class LockUrl : ILockSrc
	{
		/// <summary>
		/// Port 0 means no port given; SetLocalUrl substitutes a local default.
		/// </summary>
		public LockUrl(string target = "localhost", int port = 0, EType type = EType.Any) { Target = target; Port = port; Type = type; }
		public string Target { get; private set; }
		public int Port { get; private set; }
		public EType Type { get; private set; }
		public enum EType { Any, Tcp, Http }
		/// <summary>
		/// Hash uses Target only, so URLs that differ only in port or type hash alike.
		/// </summary>
		public override int GetHashCode() { return Target.GetHashCode(); }
	}
}
