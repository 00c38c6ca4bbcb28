/*
 * Bindable row of a production plan, tracking a program's state, actual and target counts, content
 * lines, selection and the sheet loading settings attached to it. State, Actual, Target and
 * IsSelected raise PropertyChanged from their setters. Program, Contents and SheetLoadInfo are
 * assigned silently, and SheetLoadInfo itself is a plain settings holder with no change
 * notification. A listener therefore sees only the four notifying properties change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelbeRex;
public class ProductionPlanInfo : INotifyPropertyChanged
{
    private EState mState;
    private string mProgram;
    private ushort mActual;
    private ushort mTarget;
    private string[] mContents;
    private bool miSelected;
    private SheetLoadInfo mSheetLoadInfo;

    public EState State
    {
        get => mState;
        set
        {
            mState = value;
            NotifyPropertyChanged();
        }
    }

    public string Program
    {
        get => mProgram;
        set => mProgram = value;
    }

    /// <summary>
    /// Actual and Target are ushort, so each stays within 0 to 65535; each assignment notifies,
    /// even when the new value equals the old one.
    /// </summary>
    public ushort Actual
    {
        get => mActual;
        set
        {
            mActual = value;
            NotifyPropertyChanged();
        }
    }

    public ushort Target
    {
        get => mTarget;
        set
        {
            mTarget = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The array is exposed by reference; changing an element or assigning a new array raises no
    /// PropertyChanged.
    /// </summary>
    public string[] Contents
    {
        get => mContents;
        set => mContents = value;
    }

    public bool IsSelected
    {
        get => miSelected;
        set
        {
            miSelected = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Assigning a new SheetLoadInfo is not announced, and edits made to its fields are not
    /// announced either.
    /// </summary>
    public SheetLoadInfo SheetLoadInfo
    {
        get => mSheetLoadInfo;
        set => mSheetLoadInfo = value;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Same pattern as ProductionPlan: the property name comes from CallerMemberName, so each
    /// setter reports itself.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Types

    /// <summary>
    /// Separate from ProductionPlan.EState, which has only Active and NotActive; the two enums share
    /// a name but are not interchangeable.
    /// </summary>
    public enum EState
    {
        Pending,
        Completed,
        Processing,
        Paused
    }
    #endregion
}

#region Components

/// <summary>
/// Plain settings holder: stack numbers, four suction cup group strings, peeling type, detector
/// setting and sheet thickness. None of its setters raise events.
/// </summary>
public class SheetLoadInfo
{
    private byte mLoadingStackNum;
    private byte mUnloadingStackNum;
    private string mSuctioncupGroupNum1;
    private string mSuctioncupGroupNum2;
    private string mSuctioncupGroupNum3;
    private string mSuctioncupGroupNum4;
    /// <summary>
    /// PeelingType and DoubleSheetDetector are stored as raw bytes; this class gives them no
    /// meaning or range check.
    /// </summary>
    private byte mPeelingType;
    private byte mDoubleSheetDetector;
    private float mSheetThickness;

    public byte LoadingStackNum
    {
        get => mLoadingStackNum;
        set => mLoadingStackNum = value;
    }

    public byte UnloadingStackNum
    {
        get => mUnloadingStackNum;
        set => mUnloadingStackNum = value;
    }

    public string SuctioncupGroupNum1
    {
        get => mSuctioncupGroupNum1;
        set => mSuctioncupGroupNum1 = value;
    }

    public string SuctioncupGroupNum2
    {
        get => mSuctioncupGroupNum2;
        set => mSuctioncupGroupNum2 = value;
    }

    public string SuctioncupGroupNum3
    {
        get => mSuctioncupGroupNum3;
        set => mSuctioncupGroupNum3 = value;
    }

    public string SuctioncupGroupNum4
    {
        get => mSuctioncupGroupNum4;
        set => mSuctioncupGroupNum4 = value;
    }

    public byte PeelingType
    {
        get => mPeelingType;
        set => mPeelingType = value;
    }

    public byte DoubleSheetDetector
    {
        get => mDoubleSheetDetector;
        set => mDoubleSheetDetector = value;
    }

    public float SheetThickness
    {
        get => mSheetThickness;
        set => mSheetThickness = value;
    }
}

#endregion
