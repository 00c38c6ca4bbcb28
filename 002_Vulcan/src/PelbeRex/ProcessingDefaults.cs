/*
 * Bundles six settings objects, IOSettings, CutCAMSettings, LaserCAMSettings, LaserSeqSettings,
 * WorkSupportSettings and SkeletonSettings, as plain properties over private fields. Each property
 * carries a SettingsName number: 4, 5, 7, 8, 9 and 10, with 6 absent. No field has an initializer,
 * so every property is null until a caller assigns it, and nothing checks or links the six.
 */
using Flux.API;

namespace PelbeRex;

public class ProcessingDefaults
{
    [SettingsName(4)]
    public IOSettings IOSettings
    {
        get { return mIOSettings; }
        set { mIOSettings = value; }
    } 

    [SettingsName(5)]
    public CutCAMSettings CutCAMSettings
    {
        get { return mCutCAMSettings; }
        set { mCutCAMSettings = value; }
    } 

    [SettingsName(7)]
    public LaserCAMSettings LaserCAMSettings
    {
        get { return mLaserCAMSettings; }
        set { mLaserCAMSettings = value; }
    } 

    [SettingsName(8)]
    public LaserSeqSettings LaserSeqSettings
    {
        get { return mLaserSeqSettings; }
        set { mLaserSeqSettings = value; }
    } 

    [SettingsName(9)]
    public WorkSupportSettings WorkSupportSettings
    {
        get { return mWorkSupportSettings; }
        set { mWorkSupportSettings = value; }
    } 

    [SettingsName(10)]
    public SkeletonSettings SkeletonSettings
    {
        get { return mSkeletonSettings; }
        set { mSkeletonSettings = value; }
    } 

    private IOSettings mIOSettings;
    private CutCAMSettings mCutCAMSettings;
    private LaserCAMSettings mLaserCAMSettings;
    private LaserSeqSettings mLaserSeqSettings;
    private WorkSupportSettings mWorkSupportSettings;
    private SkeletonSettings mSkeletonSettings;
}
