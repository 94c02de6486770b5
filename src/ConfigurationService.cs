/*
 * Serves typed values from a key=value file, addressed by section and key. The constructor only
 * checks that the file exists; entries stays null until Refresh runs, so Refresh must come before
 * Get.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class ConfigurationService : Configuration {

    public IDictionary<string, string> entries;
    private readonly string path;

    public ConfigurationService(string path) {
        if (!File.Exists(path))
        {
            throw new ArgumentException("Configuration file not found");
        }        
        this.path = path;
    }

    public T Get<T>(string section, string key) {
        // Section and key are joined with a dot, so ('net', 'maxdl') looks up 'net.maxdl'. A value
        // that does not convert to T makes Convert.ChangeType throw.
        string composedKey = section + "." + key;
        if (!entries.ContainsKey(composedKey))
        {
            throw new ConfigurationException(composedKey);
        }
        string val = entries[composedKey];
        return (T)Convert.ChangeType(val, typeof(T));
    }

    public void Refresh() {
        entries = ConfFileParser.Load(path);
    }
}
