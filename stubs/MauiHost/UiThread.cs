// Stands in for the MAUI platform: the one UI thread, its dispatcher and its timers.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace MauiHost;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int pending;

    /// <summary>Exceptions that escaped the app's handlers (async void ones land here).</summary>
    public ConcurrentQueue<Exception> Errors { get; } = new();

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            // Here an exception from an action is logged, kept in Errors and the loop goes on,
            // where on a device an unhandled UI-thread exception ends the app.
            try { action(); }
            catch (Exception e) { Errors.Enqueue(e); Console.Error.WriteLine(e); }
            finally { Interlocked.Decrement(ref pending); }
        }
    }

    /// <summary>Nothing queued or running on the UI thread.</summary>
    public bool Idle => Volatile.Read(ref pending) == 0;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref pending);
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    /// <summary>
    /// Every thread gets this one dispatcher here, unlike MAUI, which gives null on a thread that
    /// has no dispatcher.
    /// </summary>
    public IDispatcher? GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    /// <summary>Runs a function on the UI thread and hands back its result.</summary>
    public Task<T> Invoke<T>(Func<T> function)
    {
        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try { result.SetResult(function()); }
            catch (Exception e) { result.SetException(e); }
        });
        return result.Task;
    }

    public Task Invoke(Action action) => Invoke(() => { action(); return true; });

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer? timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => ui.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        void OnTick()
        {
            if (timer is null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
