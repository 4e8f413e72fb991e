/*
 * Static helpers that return the application's base directory and the running assembly's file
 * version data, and that show modal WPF message boxes with Japanese captions for confirmation,
 * information, warning and error.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace PowerPointConverter4Quamefen
{
    public static class AppUtils
    {
        private static string _assemblyDirectory;
        public static string AssemblyDirectory
        {
            get
            {
                // Read from the current AppDomain on first access and cached for later calls.
                if (_assemblyDirectory == null)
                    _assemblyDirectory = AppDomain.CurrentDomain.BaseDirectory;
                return _assemblyDirectory;
            }
        }

        public static string GetApplicationDirectory()
        {
            return AssemblyDirectory;
        }

        public static FileVersionInfo FileVersionInfo
        {
            // Built again on every access from the file location of the executing assembly.
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Returns Yes or No as the user chose, so the caller can branch on it.
        /// </summary>
        public static MessageBoxResult ConfirmYesNo(string message)
        {
            return MessageBox.Show(message, "確認", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static void ShowInformation(string message)
        {
            MessageBox.Show(message, "情報", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowWarning(string message)
        {
            MessageBox.Show(message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
