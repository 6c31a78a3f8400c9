using System;
using System.Linq.Expressions;
using UnityEngine;

/// <summary>
/// Conversion from S to T using a compiled expression, so numeric overflow throws OverflowException
/// instead of wrapping.
/// </summary>
public static class Cast<T>
{
    public static T From<S>(S s)
    {
        return Cache<S>.caster(s);
    }

    private static class Cache<S>
    {
        internal const string param = "";
        /// <summary>
        /// Built once for each S and T pair when first used, then reused. An invalid conversion
        /// throws there, inside the type initializer.
        /// </summary>
        internal static readonly Func<S, T> caster = Get();

        private static Func<S, T> Get()
        {
            //This method will get run only once (per set of type parameters T and S)
            var p = Expression.Parameter(typeof(S), param);
            var c = Expression.ConvertChecked(p, typeof(T));
            return Expression.Lambda<Func<S, T>>(c, p).Compile();
        }
    }
}
