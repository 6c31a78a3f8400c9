/*
 * Picks random enum values through a per-type cache of their integer values, builds value-keyed
 * dictionaries from an enum, and offers EnumHelper, a bool array holding one flag per enum member.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public static class EnumExtensions
{
	/// <summary>
	/// Public and static, so every caller shares this cache and each enum type is read from
	/// Enum.GetValues only once.
	/// </summary>
	public static Dictionary<Type, int[]> cachedEnumValues = new Dictionary<Type, int[]>(16);

	public static T RandomEnum<T>()
	where T : struct, IConvertible, IComparable, IFormattable
	{
		var t = typeof(T);
		int[] enumValues;
		if (!cachedEnumValues.TryGetValue(t, out enumValues))
		{
			// Unboxing to int works only for enums whose underlying type is int; any other
			// underlying type makes Cast throw.
			enumValues = Enum.GetValues(typeof(T)).Cast<int>().ToArray();
			cachedEnumValues.Add(t, enumValues);
		}

		var uIndex = UnityEngine.Random.Range(0, enumValues.Length);
		return Cast<T>.From(enumValues[uIndex]);
	}

	/// <summary>
	/// Takes an enum and creates a dictionary with each enum value as key and default value assigned
	/// </summary>
	public static Dictionary<T, int> ConvertToDictionary<T>(int defaultValue)
	where T : struct, IConvertible, IComparable, IFormattable
    {
        return ((T[]) Enum.GetValues(typeof(T)))
            .ToDictionary(kvp => kvp, kvp => defaultValue);
    }

    /// <summary>
    /// Flags live in an array sized to the enum's member count, indexed by the integer
    /// Cast&lt;int&gt;.From gives for each value, so values must fall in 0..count-1.
    /// </summary>
    public class EnumHelper<T>
        where T : struct, IConvertible, IComparable, IFormattable
    {
        private Type enumType;
        private bool[] activeFlags;

        public EnumHelper()
        {
            enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException("Type must be an enum.");

            activeFlags = new bool[Enum.GetValues(enumType).Length];
        }

        public bool this[T flag]
        {
            get { return HasFlag(flag); }
            set { SetFlag(flag, value); }
        }

        public void ClearFlags()
        {
            for (int i = 0; i < activeFlags.Length; i++)
            {
                activeFlags[i] = false;
            }
        }

        public void SetFlag(T flag, bool value)
        {
            activeFlags[Cast<int>.From(flag)] = value;
        }

        public void SetFlags(T[] flags, bool value)
        {
            foreach (T item in flags)
            {
                SetFlag(item, value);
            }
        }

        public bool HasFlag(T value)
        {
            return activeFlags[Cast<int>.From(value)] == true;
        }

        /// <summary>
        /// The operators change the instance they are given and return that same object, so `helper
        /// += value` mutates any other reference to it too.
        /// </summary>
        public static EnumHelper<T> operator +(EnumHelper<T> instance, T[] values)
        {
            instance.SetFlags(values, true);
            return instance;
        }

        public static EnumHelper<T> operator -(EnumHelper<T> instance, T[] values)
        {
            instance.SetFlags(values, false);
            return instance;
        }

        public static EnumHelper<T> operator +(EnumHelper<T> instance, T value)
        {
            instance.SetFlag(value, true);
            return instance;
        }

        public static EnumHelper<T> operator -(EnumHelper<T> instance, T value)
        {
            instance.SetFlag(value, false);
            return instance;
        }
    }
}
