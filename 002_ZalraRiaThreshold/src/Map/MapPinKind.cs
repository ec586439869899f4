namespace ZalraRia.Threshold.Map;

public enum MapPinKind
{
    Portal = 0,
    Hub = 1,
    Here = 2,
    Player = 3,
}
