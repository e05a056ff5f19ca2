/*
 * Keeps one process-wide stack of cleanup delegates and runs them when the application domain
 * unloads or the process exits. The static constructor creates the lock before the singleton, and
 * the singleton's constructor subscribes SingletonDomainUnload to both events. AddHandler pushes
 * delegates under that lock, and the unload handler invokes them newest first, since a Stack
 * enumerates from the top.
 */
namespace b
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Security;
    using System.Threading;

    internal class ModuleUninitializer : System.Collections.Stack
    {
        internal static ModuleUninitializer _ModuleUninitializer;
        private static object @lock;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool flag = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // Passing flag by ref lets the finally block release the lock only if Enter
                // actually took it.
                Monitor.Enter(@lock, ref flag);
                // PrepareDelegate readies the handler for a constrained execution region before
                // shutdown calls it.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool flag = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);
                System.Collections.IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    // If a handler throws, the loop ends and the handlers below it on the stack do
                    // not run, but the finally blocks still release the lock.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler) enumerator.Current)(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
