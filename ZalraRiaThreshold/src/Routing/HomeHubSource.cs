/*
 * Lists where a home hub came from. None is zero.
 */
namespace ZalraRia.Threshold.Routing;

public enum HomeHubSource
{
    None = 0,
    Home = 1,
    Unusable = 2,
}
