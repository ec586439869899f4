/*
 * Carries the refusal and its limit argument back to the peer, without the write list.
 */
namespace ZalraRia.Threshold.Access;

/// <summary>The host's answer to one edit request.</summary>
public readonly struct EditReply
{
    public EditReply(EditRefusal refusal, int argument)
    {
        Refusal = refusal;
        Argument = argument;
    }

    public EditRefusal Refusal { get; }

    /// <summary>The hub limit in force when that is what refused.  Otherwise zero.</summary>
    public int Argument { get; }
}
