/*
 * Reads a key=value text file into a dictionary. It trims keys and values and skips blank lines
 * and lines whose first non-space character is '#'.
 */
using System;
using System.Collections.Generic;
using System.IO;

public static class ConfFileParser {
    
    public static IDictionary<string, string> Load(string path) {

        IDictionary<string, string> entries = new Dictionary<string, string>();

        using (StreamReader reader = new StreamReader(path)) {
            string line;
            while ((line = reader.ReadLine()) != null) {
                // Remove leading and trailing whitespace:
                line = line.Trim();

                // Skip empty lines:
                if (String.Equals(line, "")) {
                    continue;
                }

                // Skip comments:
                if (line[0] == '#') {
                    continue;
                }

                // Read key-value pair:
                string[] components = line.Split('=', 2);
                // Splitting at most once keeps any later '=' in the value, so 'uri = a=b' gives
                // key 'uri' and value 'a=b'. A line with no '=' throws, and so does a repeated
                // key.
                entries.Add(components[0].Trim(), components[1].Trim());
            }
        }

        return entries;
    }
}
