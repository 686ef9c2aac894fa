// Stand-in for Android's default shared preferences: integer preferences kept in one file,
// "key=value" a line, in the user's data folder ($XDG_DATA_HOME or ~/.local/share)/Perilune, so
// they survive a restart. Commit writes the file before it returns.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);

        bool Commit();
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return new FilePreferences(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "Perilune", "preferences"));
        }

        private class FilePreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            private readonly string _path;
            private readonly Dictionary<string, int> _values;

            public FilePreferences(string path)
            {
                _path = path;
                _values = File.Exists(path)
                    ? File.ReadAllLines(path).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => int.Parse(p[1]))
                    : new Dictionary<string, int>();
            }

            public int GetInt(string key, int defValue)
            {
                return _values.TryGetValue(key, out var value) ? value : defValue;
            }

            public ISharedPreferencesEditor Edit()
            {
                // Edit returns this same object, so a PutInt is seen by GetInt before Commit,
                // unlike Android, whose editor holds its changes apart until they are committed.
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _values[key] = value;
                return this;
            }

            public bool Commit()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllLines(_path, _values.Select(p => $"{p.Key}={p.Value}"));
                return true;
            }
        }
    }
}
