/*
 * Lists notes an import can report about values it skipped.
 */
namespace ZalraRia.Threshold.Conversion;

public enum ImportNote
{
    LanguageNotImported = 0,
    FontNotImported = 1,
    HubNotFound = 2,
    CheatAppliesWhereAllowed = 3,
    InvalidValue = 4,
}
