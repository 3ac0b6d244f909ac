using System;
using System.Data.SQLite;
using System.Globalization;

namespace BelsaRio.InherentViscosity.Data.Contexts
{
    /// <summary>
    /// The EF6 canonical functions DbFunctions.TruncateTime and DbFunctions.DiffMinutes, which the
    /// SQLite provider passes through by name, supplied to SQLite as functions of those names.
    /// System.Data.SQLite stores a DateTime as ISO8601 text ("yyyy-MM-dd HH:mm:ss.FFFFFFF").
    /// </summary>
    public static class SqliteFunctions
    {
        /// <summary>
        /// Registers the functions for every connection opened afterwards.
        /// </summary>
        public static void Register()
        {
            SQLiteFunction.RegisterFunction(typeof(TruncateTime));
            SQLiteFunction.RegisterFunction(typeof(DiffMinutes));
        }

        private static DateTime? ToDateTime(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }

            return value is DateTime dateTime ? dateTime : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date at midnight, as ISO8601 text in the form the provider writes, so that two
        /// truncated values compare as dates.
        /// </summary>
        [SQLiteFunction(Name = "TruncateTime", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class TruncateTime : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return ToDateTime(args[0])?.Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Minute boundaries crossed from the first value to the second, as in SQL Server's
        /// DATEDIFF(minute, ...).
        /// </summary>
        [SQLiteFunction(Name = "DiffMinutes", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class DiffMinutes : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var start = ToDateTime(args[0]);
                var end = ToDateTime(args[1]);
                if (start == null || end == null)
                {
                    return null;
                }

                return end.Value.Ticks / TimeSpan.TicksPerMinute - start.Value.Ticks / TimeSpan.TicksPerMinute;
            }
        }
    }
}
