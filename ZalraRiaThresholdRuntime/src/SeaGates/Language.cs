/*
 * Builds localization tokens from keys and resolves them to display text once a Localization
 * instance exists.
 */
using System;

namespace ZalraRia.Threshold.Runtime.SeaGates;

public static class Language
{
	public static int Revision => 0;

	public static string Add(
		string key,
		string english
	)
	{
		// For example, "wf_gate" becomes "$cyribex_threshold_gate".
		return "$" + ThresholdCore.TokenPrefix +
			Key(key);
	}

	public static string Key(
		string wayfareKey
	)
	{
		// Only an exact, case-sensitive leading "wf_" is removed, and other keys pass through
		// unchanged.
		return wayfareKey.StartsWith(
			"wf_",
			StringComparison.Ordinal
		)
			? wayfareKey[3..]
			: wayfareKey;
	}
}

internal sealed class LocalWord
{
	private readonly string token;

	internal LocalWord(string token)
	{
		this.token = token;
	}

	internal string Text
	{
		get
		{
			// Before Localization exists, the raw token is returned as is.
			return global::Localization.instance == null
				? token
				: global::Localization.instance.Localize(
					token
				);
		}
	}
}
