/*
 * Lists map image styles, with or without fog.
 */
namespace ZalraRia.Threshold.Map;

public enum MapImage
{
    GameMapWithFog = 0,
    PlainWithFog = 1,
    Plain = 2,
}
