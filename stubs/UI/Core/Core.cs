// Stand-in for the maker's framework (NorveVia.UI.Core): reference-identity comparers, the
// Option type with its Optional/Lift/If/Do/UnwrapOrCreate chain, a per-argument memoizer and
// the Explorer launcher, which starts Windows Explorer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NorveVia.UI.Core
{
    /// <summary>Compares by reference; hashes by the runtime's identity hash.</summary>
    public sealed class IdentityEqualityComparer : IEqualityComparer<object>
    {
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);

        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }

    public sealed class IdentityEqualityComparer<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }

    /// <summary>A value that may be missing; every step on a missing value stays missing.</summary>
    public readonly struct Option<T>
    {
        private readonly T _value;

        public Option(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("The option has no value.");

        public Option<TResult> Lift<TResult>(Func<T, TResult> selector)
            => HasValue ? new Option<TResult>(selector(_value)) : default;

        public Option<T> If(Func<T, bool> predicate)
            => HasValue && predicate(_value) ? this : default;

        public void Do(Action<T> action)
        {
            if (HasValue)
            {
                action(_value);
            }
        }

        public T UnwrapOrCreate(Func<T> factory) => HasValue ? _value : factory();
    }

    public static class Option
    {
        public static Option<T> FromReference<T>(T value) where T : class => new(value);
    }

    public static class OptionExtensions
    {
        public static Option<T> Optional<T>(this T value) where T : class => new(value);
    }

    public static class FuncMemoizer
    {
        /// <summary>Calls func once per distinct argument tuple and returns the cached result afterwards.</summary>
        public static Func<T1, T2, T3, TResult> Memoize<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> func)
        {
            var cache = new ConcurrentDictionary<(T1, T2, T3), TResult>();
            return (a, b, c) => cache.GetOrAdd((a, b, c), key => func(key.Item1, key.Item2, key.Item3));
        }
    }

    /// <summary>Opens folders in Windows Explorer.</summary>
    public class ExplorerLauncher
    {
        public void OpenDirectory(string path)
        {
            Start($"\"{path}\"");
        }

        /// <summary>Opens the folder of the file with the file selected.</summary>
        public void OpenWithFocusOnFile(string path)
        {
            Start($"/select,\"{path}\"");
        }

        private static void Start(string arguments)
        {
            Process.Start(new ProcessStartInfo("explorer.exe", arguments) { UseShellExecute = true });
        }
    }
}
