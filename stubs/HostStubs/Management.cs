// Stands in for System.Management (WMI); used only off Windows.
// Instances of a class live in $STUB_HOST/wmi/<ClassName>.ini (default /tmp/stub-host):
// each [section] is one instance, followed by its Property=Value lines.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    internal static class Wql
    {
        internal const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private static readonly Regex Test = new Regex(@"^\s*(?:TargetInstance\.)?(\w+)\s*(=|\blike\b)\s*'((?:[^'\\]|\\.)*)'\s*$", Options);

        // The one matcher shared by queries and event conditions: "prop = 'v'" or "prop LIKE 'pattern'"
        // (string escapes \\ and \', case-insensitive); an empty condition matches everything.
        public static Predicate<ManagementObject> Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return mo => true;
            }
            Match m = Test.Match(text);
            if (!m.Success)
            {
                throw new ArgumentException("Unsupported WQL condition: " + text);
            }
            bool like = m.Groups[2].Value != "=";
            var sb = new StringBuilder(@"\A");
            foreach (char c in Regex.Replace(m.Groups[3].Value, @"\\(.)", "$1", Options))
            {
                sb.Append(like && c == '%' ? ".*" : like && c == '_' ? "." : Regex.Escape(c.ToString()));
            }
            var pattern = new Regex(sb.Append(@"\z").ToString(), Options);
            string property = m.Groups[1].Value;
            return mo => mo.GetPropertyValue(property) is string value && pattern.IsMatch(value);
        }

        public static string FindFile(string className)
        {
            string root = Environment.GetEnvironmentVariable("STUB_HOST");
            string dir = Path.Combine(string.IsNullOrEmpty(root) ? "/tmp/stub-host" : root, "wmi");
            return !Directory.Exists(dir) ? null : Directory.GetFiles(dir).FirstOrDefault(
                f => string.Equals(Path.GetFileName(f), className + ".ini", StringComparison.OrdinalIgnoreCase));
        }

        // Retries while the file is being rewritten; a missing class file means no instances.
        public static List<ManagementObject> Query(string className, Predicate<ManagementObject> filter)
        {
            string text;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    string file = FindFile(className);
                    text = file == null ? "" : File.ReadAllText(file, Encoding.UTF8);
                    break;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(20);
                }
            }
            var result = new List<ManagementObject>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    result.Add(new ManagementObject(className, line.Substring(1, line.Length - 2).Trim()));
                }
                else if (result.Count > 0 && eq > 0)
                {
                    result[result.Count - 1].Values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return result.FindAll(filter);
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Syntax = new Regex(@"^\s*select\s+(?:\*|\w+(?:\s*,\s*\w+)*)\s+from\s+(\w+)(?:\s+where\s+(.*))?$", Wql.Options);

        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        /// <summary>
        /// The scope is ignored in this stub; the real class runs the query in the given WMI
        /// namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string query) : this(query)
        {
        }

        public ManagementObjectCollection Get()
        {
            // Only one = or LIKE condition is accepted here, and a column list is ignored, so
            // every stored property comes back; the real searcher takes full WQL and returns only
            // the selected properties.
            Match m = Syntax.Match(query ?? "");
            if (!m.Success)
            {
                throw new ArgumentException("Unsupported WQL query: " + query);
            }
            Predicate<ManagementObject> filter = Wql.Parse(m.Groups[2].Value);
            return new ManagementObjectCollection(() => Wql.Query(m.Groups[1].Value, filter));
        }

        // Holds nothing to release: each Get reads the class file anew.
        public void Dispose()
        {
        }
    }

    // Every enumeration and every Count runs the query again.
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly Func<List<ManagementObject>> run;

        internal ManagementObjectCollection(Func<List<ManagementObject>> run)
        {
            this.run = run;
        }

        public int Count => run().Count;

        public IEnumerator GetEnumerator() => run().GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly string className;
        internal readonly string Key;
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string className, string key)
        {
            this.className = className;
            Key = key;
        }

        public object this[string name] => GetPropertyValue(name);

        public PropertyDataCollection Properties => new PropertyDataCollection(this);

        public object GetPropertyValue(string name)
        {
            // An unknown name gives null here and every value is a string; the real
            // ManagementObject throws ManagementException for an unknown property and returns
            // values of their CIM types.
            return Values.TryGetValue(name, out string value) ? value : null;
        }

        // Removes this instance's [section] from its class file.
        public void Delete()
        {
            string file = Wql.FindFile(className);
            if (file == null)
            {
                return;
            }
            var kept = new List<string>();
            bool skipping = false;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string t = line.Trim();
                if (t.StartsWith("[") && t.EndsWith("]"))
                {
                    skipping = t.Substring(1, t.Length - 2).Trim() == Key;
                }
                if (!skipping)
                {
                    kept.Add(line);
                }
            }
            File.WriteAllLines(file, kept, new UTF8Encoding(false));
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementObject owner;

        internal PropertyDataCollection(ManagementObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string name] => new PropertyData { Value = owner.GetPropertyValue(name) };
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class WqlEventQuery
    {
        public string EventClassName { get; set; }
        public TimeSpan WithinInterval { get; set; }
        public string Condition { get; set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Empty in this stub; the real class has NewEvent, which holds the event that arrived.
    /// </summary>
    public class EventArrivedEventArgs : EventArgs
    {
    }

    // Polls the class file every WithinInterval and raises EventArrived once for each matching
    // instance created (__InstanceCreationEvent) or deleted (__InstanceDeletionEvent) since the last look.
    public class ManagementEventWatcher : IDisposable
    {
        private static readonly Regex Syntax = new Regex(@"^\s*TargetInstance\s+ISA\s+'(\w+)'\s*(?:\bAND\b(.*))?$", Wql.Options);

        private readonly WqlEventQuery query;
        private readonly ManualResetEvent stopping = new ManualResetEvent(false);
        private Thread thread;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public void Start()
        {
            Match m = Syntax.Match(query.Condition ?? "");
            if (!m.Success)
            {
                throw new ArgumentException("Unsupported event condition: " + query.Condition);
            }
            string className = m.Groups[1].Value;
            Predicate<ManagementObject> filter = Wql.Parse(m.Groups[2].Value);
            // Any event class other than __InstanceCreationEvent is handled as a deletion here;
            // the real watcher also takes others, such as __InstanceModificationEvent.
            bool creation = string.Equals(query.EventClassName, "__InstanceCreationEvent", StringComparison.OrdinalIgnoreCase);
            Stop();
            stopping.Reset();
            Func<HashSet<string>> keys = () => new HashSet<string>(Wql.Query(className, filter).Select(mo => mo.Key));
            HashSet<string> seen = keys();
            thread = new Thread(() =>
            {
                while (!stopping.WaitOne(query.WithinInterval))
                {
                    HashSet<string> now;
                    try
                    {
                        now = keys();
                    }
                    catch (IOException)
                    {
                        continue;
                    }
                    foreach (string key in creation ? now : seen)
                    {
                        if (!(creation ? seen : now).Contains(key) && !stopping.WaitOne(0))
                        {
                            EventArrived?.Invoke(this, new EventArrivedEventArgs());
                        }
                    }
                    seen = now;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            stopping.Set();
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            thread = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
