using System;
using System.Collections.Generic;
using System.Reflection;

public static class ReflectionUtilities
{
	/// <summary>
	/// Equality comparer for Type keys: two keys match only if they are the same type, so a
	/// subclass never matches its base.
	/// </summary>
	public sealed class TypeComparer : IEqualityComparer<Type>
	{
		public static readonly TypeComparer Comparer = new TypeComparer();

		private TypeComparer()
		{
		}

		public bool Equals(Type x, Type y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(Type obj)
		{
			return obj.GetHashCode();
		}
	}

	/// <summary>
	/// The assembly that holds the game's own types.
	/// </summary>
	public static Assembly GetGameAssembly()
	{
		return typeof(ReflectionUtilities).Assembly;
	}

	/// <summary>
	/// Sets an instance field by name, public or not, declared on the object's type or on any of
	/// its base types, so a private field of a base class is found too. A name that matches no
	/// field is ignored.
	/// </summary>
	public static void SetPrivateFieldOnObject(object target, string fieldName, object value)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(fieldName, flags);
			if (field != null)
			{
				field.SetValue(target, value);
				return;
			}
		}
	}
}
