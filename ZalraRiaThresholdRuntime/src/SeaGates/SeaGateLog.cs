/*
 * Tags sea gate messages with a shared prefix and sends them to Plugin.Log at verbose, warning or
 * error level, dropping them when no log exists.
 */
namespace ZalraRia.Threshold.Runtime.SeaGates;

public static class SeaGateLog
{
	public static void LogInfo(string message)
	{
		Plugin.Log?.Verbose(
			"Threshold sea gates: " + message
		);
	}

	public static void LogWarning(
		string message
	)
	{
		Plugin.Log?.Warning(
			"Threshold sea gates: " + message
		);
	}

	public static void LogError(
		string message
	)
	{
		Plugin.Log?.Error(
			"Threshold sea gates: " + message
		);
	}
}
