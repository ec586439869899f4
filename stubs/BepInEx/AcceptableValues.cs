// Stand-in for the BepInEx loader's acceptable-value checks (BepInEx.Configuration): only the members this plug-in calls.
using System;

namespace BepInEx.Configuration
{
    /// <summary>What values a setting accepts.</summary>
    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType)
        {
            ValueType = valueType;
        }

        public Type ValueType { get; }

        /// <summary>The nearest accepted value.</summary>
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        /// <summary>The comment line written above the setting in the file.</summary>
        public abstract string ToDescriptionString();
    }

    /// <summary>Accepts values from MinValue to MaxValue, both included.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue == null || minValue == null || maxValue.CompareTo(minValue) < 0)
                throw new ArgumentException("The range's maximum is below its minimum.", nameof(maxValue));
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
                return MinValue;
            if (MaxValue.CompareTo(value) < 0)
                return MaxValue;
            return value;
        }

        public override bool IsValid(object value) =>
            value is T && MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

        public override string ToDescriptionString() => "# Acceptable value range: From "
            + TomlTypeConverter.ConvertToString(MinValue, typeof(T)) + " to " + TomlTypeConverter.ConvertToString(MaxValue, typeof(T));
    }
}
