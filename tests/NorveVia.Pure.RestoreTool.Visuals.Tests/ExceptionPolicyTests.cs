using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NorveVia.Platform.NativeInterop.Eka.Bl.BlockingOperaton;
using NorveVia.Platform.NativeInterop.Eka.Bl.DriverBlocking;
using NorveVia.Pure.RestoreTool.Visuals.Services;
using NorveVia.UI.Core;
using NorveVia.UI.Core.Exceptions;
using NorveVia.UI.Core.Exceptions.Enums;
using Xunit;

namespace NorveVia.Pure.RestoreTool.Visuals.Tests;

/// <summary>
/// The exception policy with a signatures config handed in as a host would, and the storage
/// service that reports to it. The policy is static, so these tests run one at a time.
/// </summary>
public sealed class ExceptionPolicyTests : IDisposable
{
    /// <summary>
    /// The trace lines written while one test runs.
    /// </summary>
    private readonly List<string> _traced = new();
    private readonly TraceListener _listener;

    static ExceptionPolicyTests()
    {
        // The policy is static, so the config is handed in once for the class. It excludes every
        // IOException from dumps.
        ExceptionPolicy.InitExceptionSignaturesConfig(new StartupIoExcludedConfig());
    }

    public ExceptionPolicyTests()
    {
        _listener = new Recorder(_traced);
        // The listener is added for each test and removed in Dispose, so a test's lines go only to
        // its own list.
        Trace.Listeners.Add(_listener);
    }

    public void Dispose() => Trace.Listeners.Remove(_listener);

    [Fact]
    public void ACriticalExceptionIsRethrownFromAService()
    {
        var critical = new OutOfMemoryException("critical 42");

        // The same exception object is rethrown, not a wrapper around it.
        Assert.Same(critical, Assert.Throws<OutOfMemoryException>(() => ExceptionPolicy.ProcessExceptionInService(critical)));
    }

    [Fact]
    public void AnExcludedStartUpIoExceptionIsSkippedWithoutEndingTheProcess()
    {
        // The config excludes IOException, so the policy traces it and skips the fail fast instead
        // of ending the test process.
        new IOException("disk busy 43").ProcessExceptionOnStartApplication();

        Assert.Contains(_traced, line => line.Contains("disk busy 43"));
        Assert.Contains(_traced, line => line.Contains("is not critical, skipping fail fast"));
    }

    [Fact]
    public void AFailingRegistryIsReportedThroughTheServicePolicy()
    {
        var critical = new OutOfMemoryException("registry 45");
        // The in-memory registry is set to fail with the critical exception.
        var storage = new RegistryStorageService(@"HKEY_CURRENT_USER\Software\Test", () => new BlockingsLog(), new InMemoryRegistry { Failure = critical });

        // A plain registry storage only traces a failure; the policy rethrows a critical one.
        Assert.Same(critical, Assert.Throws<OutOfMemoryException>(() => storage.GetValue(@"\Grid\width")));
    }

    private sealed class StartupIoExcludedConfig : IExceptionSignaturesConfig
    {
        public bool IsGeneratingBsodEventRequired => false;

        public bool IsCustomSkinRollbackOnFailSupported => false;

        public bool IsExceptionScopeExcludedFromDumps(ExceptionConfigScope scope, string stackTrace) => false;

        /// <summary>
        /// Only IOException is excluded, and the start-up test relies on that.
        /// </summary>
        public bool IsExceptionExcludedFromDumps(Exception exception, string stackTrace) => exception is IOException;

        public bool IsExceptionWin7Specific(Exception exception, string stackTrace) => false;

        public bool IsFirstChanceExceptionExcludedFromDumpsByType(Exception exception) => true;
    }

    private sealed class BlockingsLog : IDriverBlockingsLog
    {
        /// <summary>
        /// No blockings are reported.
        /// </summary>
        public IList<DriverBlocking> GetLastBlockings() => new List<DriverBlocking>();
    }

    private sealed class Recorder : TraceListener
    {
        private readonly List<string> _lines;

        public Recorder(List<string> lines) => _lines = lines;

        /// <summary>
        /// Write is routed to WriteLine, so every fragment is recorded as its own line.
        /// </summary>
        public override void Write(string message) => WriteLine(message);

        public override void WriteLine(string message)
        {
            // The lock is taken because trace output may come from more than one thread.
            lock (_lines)
            {
                _lines.Add(message);
            }
        }
    }
}
