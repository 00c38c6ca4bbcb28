/*
 * Holds display and backup preferences as plain properties over private fields, with attributes
 * attaching group, range and unit metadata. Setters only store their value, except
 * IncrementalStepSize, which also pushes it to UILib. ChangeAccess opens a user-level dialog and
 * writes the chosen role to CAMLib.Lib.UserRole.
 */
using CUILib;
using Vulcan;

namespace PelbeRex;


public class DisplaySettings
{
    private EOrientation mOrientation;
    /// <summary>
    /// Backups default to 10 days and 1 storage unit, which BackupMaximumStorage tags as GB.
    /// </summary>
    private int mBackupMaximumDays = 10;
    private int mBackupMaximumStorage = 1;
    private double mIncrementalStepSize;
    private EPLCMsgType mPLCMsgType;
    private bool mTurnOffCaptions;
    private bool miMiniPlayer = true;
    private bool miProductionPlan = false;
    private ELangCode mLangCode;
    private EThemeType mThemeType;
    private double mWidth;
    private double mHeight;

    public enum EOrientation
    {
        Landscape, Portrait
    }

    public enum EPLCMsgType
    {
        Error, WarnAndError, All
    }


    public enum EThemeType
    {
        OBVIBEX,
        FENVATOR,
        LORMETOR
    }


    [GroupSettings(1000)]
    public EOrientation Orientation { get => mOrientation; set => mOrientation = value; }
    
    public double IncrementalStepSize 
    { 
        get => mIncrementalStepSize;
        // The chained assignment stores the field, then copies the same value to UILib, so setting
        // 0.5 leaves both at 0.5.
        set => UILib.IncrementalStepSize = mIncrementalStepSize = value; 
    }

    public int BackupMaximumDays
    {
        get => mBackupMaximumDays;
        set => mBackupMaximumDays = value;
    }

    [StorageInGB]
    public int BackupMaximumStorage
    {
        get => mBackupMaximumStorage;
        set => mBackupMaximumStorage = value;
    }

    public EPLCMsgType PLCMsgType { get => mPLCMsgType;set => mPLCMsgType = value; }
    public bool TurnOffCaptions { get => mTurnOffCaptions; set => mTurnOffCaptions = value; }
    public bool MiniPlayer { get => miMiniPlayer; set => miMiniPlayer = value; }
    public bool IsProductionPlan { get => miProductionPlan; set => miProductionPlan = value; }
    public ELangCode LangCode { get => mLangCode; set => mLangCode = value; }
    public EThemeType ThemeType { get => mThemeType; set => mThemeType = value; }

    /// <summary>
    /// The setters do not clamp, so a value outside these Range bounds is stored as given.
    /// </summary>
    [GroupSettings(1009)]
    [Range(800, 1920)]
    public double Width { get => mWidth; set => mWidth = value; }

    [Range(600, 1080)]
    public double Height { get => mHeight; set => mHeight = value; }


    #region Function/Method

    [Cmd]
    [Regen]
    public void ChangeAccess()
    {
        // The role is read before the dialog so the alert can still report the old value.
        var originalAccess = CAMLib.Lib.UserRole;
            UserLevel A = new UserLevel() { Owner = CUILib.Settings.WindowOwner };
            if (A.ShowDialog() == true)
            {
                var newAccess = A.UserRole;
                CAMLib.Lib.UserRole = newAccess;
                // The role is written on every confirmed dialog, but the alert only shows when it
                // changed.
                if(newAccess!= originalAccess)
                {
                    PromptBox.Alert($"Changed access from role: {originalAccess} to {newAccess}");
            }
            }
    }
    #endregion
}
