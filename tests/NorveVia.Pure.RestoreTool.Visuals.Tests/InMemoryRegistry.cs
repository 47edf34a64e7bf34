using System;
using System.Collections.Generic;
using NorveVia.UI.Framework.Storage;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

/// <summary>The registry a test hands in: values by key path and value name, or a registry that always fails.</summary>
public sealed class InMemoryRegistry : IRegistry
{
    public Dictionary<(string Key, string Value), object> Values { get; } = new();

    /// <summary>When set, every read and write throws it.</summary>
    public Exception Failure { get; set; }

    public object GetValue(string keyName, string valueName)
    {
        if (Failure != null)
        {
            throw Failure;
        }

        return Values.TryGetValue((keyName, valueName), out var value) ? value : null;
    }

    public void SetValue(string keyName, string valueName, object value)
    {
        if (Failure != null)
        {
            throw Failure;
        }

        Values[(keyName, valueName)] = value;
    }
}
