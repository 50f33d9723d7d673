// Replacement for the maker's base framework (Peru): settings kept in the Windows registry.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Peru
{
    /// <summary>
    /// Named values below a registry key "registry:HKEY_CURRENT_USER/&lt;key&gt;". Strings are
    /// REG_SZ, ints and bools REG_DWORD, doubles invariant-culture strings. Other systems have no
    /// registry: there the values live in memory for the run.
    /// </summary>
    public class ValueStore : IDisposable
    {
        #region Types

        /// <summary>How the store is opened.</summary>
        public enum Access
        {
            ReadAndWrite
        }

        #endregion

        #region Fields

        private const string CurrentUser = "HKEY_CURRENT_USER/";
        private RegistryKey m_key;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        #endregion

        #region Construction

        /// <summary>
        /// Opens (and creates) the key; null for a URI that is not below HKEY_CURRENT_USER.
        /// </summary>
        public static ValueStore CreateValueStore(Uri uri, Access access)
        {
            if (uri.Scheme != "registry" || !uri.Path.StartsWith(CurrentUser, StringComparison.OrdinalIgnoreCase))
                return null;
            ValueStore store = new ValueStore();
            if (OperatingSystem.IsWindows())
                store.m_key = Registry.CurrentUser.CreateSubKey(uri.Path.Substring(CurrentUser.Length).Trim('/').Replace('/', '\\'), true);
            return store;
        }

        /// <summary>Closes the key.</summary>
        public void Dispose()
        {
            if (OperatingSystem.IsWindows() && m_key != null)
                m_key.Dispose();
            m_key = null;
        }

        #endregion

        #region Load and store

        /// <summary>Reads a string; the default when missing.</summary>
        public string LoadString(string name, string defaultValue)
        {
            return Load(name) as string ?? defaultValue;
        }

        /// <summary>Reads an int; the default when missing.</summary>
        public int LoadInt(string name, int defaultValue)
        {
            return Load(name) is int value ? value : defaultValue;
        }

        /// <summary>Reads a bool; the default when missing.</summary>
        public bool LoadBool(string name, bool defaultValue)
        {
            return Load(name) is int value ? value != 0 : defaultValue;
        }

        /// <summary>Reads a double; the default when missing.</summary>
        public double LoadDouble(string name, double defaultValue)
        {
            return Load(name) is string text && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                ? value : defaultValue;
        }

        /// <summary>Writes a string.</summary>
        public void StoreString(string name, string value)
        {
            Store(name, value);
        }

        /// <summary>Writes an int.</summary>
        public void StoreInt(string name, int value)
        {
            Store(name, value);
        }

        /// <summary>Writes a bool (as 0 or 1).</summary>
        public void StoreBool(string name, bool value)
        {
            Store(name, value ? 1 : 0);
        }

        /// <summary>Writes a double.</summary>
        public void StoreDouble(string name, double value)
        {
            Store(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        private object Load(string name)
        {
            if (OperatingSystem.IsWindows())
                return m_key.GetValue(name);
            lock (m_values)
                return m_values.TryGetValue(name, out object value) ? value : null;
        }

        private void Store(string name, object value)
        {
            if (OperatingSystem.IsWindows())
                m_key.SetValue(name, value);
            else
                lock (m_values)
                    m_values[name] = value;
        }

        #endregion
    }
}
