// Stand-in for the DSS runtime (Microsoft.Dss.*, W3C.Soap), which no registry serves: only what
// RoboticsRDS names, written from its callers, and the host's part of creating and starting a service.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Services.SubscriptionManager;

namespace Microsoft.Dss.Core.Attributes
{
    public class ContractAttribute : Attribute { public ContractAttribute(string identifier) { } }
    public class DataContractAttribute : Attribute { }
    public class DataMemberAttribute : Attribute { }
    public class ServiceStateAttribute : Attribute { }
    public class SubscriptionManagerPartnerAttribute : Attribute { }

    public class ServicePortAttribute : Attribute
    {
        public ServicePortAttribute() { }
        public ServicePortAttribute(string path) { }
        public bool AllowMultipleInstances { get; set; }
    }

    public enum ServiceHandlerBehavior { Exclusive }

    public class ServiceHandlerAttribute : Attribute
    {
        public ServiceHandlerAttribute() { }
        /// <summary>
        /// The behavior argument is ignored here, and every handler runs alone on the service's one
        /// thread, whereas in DSS handlers marked Concurrent can run alongside each other and only
        /// Exclusive ones run alone.
        /// </summary>
        public ServiceHandlerAttribute(ServiceHandlerBehavior behavior) { }
    }
}

namespace Microsoft.Dss.Core.DsspHttp
{
    internal class DsspHttp { }
}

namespace W3C.Soap
{
    public class Fault { }
}

namespace Microsoft.Dss.Services.SubscriptionManager
{
    public class SubscriptionManagerPort
    {
        internal readonly List<PortSet> Subscribers = new List<PortSet>();
    }
}

namespace Microsoft.Dss.ServiceModel.Dssp
{
    public class DsspDefaultLookup { }
    public class DsspDefaultDrop { }
    public class GetRequestType { }
    public class SubscribeResponseType { }
    public class DsspServiceCreationPort { }

    public class SubscribeRequestType
    {
        /// <summary>The subscriber's port, to which each notification is posted.</summary>
        public PortSet NotificationPort { get; set; }
    }

    public class DefaultUpdateResponseType { public static readonly DefaultUpdateResponseType Instance = new DefaultUpdateResponseType(); }
    public class DefaultReplaceResponseType { public static readonly DefaultReplaceResponseType Instance = new DefaultReplaceResponseType(); }

    public abstract class DsspOperation
    {
        internal PortSet Responses;
    }

    public class DsspOperation<TBody, TResponse> : DsspOperation where TResponse : PortSet, new()
    {
        public DsspOperation() : this(default(TBody)) { }
        public DsspOperation(TBody body) : this(body, new TResponse()) { }
        public DsspOperation(TBody body, TResponse responsePort) { Body = body; ResponsePort = responsePort; }

        public TBody Body { get; set; }
        public TResponse ResponsePort { get { return (TResponse)Responses; } set { Responses = value; } }
    }

    /// <summary>Marks Get, which the runtime answers with the service state when no handler takes it.</summary>
    internal interface IGet { }

    public class Get<TBody, TResponse> : DsspOperation<TBody, TResponse>, IGet where TResponse : PortSet, new()
    {
        public Get() { }
        public Get(TBody body) : base(body) { }
        public Get(TBody body, TResponse responsePort) : base(body, responsePort) { }
    }

    public class Subscribe<TBody, TResponse> : DsspOperation<TBody, TResponse> where TResponse : PortSet, new()
    {
        public Subscribe() { }
        public Subscribe(TBody body) : base(body) { }
        public Subscribe(TBody body, TResponse responsePort) : base(body, responsePort) { }
    }

    public class Update<TBody, TResponse> : DsspOperation<TBody, TResponse> where TResponse : PortSet, new()
    {
        public Update(TBody body) : base(body) { }
    }

    public class Replace<TBody, TResponse> : DsspOperation<TBody, TResponse> where TResponse : PortSet, new()
    {
    }
}

namespace Microsoft.Dss.ServiceModel.DsspServiceBase
{
    using Microsoft.Dss.ServiceModel.Dssp;

    public class DsspServiceBase
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly PortSet mainPort;
        private readonly BlockingCollection<object> operations = new BlockingCollection<object>();

        public DsspServiceBase(DsspServiceCreationPort creationPort)
        {
            // The derived service's field initializers have run, so its main port is there.
            mainPort = (PortSet)Marked(GetType().GetFields(Members), typeof(ServicePortAttribute)).Single().GetValue(this);
        }

        /// <summary>
        /// What the runtime's host does: creates the service by its type with a creation port, has
        /// Start called on a thread of its own, and hands back the service's main port.
        /// </summary>
        public static PortSet CreateAndStart(Type serviceType)
        {
            var service = (DsspServiceBase)Activator.CreateInstance(serviceType, new DsspServiceCreationPort());
            new Thread(service.Start) { IsBackground = true }.Start();
            return service.mainPort;
        }

        /// <summary>
        /// Activates the service: from now on each operation posted to the main port goes, in the
        /// order posted, to the handler that takes its type, one at a time on the service's thread.
        /// </summary>
        protected virtual void Start()
        {
            var handlers = Marked(GetType().GetMethods(Members), typeof(ServiceHandlerAttribute))
                .ToDictionary(handler => handler.GetParameters()[0].ParameterType);
            var state = Marked(GetType().GetFields(Members), typeof(ServiceStateAttribute)).Single();
            new Thread(() =>
            {
                foreach (var operation in operations.GetConsumingEnumerable())
                    Handle(operation, handlers, state);
            }) { IsBackground = true }.Start();
            mainPort.Activate(operation =>
            {
                if (!handlers.ContainsKey(operation.GetType()) && !(operation is IGet))
                    return false;
                operations.Add(operation);
                return true;
            });
        }

        private void Handle(object operation, Dictionary<Type, MethodInfo> handlers, FieldInfo state)
        {
            try
            {
                MethodInfo handler;
                if (!handlers.TryGetValue(operation.GetType(), out handler))
                {
                    // The runtime's default Get.
                    ((DsspOperation)operation).Responses.PostUnknownType(state.GetValue(this));
                    return;
                }
                var steps = handler.Invoke(this, new[] { operation }) as IEnumerator<ITask>;
                // Here each yielded task is skipped and the iterator simply runs to its end,
                // whereas the CCR runs each yielded task and resumes the iterator only once that
                // task completes.
                while (steps != null && steps.MoveNext()) { }
            }
            catch (Exception e)
            {
                LogInfo(operation.GetType().Name + " failed: " + e.GetBaseException().Message);
            }
        }

        private static IEnumerable<T> Marked<T>(IEnumerable<T> members, Type attribute) where T : MemberInfo
        {
            return members.Where(member => member.IsDefined(attribute, false));
        }

        protected void LogInfo(string message)
        {
            Console.WriteLine(message);
        }

        protected void SubscribeHelper(SubscriptionManagerPort submgrPort, SubscribeRequestType request, PortSet responsePort)
        {
            submgrPort.Subscribers.Add(request.NotificationPort);
            responsePort.PostUnknownType(new SubscribeResponseType());
        }

        protected void SendNotification(SubscriptionManagerPort submgrPort, DsspOperation notification)
        {
            foreach (var subscriber in submgrPort.Subscribers)
                subscriber.PostUnknownType(notification);
        }
    }
}
