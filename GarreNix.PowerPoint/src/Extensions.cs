using System;
using System.Collections.Generic;
using System.IO;

namespace GarreNix.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Deletes everything inside the folder; the folder itself stays.
        /// </summary>
        public static void CleanDirectory(this DirectoryInfo self)
        {
            foreach (var file in self.EnumerateFiles()) file.Delete();
            foreach (var directory in self.EnumerateDirectories()) directory.Delete(true);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> self, Action<T> action)
        {
            foreach (var item in self) action(item);
        }

        /// <summary>
        /// Passes each item with its zero-based index; stops at the first false.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> self, Func<T, int, bool> func)
        {
            var i = 0;
            foreach (var item in self)
            {
                if (!func(item, i++)) break;
            }
        }
    }
}
