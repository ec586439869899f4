// Stand-in for the Crucible framework's operation registry and request client (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>The operations registered in this process, by id.</summary>
    public sealed class OperationRegistry
    {
        private readonly Dictionary<string, Registered> operations = new Dictionary<string, Registered>(StringComparer.Ordinal);

        internal sealed class Registered(ProductRegistration product, object codec, Func<AuthorityContext, object, object> handler)
        {
            internal ProductRegistration Product { get; } = product;
            internal object Codec { get; } = codec;
            internal Func<AuthorityContext, object, object> Handler { get; } = handler;
        }

        public IDisposable Register<TRequest, TReply>(ProductRegistration product, OperationDescriptor descriptor,
            IOperationCodec<TRequest, TReply> codec, Func<AuthorityContext, TRequest, OperationExecution<TReply>> handler)
        {
            if (product == null || !product.IsActive)
                throw new InvalidOperationException("An active product registration is required.");
            if (descriptor == null || codec == null || handler == null)
                throw new ArgumentNullException(descriptor == null ? nameof(descriptor) : codec == null ? nameof(codec) : nameof(handler));
            return Disposal.Keep(operations, descriptor.Id,
                new Registered(product, codec, (context, request) => handler(context, (TRequest)request)));
        }

        internal Registered Find(string id)
        {
            Registered entry;
            return id != null && operations.TryGetValue(id, out entry) ? entry : null;
        }

    }

    /// <summary>
    /// Sends a request to the authority. In this one process the authority is here: the request is
    /// encoded, decoded, handled, and the reply encoded and decoded again, as over the wire.
    /// </summary>
    public sealed class RequestClient
    {
        /// <summary>How long a request waits for its reply before it ends as failed.</summary>
        public const double ReplySeconds = 10;

        private readonly OperationRegistry operations;
        private readonly List<(double Due, Action GiveUp)> waiting = new List<(double, Action)>();

        internal RequestClient(OperationRegistry operations)
        {
            this.operations = operations;
        }

        /// <summary>
        /// Where each request comes from, as the host says: the peer id of a client's connection, whose requests
        /// arrive at the server from it, or 0 for this process's own player.
        /// </summary>
        public Func<long> Sender { get; set; }

        /// <summary>Replies are lost on the way back, as on a failing network; the host sets it.</summary>
        public bool LosesReplies { get; set; }

        public Task<OperationResult<TReply>> InvokeAsync<TRequest, TReply>(string operationId, TRequest request,
            CancellationToken cancellation)
        {
            if (cancellation.IsCancellationRequested)
                return Task.FromCanceled<OperationResult<TReply>>(cancellation);
            OperationResult<TReply> result = Invoke<TRequest, TReply>(operationId, request);
            if (!LosesReplies)
                return Task.FromResult(result);
            TaskCompletionSource<OperationResult<TReply>> lost = new TaskCompletionSource<OperationResult<TReply>>();
            waiting.Add((UnityEngine.Time.realtimeSinceStartupAsDouble + ReplySeconds, () => lost.TrySetResult(Failed<TReply>("No reply came."))));
            return lost.Task;
        }

        /// <summary>Each frame: a request whose reply did not come in time ends as failed.</summary>
        public void Update()
        {
            double now = UnityEngine.Time.realtimeSinceStartupAsDouble;
            foreach ((double Due, Action GiveUp) overdue in waiting.Where(w => w.Due <= now).ToList())
            {
                waiting.Remove(overdue);
                overdue.GiveUp();
            }
        }

        private OperationResult<TReply> Invoke<TRequest, TReply>(string operationId, TRequest request)
        {
            OperationRegistry.Registered entry = operations.Find(operationId);
            if (entry == null || !entry.Product.IsActive)
                return Failed<TReply>("No active operation " + operationId + ".");
            if (entry.Codec is not IOperationCodec<TRequest, TReply> codec)
                return Failed<TReply>(operationId + " does not carry these request and reply types.");
            try
            {
                byte[] sent = codec.EncodeRequest(request);
                SessionSnapshot session = Plugin.Session;
                long sender = Sender?.Invoke() ?? 0;
                AuthorityContext context = sender == 0
                    ? new AuthorityContext(session, true, "0", session.IsAuthority)
                    : new AuthorityContext(session, false, sender.ToString(CultureInfo.InvariantCulture), IsAdmin(sender));
                OperationExecution<TReply> execution = (OperationExecution<TReply>)entry.Handler(context, codec.DecodeRequest(sent));
                if (!execution.Accepted)
                    return new OperationResult<TReply>(OperationState.Rejected, default, execution.Reason);
                byte[] answer = codec.EncodeReply(execution.Reply);
                return new OperationResult<TReply>(OperationState.Completed, codec.DecodeReply(answer), "");
            }
            catch (Exception e)
            {
                return Failed<TReply>(e.GetType().Name + ": " + e.Message);
            }
        }

        // A peer is an admin when its host name is on the game's admin list.
        private static bool IsAdmin(long peer)
        {
            string host = ZNet.instance?.GetPeer(peer)?.m_socket?.GetHostName();
            return host != null && ZNet.instance.IsAdmin(host);
        }

        private static OperationResult<TReply> Failed<TReply>(string reason)
            => new OperationResult<TReply>(OperationState.Failed, default, reason);
    }
}
