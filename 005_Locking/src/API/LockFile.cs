/*
 * Wraps a local file path as a lock source with overridable read, write, timestamp and delete
 * operations.
 */
using System;
using System.IO;

namespace Locking.API
{
	/// <summary>
	/// A locally stored data src.
	/// </summary>
	public class LockFile : ILockSrc
	{
		internal readonly string Path;
		public LockFile(string path) { Path = path; }
		public virtual bool Exists { get { return File.Exists(Path); } }
		public virtual byte[] Read() { return Exists ? File.ReadAllBytes(Path) : null; }
		public virtual DateTime GetWriteTime() { return File.GetLastWriteTime(Path); }
		public virtual void Write(byte[] data) { File.WriteAllBytes(Path, data); }
		/// <summary>
		/// Any failure to delete is reported as false instead of throwing.
		/// </summary>
		public virtual bool Delete() { try { File.Delete(Path); return true; } catch { return false; } }
	}
}
