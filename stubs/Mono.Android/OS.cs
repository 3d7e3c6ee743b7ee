// Stand-in for Mono.Android (Xamarin.Android, no registry serves it): Android.OS, the one UI thread and the build.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }

    public enum BuildVersionCodes { Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    // The main thread: runs posted work one item at a time, with a SynchronizationContext so that awaits come back to it.
    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        long lastWork;
        volatile bool busy;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Interlocked.Exchange(ref lastWork, clock.ElapsedMilliseconds);
            queue.Add(action);
        }

        public void PostDelayed(Action action, long delayMillis) => Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => Post(action));

        // Runs the function on this thread and waits for it (inline when already on it); its exception is rethrown here.
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrentThread)
                return function();
            var done = new TaskCompletionSource<T>();
            Post(() => { try { done.SetResult(function()); } catch (Exception e) { done.SetException(e); } });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        // How long the thread has had nothing to do (zero while it works or has work waiting).
        public TimeSpan IdleTime => busy || queue.Count > 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(clock.ElapsedMilliseconds - Interlocked.Read(ref lastWork));

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                busy = true;
                try { action(); }
                catch (Exception e) { Android.App.ActivityThread.Crash(e); }
                finally
                {
                    Interlocked.Exchange(ref lastWork, clock.ElapsedMilliseconds);
                    busy = false;
                }
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly Looper looper;
            public MainContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
