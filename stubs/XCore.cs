// Replacement for the expression helpers of Wlniao.XCore of the Wlniao framework, written from their callers.
using System;
using System.Linq.Expressions;

namespace Wlniao.XCore
{
    public static class ExpressionExtend
    {
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters[0])), left.Parameters);
        }
    }
}
