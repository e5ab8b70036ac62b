// Stands in for the accounting program (the host): the utilities that the client services call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VALNEVIK.Huxley.Utilities
{
    public static class StringExtensions
    {
        public static string RemoveCRLF(this string value)
        {
            return value == null ? null : value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        public static string Left(this string value, int length)
        {
            return value.Length <= length ? value : value.Substring(0, length);
        }

        /// <summary>
        /// Reads a numeric text field, with an optional sign and decimal point.
        /// </summary>
        public static decimal N15StringToDecimal(this string value)
        {
            return decimal.Parse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public static decimal To2Dp(this decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        public static int? ToInteger(this string value)
        {
            return string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a date in the current culture, as ToString("d") writes it.
        /// </summary>
        public static DateTime? ToDateTime(this string value)
        {
            return string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.Parse(value, CultureInfo.CurrentCulture);
        }

        public static string ToBase64String(this byte[] value)
        {
            return value == null ? string.Empty : Convert.ToBase64String(value);
        }

        public static byte[] ToRowVersion(this string value)
        {
            return Convert.FromBase64String(value);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }

    public static class DateUtility
    {
        public static DateTime NowForServices()
        {
            return DateTime.Now;
        }
    }
}

namespace VALNEVIK.Huxley.Utilities.FileSystem
{
    public static class PathUtils
    {
        public static string ReplaceInvalidFileNameChars(string fileName, string replacement)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (name, c) => name.Replace(c.ToString(), replacement));
        }
    }

    public static class DirectoryUtils
    {
        public static string GetPathFromUri(string uri)
        {
            return new Uri(uri).LocalPath;
        }
    }
}
