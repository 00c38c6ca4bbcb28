using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CUILib
{
    /// <summary>
    /// Background search of a folder and its subfolders for files with one of the extensions
    /// (given as "*.ext") whose name contains the text, ignoring case. SearchCompleted is raised on
    /// the worker thread, and not after StopSearch.
    /// </summary>
    public class FileSearch(string[] exts)
    {
        private readonly string[] mExts = exts;
        private CancellationTokenSource mCancel;

        public event Action SearchCompleted;

        public List<string> Files { get; private set; } = [];

        /// <summary>
        /// Number of folders searched by the last search.
        /// </summary>
        public int Folders { get; private set; }

        public void StartSearch(string folder, string text)
        {
            StopSearch();
            var cancel = mCancel = new CancellationTokenSource();
            Task.Run(() =>
            {
                List<string> files = [];
                var folders = new Stack<string>([folder]);
                int cnt = 0;
                while (folders.Count > 0 && !cancel.IsCancellationRequested)
                {
                    string dir = folders.Pop();
                    ++cnt;
                    try
                    {
                        foreach (string sub in Directory.EnumerateDirectories(dir))
                            folders.Push(sub);
                        files.AddRange(Directory.EnumerateFiles(dir).Where(f =>
                            mExts.Contains("*" + Path.GetExtension(f).ToLower()) &&
                            Path.GetFileName(f).Contains(text ?? "", StringComparison.OrdinalIgnoreCase)));
                    }
                    catch (UnauthorizedAccessException) { }
                    catch (IOException) { }
                }
                if (cancel.IsCancellationRequested) return;
                Files = files;
                Folders = cnt;
                SearchCompleted?.Invoke();
            });
        }

        public void StopSearch() => mCancel?.Cancel();
    }
}
