/*
 * File names stamped with the current local date and time, such as "dump-cache 2026-12-24
 * 21-30-05.ts".
 */
using System;

namespace BelreRen.Extensions
{
    public static class FilePathExtensions
    {
        /// <summary>extension is given with its dot.</summary>
        public static string GetDateFileName(string prefix, string extension) =>
            prefix + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + extension;
    }
}
