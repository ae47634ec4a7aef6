// Stand-in for part of the WPF assembly WindowsBase. Mono ships a WindowsBase, but its Dispatcher has
// no Invoke(Action), the form the program's code below the windows calls; the tests copy this
// assembly beside them, where Mono loads it in place of its own. Only the members that code and the
// other stand-ins touch: a dispatcher that runs the calls handed to it on its own thread, and Point.
// Windows loads the real assembly.
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// Runs the calls handed to it one at a time on its thread (the thread that first asked for
    /// CurrentDispatcher), while that thread is in Run.
    /// </summary>
    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher sCurrent;

        private readonly Thread mThread = Thread.CurrentThread;
        private readonly Queue<Action> mQueue = new Queue<Action>();
        private bool mShutdown;

        private Dispatcher()
        {
        }

        public static Dispatcher CurrentDispatcher
        {
            get { return sCurrent ?? (sCurrent = new Dispatcher()); }
        }

        /// <summary>
        /// Runs the calls handed to the current thread's dispatcher until InvokeShutdown.
        /// </summary>
        public static void Run()
        {
            Dispatcher dispatcher = CurrentDispatcher;
            while (true)
            {
                Action call;
                lock (dispatcher.mQueue)
                {
                    while (dispatcher.mQueue.Count == 0 && !dispatcher.mShutdown)
                    {
                        Monitor.Wait(dispatcher.mQueue);
                    }
                    if (dispatcher.mShutdown)
                    {
                        return;
                    }
                    call = dispatcher.mQueue.Dequeue();
                }
                call();
            }
        }

        /// <summary>
        /// Runs the callback on the dispatcher's thread and waits for it; what it throws is thrown
        /// here. On its own thread the callback runs at once; after shutdown it does not run.
        /// </summary>
        public void Invoke(Action callback)
        {
            if (mThread == Thread.CurrentThread)
            {
                callback();
                return;
            }

            ExceptionDispatchInfo error = null;
            bool done = false;
            lock (mQueue)
            {
                mQueue.Enqueue(() =>
                {
                    try
                    {
                        callback();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    lock (mQueue)
                    {
                        done = true;
                        Monitor.PulseAll(mQueue);
                    }
                });
                Monitor.PulseAll(mQueue);
                while (!done && !mShutdown)
                {
                    Monitor.Wait(mQueue);
                }
            }
            error?.Throw();
        }

        public void InvokeShutdown()
        {
            lock (mQueue)
            {
                mShutdown = true;
                Monitor.PulseAll(mQueue);
            }
        }
    }

    /// <summary>
    /// An object bound to the dispatcher of the thread that created it.
    /// </summary>
    public abstract class DispatcherObject
    {
        protected DispatcherObject()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public Dispatcher Dispatcher { get; }
    }
}

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
