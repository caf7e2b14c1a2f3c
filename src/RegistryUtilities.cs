/*
 * Copies a registry key tree into memory and writes it back. DumpKey walks a key recursively and
 * records each value's name, data and kind, plus one RegKeyDump per subkey stored under that
 * subkey's full path. RestoreKey reads each node's full path to pick the root hive, creates or
 * opens the key there, writes the values and recurses into the subkeys.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace InstInterface {
    public class RegistryUtilities {
        #region Классы

        /// <summary>
        /// One captured value; Kind is kept next to the data so RestoreKey writes it back as the
        /// same registry type.
        /// </summary>
        public class RegValueDump {
            private RegistryValueKind kind;
            private string name;
            private object val;

            public RegistryValueKind Kind {
                get { return kind; }
                set { kind = value; }
            }

            public string Name {
                get { return name; }
                set { name = value; }
            }

            public object Value {
                get { return val; }
                set { val = value; }
            }

            public override string ToString() {
                return Name + " = " + Value;
            }
        }

        /// <summary>
        /// A captured key node whose Name is the full path from RegistryKey.Name, such as
        /// HKEY_CURRENT_USER\Software\App, which RestoreKey parses to find the hive.
        /// </summary>
        public class RegKeyDump {
            private readonly List<RegKeyDump> subKeys = new List<RegKeyDump>();
            private readonly List<RegValueDump> values = new List<RegValueDump>();
            private string name;

            public string Name {
                get { return name; }
                set { name = value; }
            }

            public List<RegKeyDump> SubKeys {
                get { return subKeys; }
            }

            public List<RegValueDump> Values {
                get { return values; }
            }

            public override string ToString() {
                return Name;
            }
        }

        #endregion

        public static RegKeyDump DumpKey(RegistryKey sourceKey) {
            var result = new RegKeyDump { Name = sourceKey.Name };
            foreach (string valName in sourceKey.GetValueNames()) {
                var val = new RegValueDump { Name = valName };
                object value = sourceKey.GetValue(valName);
                RegistryValueKind kind = sourceKey.GetValueKind(valName);
                val.Kind = kind;
                val.Value = value;
                result.Values.Add(val);
            }
            string[] names = sourceKey.GetSubKeyNames();
            for (int i = 0; i < names.Length; i++) {
                string name = names[i];
                // Each child handle is disposed right after its own recursive dump, so only one
                // handle per depth stays open during the walk.
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(name))
                    result.SubKeys.Add(DumpKey(sourceSubKey));
            }
            return result;
        }

        public static RegistryKey RestoreKey(RegKeyDump dump) {
            RegistryKey target;
            // Only a hive name followed by a backslash matches, so a bare root such as
            // HKEY_LOCAL_MACHINE gives null. Example: HKEY_CURRENT_USER\Software\App becomes
            // CreateSubKey("Software\App") on Registry.CurrentUser, which opens the key if it
            // already exists.
            if (dump.Name.StartsWith(@"HKEY_LOCAL_MACHINE\")) {
                target = Registry.LocalMachine.CreateSubKey(dump.Name.Replace(@"HKEY_LOCAL_MACHINE\", ""));
            }else if (dump.Name.StartsWith(@"HKEY_CLASSES_ROOT\")) {
                target = Registry.ClassesRoot.CreateSubKey(dump.Name.Replace(@"HKEY_CLASSES_ROOT\", ""));
            }else if (dump.Name.StartsWith(@"HKEY_CURRENT_USER\")) {
                target = Registry.CurrentUser.CreateSubKey(dump.Name.Replace(@"HKEY_CURRENT_USER\", ""));
            }else if (dump.Name.StartsWith(@"HKEY_USERS\")) {
                target = Registry.Users.CreateSubKey(dump.Name.Replace(@"HKEY_USERS\", ""));
            }else if (dump.Name.StartsWith(@"HKEY_CURRENT_CONFIG\")) {
                target = Registry.CurrentConfig.CreateSubKey(dump.Name.Replace(@"HKEY_CURRENT_CONFIG\", ""));
            }else{
                target = null;
            }

            if (target!=null) {
                // Values overwrite same-named ones, and existing values missing from the dump
                // stay.
                foreach (RegValueDump val in dump.Values) {
                    target.SetValue(val.Name, val.Value, val.Kind);
                }
                foreach (RegKeyDump subDump in dump.SubKeys) {
                    // Each sub-dump is resolved again from its own full path, and its handle is
                    // closed here; only the top-level key is returned open to the caller.
                    RestoreKey(subDump).Close();
                }
            }
            return target;
        }
    }
}
