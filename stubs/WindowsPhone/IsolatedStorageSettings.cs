// Stand-in for the Windows Phone runtime: the app's settings, kept in its real isolated store as the
// file __ApplicationSettings (JSON, strings and booleans) and written by Save().
using System.Collections.Generic;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings current;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        IsolatedStorageSettings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FileName))
                {
                    using (Stream file = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    {
                        foreach (JsonProperty setting in JsonDocument.Parse(file).RootElement.EnumerateObject())
                        {
                            // Only strings and booleans come back after a restart; any other JSON
                            // value makes GetBoolean throw, while the phone's settings keep any
                            // serializable value.
                            values[setting.Name] = setting.Value.ValueKind == JsonValueKind.String ? (object)setting.Value.GetString() : setting.Value.GetBoolean();
                        }
                    }
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return current ?? (current = new IsolatedStorageSettings()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = values.TryGetValue(key, out object stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(FileName, FileMode.Create))
            {
                JsonSerializer.Serialize(file, values);
            }
        }

        internal static void Reset()
        {
            current = null;
        }
    }
}
