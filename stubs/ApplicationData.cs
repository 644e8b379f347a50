// Stand-in for Windows.Storage.ApplicationData, the app-data store that Windows keeps for a packaged
// app and that exists only on Windows. This small working replacement keeps the version and the
// roaming values in a file in the folder of the running program, written at each change and read at
// first use, so that a later run sees what an earlier one stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage
{
    public enum ApplicationDataLocality
    {
        Local,
        Roaming,
        Temporary,
        LocalCache,
    }

    public delegate void ApplicationDataSetVersionHandler(SetVersionRequest setVersionRequest);

    public class SetVersionDeferral
    {
        public void Complete()
        {
        }
    }

    public class SetVersionRequest
    {
        public SetVersionDeferral GetDeferral()
        {
            return new SetVersionDeferral();
        }
    }

    public class ApplicationDataContainerSettings
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        readonly Action m_onChange;

        internal ApplicationDataContainerSettings(Action onChange)
        {
            m_onChange = onChange;
        }

        public int Count { get { return m_values.Count; } }
        public ICollection<string> Keys { get { return m_values.Keys; } }

        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        public object this[string key]
        {
            get { return m_values[key]; }
            set { m_values[key] = value; m_onChange(); }
        }

        internal void Load(string key, object value)
        {
            m_values[key] = value;
        }

        internal void Clear()
        {
            m_values.Clear();
        }
    }

    public class ApplicationDataContainer
    {
        internal ApplicationDataContainer(Action onChange)
        {
            Values = new ApplicationDataContainerSettings(onChange);
        }

        public ApplicationDataLocality Locality { get { return ApplicationDataLocality.Roaming; } }
        public ApplicationDataContainerSettings Values { get; private set; }
    }

    public class ApplicationData
    {
        static ApplicationData s_current;

        // One line for the version, then one line a value: key and text, each escaped.
        readonly string m_file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationData.Roaming.txt");

        ApplicationData()
        {
            RoamingSettings = new ApplicationDataContainer(Save);
            if (File.Exists(m_file))
            {
                string[] lines = File.ReadAllLines(m_file);
                Version = uint.Parse(lines[0]);
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] kv = lines[i].Split('\t');
                    RoamingSettings.Values.Load(Uri.UnescapeDataString(kv[0]), Uri.UnescapeDataString(kv[1]));
                }
            }
        }

        public static ApplicationData Current
        {
            get { return s_current ?? (s_current = new ApplicationData()); }
        }

        public uint Version { get; private set; }
        public ApplicationDataContainer RoamingSettings { get; private set; }
        public event Windows.Foundation.TypedEventHandler<ApplicationData, object> DataChanged;

        public Task SetVersionAsync(uint desiredVersion, ApplicationDataSetVersionHandler handler)
        {
            handler(new SetVersionRequest());
            Version = desiredVersion;
            Save();
            return Task.FromResult(0);
        }

        public void SignalDataChanged()
        {
            var handler = DataChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        // Empties the store and its file, as a fresh install has it.
        internal void Clear()
        {
            Version = 0;
            RoamingSettings.Values.Clear();
            File.Delete(m_file);
        }

        void Save()
        {
            var lines = new List<string> { Version.ToString() };
            foreach (string key in RoamingSettings.Values.Keys)
            {
                lines.Add(Uri.EscapeDataString(key) + "\t" + Uri.EscapeDataString(Convert.ToString(RoamingSettings.Values[key])));
            }
            File.WriteAllLines(m_file, lines);
        }
    }
}
