/*
 * Exception for a configuration key that is missing or invalid; its message names the key.
 */
using System;

public class ConfigurationException : Exception {
    public ConfigurationException(string key) : base("Invalid or missing configuration key \"" + key + "\"") {
    }
}
