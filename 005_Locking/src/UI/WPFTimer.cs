using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;

namespace Locking.UI;

/// <summary> Delay action execution until no more requests have been received in a timespan.
/// </summary>
static class ActAfter
  {

  /// <summary>
  /// Keyed by delegate equality, so repeated calls with the same method and target share one timer.
  /// </summary>
  static Dictionary<Action, SlidingTimer> sActive = new Dictionary<Action, SlidingTimer>();

  /// <summary> Delay a call to act for a time controlled by sliding window duration in
  /// seconds. Call Delay as often as desired. As long as call to Delay happen in quick
  /// succession so as to overlap with the previous timespan, no calls to the action will
  /// occur until the timespan thereafter has elapsed since the last call.
  /// Once the execution elapses, it will not be executed again even if the system is
  /// still receiving a high stream of new calls.
  /// </summary>
  /// <param name="act">Call to execute after timespan.</param>
  /// <param name="sec">Timespan to allow to know no more calls are coming.</param>
  public static void Delay( Action act, double sec = 0.1, int maxResets = int.MaxValue,
                            Dispatcher disp = null )
    {
    // For example, sec = 0.1 gives 100 ms; fractions of a millisecond are truncated.
    int ms = (int)(1000 * sec);

    SlidingTimer T;
    lock (sActive)//Protect against multiple threads trying to fetch the same
      {
      sActive.TryGetValue( act, out T );
      }
    // When maxResets is reached, neither branch runs: the call is ignored and the timer fires on
    // its existing schedule.
    if (T != null && T.SlideCount < maxResets)
      {
      //Have active and not reached max: slide end time & return.
      T.Slide();
      return;
      }

    if (T == null)
      {
      //New: Begin operation.
      disp ??= Application.Current?.Dispatcher;//Not passed: Work out dispatcher to use.
      // The dispatcher timer runs act on the UI thread; the thread timer runs it on a pool thread.
      var t = disp == null ? (SlidingTimer)new ThreadTimer( act, ms ) 
                         : (SlidingTimer)new WPFTimer  ( act, ms, disp );
      lock (sActive) { sActive[act] = t; }
      }
    }



  /// <summary> Cancel an outstanding delayed action.
  /// </summary>
  /// <param name="act">Original method reference supplied to Delay.</param>
  public static void Cancel( Action act )
    {
    SlidingTimer T;
    lock (sActive) { sActive.TryGetValue( act, out T ); }
    if (T != null) { T.Stop(); }
    }



  /// <summary> Inheritors provide a timing mechanism to fire action after a delay.
  /// </summary>
  abstract class SlidingTimer
    {
    public int SlideCount;

    /// <summary> Inheritors should perform:
    /// - Stop current timing,
    /// - SlideCount++
    /// - Start the remaining duration.
    /// </summary>
    public abstract void Slide();



    protected Action mAct;//Action to invoke.

    protected SlidingTimer( Action act ) { mAct = act; }
    public abstract void Start();//Must be called!



    /// <summary> Can override and dispose if needed. This is the final stop exit point
    /// after which the action will be fired. Base implementation removes this from
    /// active timer collection.
    /// </summary>
    public virtual void Stop()
      {
      // Removes the entry so the next Delay call for the same action starts a fresh timer.
      lock (sActive) { sActive.Remove( mAct ); }
      }
    }//end class SlidingTimer



  /// <summary> Thread based timing mechanism.
  /// </summary>
  class ThreadTimer : SlidingTimer
    {
    private System.Threading.Timer mTimer;
    private int mDelay;



    public ThreadTimer( Action act, int ms ) : base( act )
      {
      mAct = act;
      mDelay = ms;
      Start();
      }



    /// <summary>
    /// The full delay is restarted instead of the remaining time, so the action fires ms after the
    /// last Slide.
    /// </summary>
    public override void Slide() { SlideCount++; StopTimer(); Start(); }
    public override void Start()
      {
      if (mTimer == null)
        { mTimer = new System.Threading.Timer( Timer_Tick, null, mDelay, Timeout.Infinite ); }
      }
    public override void Stop() { StopTimer(); base.Stop(); }
    private void StopTimer()
      {
      if (mTimer != null) { mTimer.Dispose(); }
      mTimer = null;
      }



    private void Timer_Tick( object state )
      {
      // The entry is removed before act runs, so a Delay made from inside act schedules a new run.
      Stop();
      mAct();
      }
    }//end class ThreadTimer



  /// <summary> WPF dispatcher based timing mechanism.
  /// </summary>
  class WPFTimer : SlidingTimer
    {
    private DispatcherTimer mTimer;



    public WPFTimer( Action act, int ms, Dispatcher disp ) : base( act )
      {
      mAct = act;
      // Background priority lets the tick wait behind input and rendering work.
      mTimer = new DispatcherTimer( DispatcherPriority.Background, disp )
        { Interval = System.TimeSpan.FromMilliseconds( ms ) };
      mTimer.Tick += Timer_Tick;
      Start();
      }
    /// <summary>
    /// Stopping and then starting resets the interval, so the next tick is a full interval after
    /// this call.
    /// </summary>
    public override void Slide() { SlideCount++; mTimer.Stop(); mTimer.Start(); }
    public override void Start() { mTimer.Start(); }



    public override void Stop()
      {
      mTimer.Stop();

      // Unhooking here stops the timer from firing again after Stop and releases the reference to
      // this instance.
      mTimer.Tick -= Timer_Tick;//Unhook self.
      base.Stop();
      }
    void Timer_Tick( object sender, System.EventArgs e )
      {
      Stop();
      mAct();
      }
    }//end class WPFTimer

  }//end static class ActAfter
