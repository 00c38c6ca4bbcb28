/*
 * Reads named entries from one zip file, opening the archive on first use and keeping it until
 * Dispose, after which the next Open reopens it.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;

namespace CAMLib
{
	public sealed class ZipResource : IDisposable
	{
		ZipArchive mArchive;
		string mZipFile;

		public ZipResource(string zipFileName) => mZipFile = zipFileName;
		public Stream Open(string name)
		{
			if (mArchive == null) mArchive = new ZipArchive(File.OpenRead(mZipFile));
			// Backslashes, as Path.Combine produces on Windows, become the forward slashes that
			// zip entry names use.
			var subname = name.Replace("\\", "/");
			var entry = mArchive.GetEntry(subname);
			// An exact match is tried first, then a case-insensitive scan; a missing entry returns
			// null.
			if (entry == null) entry = mArchive.Entries.FirstOrDefault(a => a.FullName.Equals(subname, StringComparison.OrdinalIgnoreCase));
			return entry?.Open();
		}
		public void Dispose()
		{
			if (mArchive != null)
			{
				mArchive.Dispose();
				mArchive = null;
			}
		}
	}
}
