/*
 * Bindable model of one production plan entry, holding a program name, its list of
 * ProductionPlanInfo rows, sheet text and a state. Only State and IsSelected raise
 * PropertyChanged; Program, Info and SheetInfo are plain fields, so replacing them sends no
 * notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelbeRex;

public class ProductionPlan : INotifyPropertyChanged
{
    private EState mState;
    private string mProgram;
    private List<ProductionPlanInfo> mInfo;
    private bool miSelected;
    private string mSheetInfo;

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

    public List<ProductionPlanInfo> Info
    {
        get => mInfo;
        set => mInfo = value;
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

    public string SheetInfo
    {
        get => mSheetInfo;
        set => mSheetInfo = value;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the setter of State raises the
    /// event with "State".
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public enum EState
    {
        Active, NotActive
    }
}
