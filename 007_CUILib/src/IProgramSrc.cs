using System.Collections.Generic;
using System.IO;

namespace CUILib {
    ///<summary>Provider methods for sources of folders and programs <br />e.g. local app storage</summary>
    public interface IProgramSrc {
        /// <summary>Return a list of paths relative to this source</summary>
        IEnumerable<string> Enumerate();

        //Return IEnumerable 
        IEnumerable<string> Sort(IEnumerable<string> pathsorUrls, ESortBy sort);

        /// <summary>Open a path relative to this provider. Send null to open the last checked out file</summary>
        Stream Open(string pathOrUrl);

        //Checkout specified file. May not actually be downloaded unless reason is ECheckoutReason.EditProgram
        bool Checkout(string fileName, ECheckoutReason reason);

        //Save local checked-out file contents to the server..  Delete local checked-out file.
        void Checkin(string fileName);

        /// <summary>Delete the specified file or empty folder</summary>
        void Delete(string pathOrUrl);

        /// <summary>Search for file/folder names starting with this</summary>
        IEnumerable<string> Search(string searchString);

        //Initialize
        void Init();

        //Get file details
        PgmInfo GetFileDetails(string pathOrUrl);

        //Save FUX
        void SaveFX(Flux.API.Layout lyt);

        //Sync product plan (download)
        void SyncConfig();

        //Get program name
        string GetProgramName(string pathOrUrl);

        /// <summary>
        /// done is the count processed so far; damaged defaults to 0 when the caller reports no
        /// damaged items.
        /// </summary>
        bool ReportProgress(string pathOrUrl, int done, int damaged = 0);
    }
}
