/*
 * Declares two enums: a five-stage jump state and a three-way clearance result.
 */
namespace ZalraRia.Threshold.Runtime.SeaGates;

public enum JumpState {
    None,
    Frozen,
    Moved,
    Settled,
    Choosing
}

enum Clearance {
    Clear,
    Wait,
    Blocked
}
