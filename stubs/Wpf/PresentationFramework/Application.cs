// Stand-in for part of the WPF assembly PresentationFramework, which Mono does not have. It lets
// the tests run the program's code below the windows under Mono: only the members that code
// touches there, showing no windows. Windows loads the real assembly.
using System.Windows.Threading;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs
    {
        public string[] Args { get; } = new string[0];
    }

    public class ExitEventArgs : EventArgs
    {
    }

    public class SessionEndingCancelEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The application object: the one created last is Current, and its Dispatcher is that of the
    /// thread that created it.
    /// </summary>
    public class Application : DispatcherObject
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        protected virtual void OnStartup(StartupEventArgs e)
        {
        }

        protected virtual void OnExit(ExitEventArgs e)
        {
        }

        public void Shutdown()
        {
            OnExit(new ExitEventArgs());
            Dispatcher.InvokeShutdown();
        }
    }
}
