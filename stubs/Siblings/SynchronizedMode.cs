// Stand-in for the drive module's synchronized-mode loop: an asynchronous service that runs
// BeforeRun, then DoOneStep and a wait, again and again in the background until it is stopped,
// then AfterRun, whose array it keeps as its result.
using System.Threading;
using ArchitectureLayer.Services;
using log4net;

namespace ATV71Dtm.Drive.DeviceServices.Common.Connect
{
    public class SynchronizedModeManager
    {
        private volatile bool stopRequested;

        public bool IsStopSynchronizedModeRequested => stopRequested;

        public void RequestStop(bool stop) => stopRequested = stop;
    }

    public abstract class SynchronizedModeAsynchronousServiceLoopBase : AsynchronousService
    {
        private readonly ManualResetEventSlim stopSignal = new ManualResetEventSlim(false);
        private Thread loop;
        private int waitTime;

        protected SynchronizedModeAsynchronousServiceLoopBase(string id, IServiceOwner owner) : base(id, owner)
        {
        }

        protected SynchronizedModeManager SynchronizedModeManager { get; } = new SynchronizedModeManager();

        protected ILog SynchronizedModeDebugLogger { get; } = LogManager.GetLogger("Dtm.Drive.SynchronizedMode");

        /// <summary>The wait after each step, in milliseconds (-1: until stopped).</summary>
        protected void ChangeWaitTime(int milliseconds) => waitTime = milliseconds;

        public virtual bool BeforeRun(params object[] arguments) => true;

        public virtual object[] AfterRun(bool interupted, params object[] arguments) => new object[] { true };

        protected abstract void DoOneStep();

        /// <summary>Puts the value first in the result; false when the result has no room.</summary>
        protected bool UpdateServiceReturnResult(object[] result, object value)
        {
            if (result == null || result.Length == 0)
            {
                return false;
            }
            result[0] = value;
            return true;
        }

        public override bool Start(object[] arguments)
        {
            if (loop != null)
            {
                return false;
            }
            SynchronizedModeManager.RequestStop(false);
            stopSignal.Reset();
            if (!BeforeRun(arguments))
            {
                return false;
            }
            loop = new Thread(() =>
            {
                while (!SynchronizedModeManager.IsStopSynchronizedModeRequested)
                {
                    DoOneStep();
                    stopSignal.Wait(waitTime);
                }
                Result = AfterRun(true, arguments);
            }) { IsBackground = true };
            loop.Start();
            return true;
        }

        public override bool Stop()
        {
            if (loop == null)
            {
                return false;
            }
            SynchronizedModeManager.RequestStop(true);
            stopSignal.Set();
            loop.Join();
            loop = null;
            return true;
        }
    }
}
