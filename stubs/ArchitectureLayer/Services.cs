// Stand-in for the host framework's service layer: service bases, the services manager and the
// services that other modules answer with (declared by `answer` and `internal` project lines).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ArchitectureLayer.Architecture;

namespace ArchitectureLayer.Services
{
    public interface IServiceOwner
    {
        Kernel Kernel { get; }
    }

    /// <summary>Marker for whoever launches an asynchronous service.</summary>
    public interface IAsynchronousServiceLauncher
    {
    }

    public enum ErrorLevel
    {
        Low,
        HARMLESS
    }

    public abstract class SynchronousService
    {
        protected readonly IServiceOwner owner;
        protected readonly Kernel kernel;

        protected SynchronousService(string id, IServiceOwner owner)
        {
            Id = id;
            this.owner = owner;
            kernel = owner.Kernel;
        }

        public string Id { get; }

        public IServiceOwner Owner => owner;

        public object[] Execute(params object[] arguments) => DoExecute(arguments);

        public virtual void End(object[] arguments)
        {
        }

        protected abstract object[] DoExecute(params object[] arguments);
    }

    public abstract class InputService : SynchronousService
    {
        protected InputService(string id, IServiceOwner owner) : base(id, owner)
        {
        }

        protected override object[] DoExecute(params object[] arguments) =>
            EncodeResult(ExecuteService(DecodeParameters(arguments)));

        protected abstract object[] DecodeParameters(object[] parameters);

        protected abstract object[] ExecuteService(object[] parameters);

        protected abstract object[] EncodeResult(object[] parameters);
    }

    public abstract class AsynchronousService
    {
        protected AsynchronousService(string id, IServiceOwner owner)
        {
            Id = id;
        }

        public string Id { get; }

        /// <summary>What the service kept when it ended.</summary>
        public object[] Result { get; protected set; }

        public abstract bool Start(object[] arguments);

        public abstract bool Stop();
    }

    /// <summary>
    /// A service of another module: traces each call and end, keeps the arguments, and returns the
    /// values the project file gave it.
    /// </summary>
    public class AnswerService : SynchronousService
    {
        private readonly object[] values;

        public AnswerService(string id, IServiceOwner owner, object[] values) : base(id, owner)
        {
            this.values = values;
        }

        public List<object[]> Calls { get; } = new List<object[]>();

        public int Ends { get; private set; }

        protected override object[] DoExecute(params object[] arguments)
        {
            lock (Calls)
            {
                Calls.Add(arguments);
            }
            Trace.WriteLine($"call {Describe(owner)}{Id}({string.Join(", ", arguments.Select(a => Convert.ToString(a)))})");
            return (object[])values.Clone();
        }

        public override void End(object[] arguments)
        {
            Ends++;
            Trace.WriteLine($"end {Describe(owner)}{Id}");
        }

        private static string Describe(IServiceOwner owner) => owner is IArchitectureElement element ? element.FullId + " " : "";
    }

    public interface IServicesManager
    {
        bool SynchronousServiceRegistered(string serviceId);

        object[] ExecuteInternalService(string serviceId, object[] arguments);

        void NotifyError(ErrorLevel level, string text);

        void NotifyEvent(string name, string data);
    }

    public class ServicesManager : IServicesManager
    {
        public Dictionary<string, SynchronousService> InternalServices { get; } = new Dictionary<string, SynchronousService>();

        public List<(ErrorLevel Level, string Text)> Errors { get; } = new List<(ErrorLevel, string)>();

        public List<(string Name, string Data)> Events { get; } = new List<(string, string)>();

        public bool SynchronousServiceRegistered(string serviceId) => InternalServices.ContainsKey(serviceId);

        public object[] ExecuteInternalService(string serviceId, object[] arguments) =>
            InternalServices.TryGetValue(serviceId, out SynchronousService service)
                ? service.Execute(arguments)
                : throw new Exceptions.ServiceNotFoundException(serviceId);

        public void NotifyError(ErrorLevel level, string text)
        {
            Errors.Add((level, text));
            Trace.WriteLine($"error {level}: {text}");
        }

        public void NotifyEvent(string name, string data)
        {
            Events.Add((name, data));
            Trace.WriteLine($"event {name}: {data}");
        }
    }
}

namespace ArchitectureLayer.Services.Exceptions
{
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string serviceId) : base($"no service '{serviceId}'")
        {
        }
    }
}
