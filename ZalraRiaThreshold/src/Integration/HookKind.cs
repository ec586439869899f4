/*
 * Lists hook targets: a method or a field.
 */
namespace ZalraRia.Threshold.Integration;

public enum HookKind
{
    Method = 0,
    Field = 1,
}
