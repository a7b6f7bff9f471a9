// Stand-in for a member of outside code: sqlite-net 1.11 (the only version served) no longer has
// TableQuery<T>.Select(Expression), which TALLETODatabase.GetItems calls as Select<T>(lambda).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SQLite
{
    public static class TableQuerySelect
    {
        /// <summary>Runs the query and applies the selector to each row.</summary>
        public static IEnumerable<T> Select<T>(this TableQuery<T> query, Expression<Func<T, T>> selector)
        {
            return Enumerable.Select(query, selector.Compile());
        }
    }
}
