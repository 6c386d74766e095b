// Stand-in for the WhereBulkContains of Z.EntityFramework.Extensions.EFCore, which is not served here:
// a filter keeping the rows whose named property is one of the keys.
using System.Linq.Expressions;

namespace Z.EntityFramework.Extensions
{
}

namespace Microsoft.EntityFrameworkCore
{
    public static class WhereBulkContainsStandInExtensions
    {
        public static IQueryable<T> WhereBulkContains<T, TKey>(this IQueryable<T> query, IEnumerable<TKey> keys, string propertyName)
        {
            var row = Expression.Parameter(typeof(T), "row");
            var property = Expression.Property(row, propertyName);
            var values = typeof(Enumerable).GetMethod(nameof(Enumerable.Cast))!.MakeGenericMethod(property.Type).Invoke(null, [keys])!;
            var list = typeof(Enumerable).GetMethod(nameof(Enumerable.ToList))!.MakeGenericMethod(property.Type).Invoke(null, [values])!;
            // Keys go in as a constant list, not through the library's temporary table.
            var contains = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), [property.Type], Expression.Constant(list), property);
            return query.Where(Expression.Lambda<Func<T, bool>>(contains, row));
        }
    }
}
