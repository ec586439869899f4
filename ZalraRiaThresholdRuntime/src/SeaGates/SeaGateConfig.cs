/*
 * Exposes sea gate settings as values read afresh on every access. Each SeaGateValue calls its
 * reader and falls back to a fixed default if the reader throws. Settings come from
 * Plugin.Settings, or from each setting's own default while Plugin.Settings is null.
 */
using System;
using ZalraRia.Threshold.Config;

namespace ZalraRia.Threshold.Runtime.SeaGates;

public sealed class SeaGateValue<T>
{
	private readonly Func<T> read;

	internal SeaGateValue(Func<T> read, T fallback)
	{
		this.read = read;
		DefaultValue = fallback;
	}

	public T Value
	{
		get
		{
			// Any exception from the reader yields DefaultValue, so Value itself does not throw.
			try
			{
				return read();
			}
			catch (Exception)
			{
				return DefaultValue;
			}
		}
	}

	public T DefaultValue { get; }
}

public static class SeaGateConfig
{
	private static T Get<T>(
		ThresholdSetting<T> setting
	)
	{
		return Plugin.Settings == null ? setting.Default : Plugin.Settings.Get(setting);
	}

	public static bool On => ThresholdModules.Active() && Get(
		ThresholdSettings.SeaGates.Enabled
	);

	public static readonly SeaGateValue<string>
	PillarRecipe =
		new(
			() => Get(
				ThresholdSettings.SeaGates.PillarRecipe
			),
			ThresholdSettings
				.SeaGates
				.PillarRecipe
				.Default
		);

	public static readonly SeaGateValue<float>
	MinGateWidth =
		new(
			() => Math.Min(
				Get(
					ThresholdSettings
						.SeaGates
						.MinGateWidth
				),
				Get(
					ThresholdSettings
						.SeaGates
						.MaxGateWidth
				)
			),
			10f
		);

	public static readonly SeaGateValue<float>
	MaxGateWidth =
		new(
			() => Math.Max(
				Get(
					ThresholdSettings
						.SeaGates
						.MinGateWidth
				),
				Get(
					ThresholdSettings
						.SeaGates
						.MaxGateWidth
				)
			),
			15f
		);

	public static readonly SeaGateValue<float>
	MinWaterDepth =
		new(
			() => Get(
				ThresholdSettings
					.SeaGates
					.MinWaterDepth
			),
			1f
		);

	public static readonly SeaGateValue<float>
	ProtectionSeconds =
		new(
			() => Get(
				ThresholdSettings
					.SeaGates
					.ProtectionSeconds
			),
			5f
		);

	public static readonly SeaGateValue<float>
	CrewWaitSeconds =
		new(
			() => Get(
				ThresholdSettings
					.SeaGates
					.CrewWaitSeconds
			),
			20f
		);

	public static readonly SeaGateValue<bool>
	AllowRestrictedCargo =
		new(
			() => Plugin.Settings != null
				&& Plugin.Settings
					.IgnoreTeleportRestrictions,
			false
		);
}
