// Stand-in for the Crucible framework's operation types (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>An operation's name and version, as every peer declares it.</summary>
    public sealed record OperationDescriptor(string Id, Version Version);

    /// <summary>How an operation's request and reply travel as bytes.</summary>
    public interface IOperationCodec<TRequest, TReply>
    {
        byte[] EncodeRequest(TRequest value);
        TRequest DecodeRequest(byte[] bytes);
        byte[] EncodeReply(TReply value);
        TReply DecodeReply(byte[] bytes);
    }

    public enum OperationState
    {
        /// <summary>The authority ran the operation and replied.</summary>
        Completed,
        /// <summary>The authority's handler refused the request.</summary>
        Rejected,
        /// <summary>No such operation, an inactive product, or an error on the way.</summary>
        Failed,
    }

    /// <summary>What the asking side gets back.</summary>
    public sealed record OperationResult<TReply>(OperationState State, TReply Reply, string Reason);

    /// <summary>What the authority's handler decides.</summary>
    public sealed class OperationExecution<TReply>
    {
        private OperationExecution(bool accepted, TReply reply, string reason)
        {
            Accepted = accepted;
            Reply = reply;
            Reason = reason;
        }

        public bool Accepted { get; }
        public TReply Reply { get; }
        public string Reason { get; }

        public static OperationExecution<TReply> Success(TReply reply) => new OperationExecution<TReply>(true, reply, "");
        public static OperationExecution<TReply> Rejected(string reason) => new OperationExecution<TReply>(false, default, reason);
    }

    /// <summary>Who asked, as the authority sees it.</summary>
    public sealed class AuthorityContext
    {
        internal AuthorityContext(SessionSnapshot session, bool isLocal, string senderId, bool isAdmin)
        {
            Session = session;
            IsLocal = isLocal;
            SenderId = senderId;
            IsAdmin = isAdmin;
        }

        public SessionSnapshot Session { get; }
        public bool IsLocal { get; }
        /// <summary>The sender's peer id in decimal.</summary>
        public string SenderId { get; }
        public bool IsAdmin { get; }
        /// <summary>The handler changed the world for this request.</summary>
        public bool DecisionMade { get; private set; }

        public void MarkDecisionMade() => DecisionMade = true;
    }
}
