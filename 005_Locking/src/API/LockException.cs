/*
 * Exception carrying an ELockError; one constructor builds its message from the code, the other
 * takes a message and an optional inner exception.
 */
using System;

namespace Locking.API
{
	/// <summary>
	/// Locking system Exception
	/// </summary>
	public class LockException : ApplicationException
	{
		private ELockError mErr;
		public LockException(ELockError status) : base(status.ToS()) { Error = status; }
		public LockException(ELockError status, string msg, Exception inner = null) : base(msg, inner) { Error = status; }
		public ELockError Error { get { return mErr; } private set { mErr = value; } }
	}
}
