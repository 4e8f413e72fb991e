/*
 * File-system helpers: full-path normalization, delete-if-present for files and folders, and a
 * reader for the target of a Windows shortcut. That reader skips the fixed header and an optional
 * item list. It then reads offsets stored in the link information block, each relative to the
 * block's start, and ReadString decodes the null-terminated string found at each one.
 */
using System;
using System.IO;
using System.Text;

namespace GarreNix
{
    public static class FileUtils
    {
        private const int ShortcutHeaderSize = 0x4C;
        private const uint HasLinkTargetIdList = 0x1;
        private const uint HasLinkInfo = 0x2;
        private const int VolumeIdAndLocalBasePath = 0x1;

        public static string NormalizePath(string path)
        {
            return Path.GetFullPath(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
        }

        /// <summary>
        /// Reads the target out of a Windows shortcut (.lnk) file's link information: a local path,
        /// or a network share, followed by the common path suffix.
        /// </summary>
        public static string GetShortcutTargetFile(string shortcutPath)
        {
            var data = File.ReadAllBytes(shortcutPath);
            var flags = BitConverter.ToUInt32(data, 20);
            var info = ShortcutHeaderSize;
            // The list begins with its own 2-byte size, so a size of 0x20 moves info from 0x4C to
            // 0x4C + 2 + 0x20 = 0x6E.
            if ((flags & HasLinkTargetIdList) != 0) info += 2 + BitConverter.ToUInt16(data, info);
            if ((flags & HasLinkInfo) == 0) throw new InvalidDataException($"'{shortcutPath}' has no target path.");

            // Newer headers carry Unicode copies of the two paths.
            var unicode = BitConverter.ToInt32(data, info + 4) >= 0x24;
            Func<int, bool, string> readAt = (field, isUnicode)
                => ReadString(data, info + BitConverter.ToInt32(data, info + field), isUnicode);
            var suffix = unicode ? readAt(0x20, true) : readAt(0x18, false);
            if ((BitConverter.ToInt32(data, info + 8) & VolumeIdAndLocalBasePath) != 0)
                return (unicode ? readAt(0x1C, true) : readAt(0x10, false)) + suffix;

            var networkLink = info + BitConverter.ToInt32(data, info + 0x14);
            var netName = ReadString(data, networkLink + BitConverter.ToInt32(data, networkLink + 8), false);
            // The backslash is added only for a non-empty suffix, so an empty one returns the
            // share name alone.
            return suffix.Length == 0 ? netName : netName + @"\" + suffix;
        }

        private static string ReadString(byte[] data, int start, bool unicode)
        {
            var end = start;
            while (unicode ? data[end] != 0 || data[end + 1] != 0 : data[end] != 0) end += unicode ? 2 : 1;
            return (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, start, end - start);
        }
    }
}
