/*
 * Declares the shared vocabulary of the UI library: enums for why a file is checked out, which
 * toolbar commands exist, language codes, message ids and sort orders, plus a folder-view
 * contract. None of the enum members has an explicit value, so each member's number is its
 * position in the list, counted from zero.
 */
using CAMLib;
using Flux.API;
using System;
using System.Collections.Generic;

namespace CUILib {
    /// <summary>Reason to checkout a file</summary>
    public enum ECheckoutReason {
        //open for editing
        EditProgram,

        //run program
        RunProgram,

        //render program on the run page
        RENDERING
    }

    ///<summary>commands shown on toolbars</summary>
    public enum ECmd {
        /// <summary>
        /// ECmd values follow declaration order, so inserting or reordering a member shifts the
        /// number of every member after it.
        /// </summary>
        Rename,
        Delete,
        Organize,
        /// <summary>
        /// This member still takes value 3 (Rename 0, Delete 1, Organize 2), which puts ScrollUp at
        /// 4.
        /// </summary>
        _unused_,
        ScrollUp,
        ScrollDown,
        FileManager,
        Cancel,
        Clone,
        Export,
        Import,
        Done,
        NewFolder,
        OK,
        Find,
        Replace,
        ZoomPlus,
        ZoomExtents,
        ZoomMinus,
        PanLeft,
        PanRight,
        PanUp,
        PanDown,
        
        //FUX Commands
        Save,
        Back,

        //file open dialog
        Search,
        StopSearch,
        Transfer
    };

    ///<summary>Language codes</summary>
    public enum ELangCode {
        /// <summary>
        /// Numbered in order: EN is 0, CN is 1, and so on up to JP at 5.
        /// </summary>
        EN,
        CN,
        KO,
        BR,
        ES,
        JP
    }

    ///<summary>Msg id for each language</summary>
    public enum EMsg {
        /// <summary>
        /// Message ids are numbered by position, starting at DeletePrompt = 0, so a new id added at
        /// the end leaves existing numbers unchanged.
        /// </summary>
        DeletePrompt,
        FileExists,
        InvalidName,
        Searching,
        SearchResult,
        OneFileFound,
        FilesFound,
        ImportSearchResults,
        NoFilesSelected,
        CloneFiles,
        ExportFiles,
        ExportFile,
        ExportErr,
        ExportErr2,
        ImportErr,
        ImportFiles,
        Overwrite,
        CopyFile,
        StopSearch,
        OneFileSelected,
        FilesSelected,
        FoldersFilesFound,
        NoFilesFound,
        SelectFolder,
        SortBy,
        ShowThumbnails,
        NewFolder,
        DirNotEmpty,
        ErrorLoading,
        DownloadMKSuccess,
        ValueMustBeBetweenMinAndMax,
        ValueMustbeGreaterThanMin,
        ValueMustbeLesserThanMax,
        KORDownloadErr,
        KORDownloadDone,
        KORFileMissing,
        AxisName,
        Close,
        ExportFileExists,
        ImportProdPlanErr,
        ImportProdPlanErr2,
        OnePPShouldBeActive,
        CopyFileErr,
        KORDownloadErr2,
        ImportProdPlanErr3,
        OpenFile,
        ChooseExportFolder,
        ImportPage,
        ExportPage,
        Overwrite35
    };

    ///<summary>Sort order</summary>
    public enum ESortBy {
        //alphabetical a-z
        AtoZ,

        //alphabetical z-a
        ZtoA,

        //recently modified first
        Newest,

        //oldest first
        Oldest
    }

    /// <summary>
    /// No access modifier is given, so the interface is internal to this assembly.
    /// </summary>
    interface IFolderView {
        bool AllowMultipleSelection { get; set; }
        Tuple<int, int> CellSizeWithThumbnails { get; }
        /// <summary>
        /// Set-only, unlike the thumbnail cell size, which is get-only.
        /// </summary>
        Tuple<int, int> CellSizeWithoutThumbnails { set; }
        string SelectedFile { get; set; }
        /// <summary>
        /// Read-only sequence, alongside the single read-write SelectedFile.
        /// </summary>
        IEnumerable<string> SelectedFiles { get; }
    }
}
