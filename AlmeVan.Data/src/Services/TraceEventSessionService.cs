/*
 * Runs a real-time kernel ETW session through TraceEvent and passes its image-load and kernel
 * events on to subscribers. StartProcessing builds a new session on each call, enabling the
 * image-load, DPC and interrupt kernel keywords and wiring two private handlers that forward
 * events to ImageLoadEvent or KernelEvent. It then blocks in Process on the caller's thread until
 * StopProcessing or Dispose, called from another thread, stops the source. The _session field is
 * the only shared state, and both teardown paths unhook the handlers before disposing it.
 */
using System;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Diagnostics.Tracing.Parsers;

namespace AlmeVan.Data.Services
{
    /// <summary>
    /// Lightweight ETW session for kernel DPC/ISR monitoring using TraceEvent.
    /// </summary>
    public class TraceEventSessionService : IDisposable
    {
        /// <summary>
        /// Used as the ETW session name; the default constructor passes a fixed name, so every
        /// default instance opens the same named session.
        /// </summary>
        private readonly string _sessionName;
        private TraceEventSession? _session;
        private bool _disposed;
        private readonly object _sync = new object();

        public TraceEventSessionService() : this("DpcLatencyMonitor") { }
        public TraceEventSessionService(string sessionName)
        {
            _sessionName = sessionName;
        }

        /// <summary>
        /// Raised when a kernel module is loaded.
        /// </summary>
        public event Action<ImageLoadTraceData>? ImageLoadEvent;

        /// <summary>
        /// Raised on every kernel ETW event for DPC/ISR latency tracking.
        /// </summary>
        public event Action<Microsoft.Diagnostics.Tracing.TraceEvent>? KernelEvent;

        private void InitializeSession()
        {
            // StopOnDispose makes disposing the session also stop the kernel trace, which
            // StopProcessing relies on because it disposes without calling Stop.
            _session = new TraceEventSession(_sessionName, TraceEventSessionOptions.Create)
            {
                BufferSizeMB = 256,
                StopOnDispose = true
            };

            _session.EnableKernelProvider(
                KernelTraceEventParser.Keywords.ImageLoad |
                KernelTraceEventParser.Keywords.DeferedProcedureCalls |
                KernelTraceEventParser.Keywords.Interrupt,
                KernelTraceEventParser.Keywords.None);

            _session.Source.Kernel.ImageLoad += OnImageLoad;
            _session.Source.Kernel.All += OnKernelAll;
        }

        /// <summary>
        /// Start processing events. This blocks until the session is stopped.
        ///
        /// IMPORTANT: Process() blocks until the ETW session is stopped.
        /// Must be called on a background thread, not the main/UI thread.
        /// </summary>
        public void StartProcessing()
        {
            TraceEventSession session;
            lock (_sync)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(TraceEventSessionService));
                // An active session from an earlier start is stopped and released first, so
                // InitializeSession can create a session under the same name.
                if (_session is { IsActive: true })
                {
                    _session?.Source.StopProcessing();
                    _session.Source.Kernel.ImageLoad -= OnImageLoad;
                    _session.Source.Kernel.All -= OnKernelAll;
                    _session.Stop();
                    _session.Dispose();
                    _session = null;
                }
                InitializeSession();
                session = _session!;
            }
            // The kernel handlers, and so all subscribers, run synchronously on this thread, so a
            // slow subscriber delays the next event.
            session.Source.Process();
        }

        /// <summary>
        /// Stop processing and dispose the underlying ETW session.
        /// </summary>
        public void StopProcessing()
        {
            // A no-op when nothing is running or the service is disposed; clearing _session lets a
            // later StartProcessing build a fresh session.
            lock (_sync)
            {
                if (_session != null && !_disposed)
                {
                    _session?.Source.StopProcessing();
                    _session.Source.Kernel.ImageLoad -= OnImageLoad;
                    _session.Source.Kernel.All -= OnKernelAll;
                    _session.Dispose();
                    _session = null;
                }
            }
        }

        private void OnImageLoad(ImageLoadTraceData data)
        {
            ImageLoadEvent?.Invoke(data);
        }

        private void OnKernelAll(Microsoft.Diagnostics.Tracing.TraceEvent data)
        {
            KernelEvent?.Invoke(data);
        }

        /// <summary>
        /// Once _disposed is set here, StartProcessing throws and StopProcessing does nothing.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                if (!_disposed && _session != null)
                {
                    _session?.Source.StopProcessing();
                    _session.Source.Kernel.ImageLoad -= OnImageLoad;
                    _session.Source.Kernel.All -= OnKernelAll;
                    _session.Dispose();
                }
                _disposed = true;
            }
        }
    }
}
