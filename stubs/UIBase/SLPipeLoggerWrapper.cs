// Stand-in for the maker's UIBase logging library, which sends the tool's log to the host process and
// can't be had. With a non-zero host process id, the program's Trace output goes to standard error,
// tagged with that id, until Dispose; with 0 it does nothing.
using System;
using System.Diagnostics;

namespace UIBase.Controller
{
    public class SLPipeLoggerWrapper : IDisposable
    {
        private readonly TraceListener listener;

        public SLPipeLoggerWrapper(uint processId)
        {
            if (processId == 0) return;
            listener = new TaggedListener("[" + processId + "] ");
            Trace.Listeners.Add(listener);
        }

        public void Dispose()
        {
            if (listener != null) Trace.Listeners.Remove(listener);
        }

        private class TaggedListener : ConsoleTraceListener
        {
            private readonly string tag;

            public TaggedListener(string tag) : base(true)
            {
                this.tag = tag;
            }

            public override void WriteLine(string message)
            {
                base.WriteLine(tag + message);
            }
        }
    }
}
