/*
 * Routes exceptions from services, view models, views, localization, unobserved tasks, guard
 * failures and first-chance events into logging, crash dumps or process termination. The entry
 * points pass critical exceptions through ReThrowIfCritical and send the rest to ProcessException,
 * which hands them to CommonExceptionPolicy. The first-chance handler and the startup path decide
 * from configured signatures whether to write a full dump, raise a BSOD event or call FailFast.
 * Shared static flags control this: a fatal-processing flag, a disabled flag, dump suppression and
 * an optional custom dump handler. InitExceptionSignaturesConfig must run before InitHandlers,
 * because the handlers read _config without a null check.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using NorveVia.UI.Core.Eka;
using NorveVia.UI.Core.Exceptions;
using NorveVia.UI.Core.Exceptions.Diagnostics;
using NorveVia.UI.Core.Exceptions.Enums;
using NorveVia.UI.Core.Extensions;
using NorveVia.UI.Core.Localization.Engine;
using NorveVia.UI.Core.Localization.Resources;
using NorveVia.UI.Core.Log;
using NorveVia.UI.Core.OsIntegration;
using NorveVia.UI.Core.Services;
using NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter;
using NorveVia.UI.Framework.Eka.NativeMethods.Dumpwriter.Structs;
using NorveVia.UI.Framework.Extensions.Enumerables;
using NorveVia.UI.Framework.Extensions.Exceptions;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.IoC;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Log.InterpolatedStringHandlers;
using NorveVia.UI.Framework.NativeMethods.Api.User32;
using NorveVia.UI.Framework.NativeMethods.Api.User32.Enums;
using NorveVia.UI.Framework.SystemInfo;
using NorveVia.Platform.NativeInterop;
using Microsoft.Win32;

namespace NorveVia.UI.Core;

public static class ExceptionPolicy {

  /// <summary>
  /// Supplies signatures to the BsodDesider base. Stack-top signatures are left unset, and one
  /// method chain of two frames is given. Used only through _bsodDecider when deciding whether a
  /// Win32Exception raises a BSOD event.
  /// </summary>
  private sealed class BsodOnExceptionDesider : BsodDesider {

    protected override String[][] BsodStackTopSignatures { get; set; }
    protected override String[][] BsodMethodChainsSignatures {
      get; set;
    } = {
      new[] {
        "NorveVia.Kis.UI.Bootstrapping.WpfAppInitializationStage",
        "MS.Win32.UnsafeNativeMethods.RegisterClassEx"
      }
    };
  }

  /// <summary>
  /// Result of WasExceptionDumped: DumpedItself means this exact instance is recorded, and
  /// InnerDumped means an exception in its InnerException chain is recorded.
  /// </summary>
  private enum ExceptionDumpedState {

    NotDumped,
    DumpedItself,
    InnerDumped
  }

  /// <summary>
  /// Holds weak references so recorded exceptions can still be collected. Dead entries are skipped
  /// on lookup but never removed.
  /// </summary>
  private static readonly ConcurrentBag<WeakReference> DumpedExceptions = new();
  private static readonly ComponentTracer Tracer = ComponentTracer.Get(CoreTraceComponents.Exception);
  /// <summary>
  /// Built on first use, which happens only after the config flag and the Win32Exception type check
  /// pass.
  /// </summary>
  private static readonly Lazy<BsodOnExceptionDesider> _bsodDecider = new(() => new BsodOnExceptionDesider());
  /// <summary>
  /// While true, ProcessException, TryProcessApplicationException and the first-chance handler
  /// return early. It is reset only when a startup exception is skipped; otherwise the startup path
  /// ends in FailFast.
  /// </summary>
  private static Boolean _isProcessingFatalException;
  private static Boolean _isDisabled;
  private static Boolean _suppressDumps;
  private static Action<IntPtr> _customDumpHandler;
  private static IExceptionSignaturesConfig _config;

  public static void InitExceptionSignaturesConfig(IExceptionSignaturesConfig config) {
    _config = config;
  }

  /// <summary>
  /// Only sets the flag in release builds. It affects the first-chance and guard dumps, not the
  /// startup dump.
  /// </summary>
  public static void TurnDumpsOffInReleaseMode() {
    if (NativeConstants.IsReleaseMode) {
      _suppressDumps = true;
    }
  }

  public static void SetCustomDumpHandler(Action<IntPtr> customDumpHandler) {
    _customDumpHandler = Guard.EnsureArgumentIsNotNull(customDumpHandler);
  }

  /// <summary>
  /// Critical exceptions are rethrown before anything is logged; the view-model and view variants
  /// below behave the same way.
  /// </summary>
  public static void ProcessExceptionInService(Exception exception, String messageToLog = null) {
    exception.ReThrowIfCritical();
    ProcessException(exception, messageToLog);
  }

  public static void ProcessExceptionInViewModel(this Exception exception, String messageToLog = null) {
    exception.ReThrowIfCritical();
    ProcessException(exception, messageToLog);
  }

  public static void ProcessExceptionInView(this Exception exception, String messageToLog = null) {
    exception.ReThrowIfCritical();
    ProcessException(exception, messageToLog);
  }

  public static void ProcessExceptionInEventHandler(this Exception exception) {
    CommonExceptionPolicy.ProcessExceptionInEventHandler(exception);
  }

  /// <summary>
  /// Shows the localized message followed by one line per exception from GetFlattenExceptionList,
  /// leaving out AggregateException wrappers. For example, an aggregate of two IOExceptions shows
  /// the two IOException messages.
  /// </summary>
  public static void ProcessExceptionWithMessage(this Exception exception, String messageKey, String messageScope = "Common") {
    Guard.ArgumentIsNotNull(exception);
    Guard.ArgumentIsNotNullOrWhiteSpace(messageKey);
    exception.ReThrowIfCritical();
    var exceptionText = String.Join(Environment.NewLine, exception
                                    .GetFlattenExceptionList()
                                    .Where(e => e is not AggregateException)
                                    .Select(e => e.Message));
    MessageBox.Show(LocalizedResourcesProvider.GetResourceString(messageKey, messageScope) + Environment.NewLine + exceptionText, LocalizedResourcesProvider.GetResourceString("ProductName"));
  }

  /// <summary>
  /// Steps run in a fixed order: reentrance guard, trace, skip check, terminate-without-dump check,
  /// diagnostics, record as dumped, dump, FailFast. Only the skip branch returns normally.
  /// </summary>
  public static void ProcessExceptionOnStartApplication(this Exception exception, String messageToLog = null) {
    Guard.ArgumentIsNotNull(exception);
    if (_isProcessingFatalException || _isDisabled) {
      return;
    }

    // Set before any dump work, so exceptions thrown during this processing are ignored by the
    // first-chance handler and ProcessException.
    _isProcessingFatalException = true;
    var currentStackTrace       = Environment.StackTrace;
    Tracer.TraceError($"Exception on application startup: {exception};{Environment.NewLine}current stacktrace: {currentStackTrace}");

    if (ShouldSkipExceptionOnStartApplication(exception, currentStackTrace)) {
      _isProcessingFatalException = false;
      Trace.TraceWarning($"Exception {exception.GetType()} is not critical, skipping fail fast");

      return;
    }

    if (ShouldTerminateWithoutDumpOnStartApplicationException(currentStackTrace)) {
      Tracer.TraceWarning("Application cannot start due to system or external component errors.");
      Trace.Flush();
      Environment.FailFast("Terminate on critical exception", exception);
    }

    ExceptionsDiagnostics.TryWriteInfoForException(exception);
    AddExceptionToDumped(exception);
    // Resolution failures inside native interop get a service dump plus a custom error; every
    // other exception gets a full dump.
    if (ShouldWriteAggregatedGuiAndServiceDumps(exception, out var errorTitle, out var errorDescription)) {
      var dumpParams = new CustomErrorParams {
        Title       = errorTitle,
        Description = errorDescription,
        IsManual    = false
      };

      DumpWriterDll.WriteServiceDump(ref dumpParams);
      DumpWriterDll.RaiseCustomError(ref dumpParams);
    }
    else {
      WriteFullDump();
    }

    Environment.FailFast("Terminate on fatal exception on start application", exception);
  }

  /// <summary>
  /// Returns true only for a ResolutionFailedException whose base exception's stack trace contains
  /// the NativeInterop namespace. The title embeds the CRC32 of the description, so identical
  /// failures produce identical titles.
  /// </summary>
  private static Boolean ShouldWriteAggregatedGuiAndServiceDumps(Exception exception, out String errorTitle, out String errorDescription) {
    errorTitle = errorDescription = null!;

    if (exception is not ResolutionFailedException) {
      return false;
    }

    var baseException = exception.GetBaseException();
    var stackTrace    = baseException.StackTrace;
    if (stackTrace == null || stackTrace.IndexOf("NorveVia.Platform.NativeInterop", StringComparison.Ordinal) < 0) {
      return false;
    }

    errorDescription = DumpWriterService.CreateDumpDescription(baseException);
    errorTitle       = $"GUI start failed on NativeInterop call 0x{Crc32.ComputeHash(errorDescription)}\0";

    return true;
  }

  /// <summary>
  /// Registry.GetValue returns null for a missing key and the default 1 for a missing value, so
  /// both count as 1. A value of 0, or one that cannot be converted (for example "abc"), ends
  /// without a dump. Any other value lets the config decide by stack trace.
  /// </summary>
  private static Boolean ShouldTerminateWithoutDumpOnStartApplicationException(String stackTrace) {
    var productDataRegistryPath = $"{Registry.LocalMachine}\\{NativeConstants.ProductDataRegistryPath}";
    var target                  = Registry.GetValue(productDataRegistryPath, "IsServiceUsingLatestBinaries", 1);
    if (target == null) {
      Tracer.TraceError($"Key path {productDataRegistryPath} was not found in registry. Can't obtain its child value IsServiceUsingLatestBinaries, and so, ignore dump.");
      target = 1;
    }

    try {
      var value = Convert.ToInt32(target);
      if (value == 0) {
        Tracer.TraceWarning("Ignore dump due to registry value IsServiceUsingLatestBinaries = 0.");
        return true;
      }

      return _config.IsExceptionScopeExcludedFromDumps(ExceptionConfigScope.ExceptionScopeOnStartApplication, stackTrace);
    }
    catch {
      Tracer.TraceError($"Registry value IsServiceUsingLatestBinaries can not be converted to int. The value " +
                        $"is '{target}'. Have no idea about version of binaries. Ignore dump.");
      return true;
    }
  }

  /// <summary>
  /// A TargetInvocationException is unwrapped so the real exception's type and its own stack trace
  /// are checked. Only configuration, IO and access errors can be skipped, and only when the config
  /// excludes them.
  /// </summary>
  private static Boolean ShouldSkipExceptionOnStartApplication(Exception exception, String stackTrace) {
    if (exception is TargetInvocationException) {
      exception  = exception.UnwrapExceptionIfNecessary();
      stackTrace = exception.StackTrace;
    }

    return exception is (ConfigurationErrorsException or IOException or UnauthorizedAccessException)
             ? _config.IsExceptionExcludedFromDumps(exception, stackTrace)
             : false;
  }

  /// <summary>
  /// While fatal processing is running, returns true with isFatalError set. Returns false only when
  /// both normal processing and the secondary handler throw.
  /// </summary>
  public static Boolean TryProcessApplicationException(this Exception exception, out Boolean isFatalError) {
    Guard.ArgumentIsNotNull(exception);
    if (_isProcessingFatalException) {
      isFatalError = true;
      return true;
    }

    isFatalError = false;

    try {
      ExceptionsDiagnostics.TryWriteInfoForException(exception);
      ProcessException(exception);
    }
    catch (Exception transformException) {
      isFatalError = true;
      try {
        ProcessSecondaryExceptionInService(exception, transformException);
      }
      catch (Exception) {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// The localization handler is removed before it is added so it is never subscribed twice. The
  /// other three handlers are added on every call.
  /// </summary>
  public static void InitHandlers() {
    if (_isDisabled) {
      return;
    }

    TaskScheduler.UnobservedTaskException += ProcessTaskException;
    AppDomain.CurrentDomain.FirstChanceException += ProcessFirstChanceException;

    Guard.GuardFailed += ProcessGuardException;

    Localization.Engine.ExceptionPolicy.ExceptionOccurred -= ProcessExceptionInLocExtension;
    Localization.Engine.ExceptionPolicy.ExceptionOccurred += ProcessExceptionInLocExtension;
  }

  /// <summary>
  /// Setting the flag also turns ProcessException and the startup path into no-ops and blocks later
  /// InitHandlers calls.
  /// </summary>
  public static void Disable() {
    _isDisabled = true;

    TaskScheduler.UnobservedTaskException -= ProcessTaskException;
    AppDomain.CurrentDomain.FirstChanceException -= ProcessFirstChanceException;

    Guard.GuardFailed -= ProcessGuardException;

    Localization.Engine.ExceptionPolicy.ExceptionOccurred -= ProcessExceptionInLocExtension;
  }

  private static void ProcessTaskException(Object sender, UnobservedTaskExceptionEventArgs e) {
    // Marks the task exception as observed before processing, so the runtime treats it as handled.
    e.SetObserved();
    ProcessException(e.Exception);
  }

  /// <summary>
  /// Runs for every thrown exception, including ones that are caught later, so all checks here stay
  /// cheap until a dump is chosen.
  /// </summary>
  [SecurityCritical]
  private static void ProcessFirstChanceException(Object sender, FirstChanceExceptionEventArgs e) {
    if (_isProcessingFatalException) {
      return;
    }

    var exception         = e.Exception;
    var wasExceptionDumped = WasExceptionDumped(exception);
    // An instance that is already recorded returns before the termination checks. An InnerDumped
    // exception still goes through them and returns later.
    if (wasExceptionDumped == ExceptionDumpedState.DumpedItself) {
      return;
    }

    var stackTrace = Environment.StackTrace;
    Tracer.TraceError($"First chance exception: {exception};{Environment.NewLine}current stacktrace: {stackTrace}");
    if (OperatingSystemInfo.IsWin7 && _config.IsExceptionWin7Specific(exception, stackTrace)) {
      Environment.FailFast("Terminate on Windows 7 specific error.", exception);
    }

    if (User32Dll.GetSystemMetrics(SystemMetric.SmShuttingdown) != 0) {
      Environment.FailFast("Terminate on shutting down of the current session", exception);
    }

    if (exception is COMException comException && comException.ErrorCode == unchecked((Int32)0x8007045B) /*ERROR_SHUTDOWN_IN_PROGRESS*/) {
      Environment.FailFast("A system shutdown is in progress.", exception);
    }

    if (wasExceptionDumped != ExceptionDumpedState.NotDumped) {
      return;
    }

    var exceptionType                       = exception.GetType();
    var unwrappedException                  = exception.UnwrapExceptionIfNecessary();
    // The BSOD check runs on the unwrapped exception whether or not a dump follows; its result is
    // not used.
    GenerateBsodEventIfNecessary(unwrappedException, stackTrace);
    if (ShouldWriteDumpOnFirstChanceException(unwrappedException, stackTrace, out var isKnownExceptionTypeOnFirstException)) {
      Tracer.TraceWarning($"Writing dump on first chance exception: {exceptionType}");
      ExceptionsDiagnostics.TryWriteInfoForException(exception);
      AddExceptionToDumped(exception);

      if (!_suppressDumps) {
        WriteFullDump();
      }

      // In non-release builds every dumped exception terminates the process; in release builds
      // only critical ones do.
      if (exception.IsCritical() || !NativeConstants.IsReleaseMode) {
        Environment.FailFast("Terminate on critical exception", exception);
      }
      else {
        Trace.TraceWarning($"Exception {exceptionType} is not critical, skipping fail fast");
      }
    }
    else {
      Tracer.TraceWarning($"Skipping dump writing on first chance exception: {exceptionType}");

      // Exceptions excluded by type still get diagnostic info. Known types whose dump was declined
      // do not.
      if (!isKnownExceptionTypeOnFirstException) {
        ExceptionsDiagnostics.TryWriteInfoForException(exception);
      }
    }
  }

  private static Boolean GenerateBsodEventIfNecessary(Exception exception, String stackTrace) {
    if (_config.IsGeneratingBsodEventRequired && exception is Win32Exception && _bsodDecider.Value.ShouldGenerateBsod(stackTrace)) {
      BsodInitiator.GenerateBsod();
      return true;
    }

    return false;
  }

  /// <summary>
  /// Type exclusion is checked first, and then a per-type rule applies. For example, an
  /// OutOfMemoryException in release with 300 MB of managed memory returns false, because the limit
  /// is 512*1024*1024 = 536,870,912 bytes. DevelopmentStateException ignores the exclusion lists,
  /// and ArgumentException is also checked against its full ToString text.
  /// </summary>
  private static Boolean ShouldWriteDumpOnFirstChanceException(Exception exception, String stackTrace, out Boolean isKnownException) {
    if (!_config.IsFirstChanceExceptionExcludedFromDumpsByType(exception)) {
      isKnownException = true;
      var shouldWriteDumpOnKnownException = !_config.IsExceptionExcludedFromDumps(exception, stackTrace);

      return exception switch {
               NullReferenceException or
               AccessViolationException or
               InvalidOperationException
                 => shouldWriteDumpOnKnownException && ShouldWriteDumpOnCustomSkinException(exception, stackTrace),

               OutOfMemoryException
                 => shouldWriteDumpOnKnownException && (GC.GetTotalMemory(false) >= 512 * 1024 * 1024 || !NativeConstants.IsReleaseMode),

               ArgumentException
                 => shouldWriteDumpOnKnownException &&
                    !_config.IsExceptionExcludedFromDumps(exception, exception.ToString()) &&
                    ShouldWriteDumpOnCustomSkinException(exception, stackTrace),

               DevelopmentStateException
                 => !NativeConstants.IsReleaseMode,

               _ => shouldWriteDumpOnKnownException
             };
    }

    isKnownException = false;

    return false;
  }

  /// <summary>
  /// Returns true (write a dump) unless skin rollback is supported, the stack is XAML-related and
  /// DisableCustomSkinDueToException returns true. Because of short-circuiting, the skin switch is
  /// called only when the first two conditions hold.
  /// </summary>
  private static Boolean ShouldWriteDumpOnCustomSkinException(Exception exception, String stackTrace) {
    return !(_config.IsCustomSkinRollbackOnFailSupported && IsXamlRelatedException(stackTrace)) ||
           !LocalizationPropertiesManager.CustomSkinsSwitch.DisableCustomSkinDueToException(exception);
  }

  /// <summary>
  /// Uses case-sensitive ordinal substring matching, so a stack mentioning "xaml" in lowercase does
  /// not match.
  /// </summary>
  private static Boolean IsXamlRelatedException(String stackTrace) {
    return stackTrace.Contains("Xaml") || stackTrace.Contains("Style") || stackTrace.Contains("UIElement") || stackTrace.Contains("FrameworkElement") ||
           stackTrace.Contains("DependencyObject");
  }

  /// <summary>
  /// The message box is shown in finally, so both exceptions are displayed, the secondary one
  /// first, even if closing a window throws.
  /// </summary>
  private static void ProcessSecondaryExceptionInService(Exception exception, Exception secondaryException) {
    try {
      foreach (Window window in Application.Current.Windows) {
        window.Close();
      }
    }
    finally {
      MessageBox.Show($"{secondaryException}\n\n{exception}");
    }
  }

  /// <summary>
  /// Unlike the other entry points, critical exceptions are rethrown here only after they have been
  /// processed and logged.
  /// </summary>
  private static void ProcessExceptionInLocExtension(LocExtensionExceptionHandledEventArgs e) {
    e.Handled = true;
    ProcessException(e.Exception, e.Description);
    e.Exception.ReThrowIfCritical();
  }

  private static void ProcessException(Exception exception, String message = null) {
    Guard.ArgumentIsNotNull(exception);
    if (_isProcessingFatalException || _isDisabled) {
      return;
    }

    // In non-release builds a NotImplementedException shows a message box instead of reaching
    // LowLevelProcessException.
    if (ProcessNotImplementedException(exception)) {
      return;
    }

    CommonExceptionPolicy.LowLevelProcessException(exception, message);
  }

  private static Boolean ProcessNotImplementedException(Exception exception) {
    if (exception is NotImplementedException && !NativeConstants.IsReleaseMode) {
      var stackTrace      = Environment.StackTrace;
      var innerStackTrace = exception.StackTrace;
      // Both the current call stack and the exception's own stack must pass the exclusion check.
      if (!_config.IsExceptionExcludedFromDumps(exception, stackTrace) && !_config.IsExceptionExcludedFromDumps(exception, innerStackTrace)) {
        Tracer.TraceError($"Current stack:{stackTrace}{Environment.NewLine}Exception:{exception}");
        MessageBox.Show("This functionality is not implemented yet.");

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Dumps unless dumps are suppressed, and terminates only in non-release builds.
  /// </summary>
  private static void ProcessGuardException(Object o, GuardFailedEventArgs e) {
    Tracer.TraceError("Guard exception: " + e.Message + Environment.StackTrace);
    if (!_suppressDumps) {
      WriteFullDump();
    }

    if (!NativeConstants.IsReleaseMode) {
      Environment.FailFast("Terminate on contract violation", e.OriginalException);
    }
  }

  /// <summary>
  /// Marshal.GetExceptionPointers is IntPtr.Zero when no exception is being handled. The custom
  /// handler receives the pointer even when it is zero.
  /// </summary>
  private static void WriteFullDump() {
    var exceptionPointer = Marshal.GetExceptionPointers();
    if (_customDumpHandler == null) {
      if (exceptionPointer == IntPtr.Zero) {
        DumpWriterDll.WriteFullDump();
      }
      else {
        DumpWriterDll.WriteFullDumpEx(exceptionPointer);
      }

      return;
    }

    _customDumpHandler(exceptionPointer);
  }

  /// <summary>
  /// A GuardException is recorded and reported as DumpedItself, which leaves it to
  /// ProcessGuardException. For example, if X is recorded and Y has X as its InnerException, Y
  /// returns InnerDumped. Failures are logged and reported as NotDumped.
  /// </summary>
  private static ExceptionDumpedState WasExceptionDumped(Exception exception) {
    try {
      if (exception is GuardException) {
        AddExceptionToDumped(exception);
        return ExceptionDumpedState.DumpedItself;
      }

      var dumpedExceptions = DumpedExceptions
        .Where(e => e is { IsAlive: true })
        .Select(e => e.Target);
      foreach (var dumpedException in dumpedExceptions) {
        if (ReferenceEquals(exception, dumpedException)) {
          return ExceptionDumpedState.DumpedItself;
        }

        var innerExceptionToCheck = exception?.InnerException;
        while (innerExceptionToCheck != null) {
          if (ReferenceEquals(innerExceptionToCheck, dumpedException)) {
            return ExceptionDumpedState.InnerDumped;
          }

          innerExceptionToCheck = innerExceptionToCheck.InnerException;
        }
      }

      return ExceptionDumpedState.NotDumped;
    }
    catch (Exception transformException) {
      ProcessExceptionInService(transformException);
      return ExceptionDumpedState.NotDumped;
    }
  }

  private static void AddExceptionToDumped(Exception exception) {
    try {
      // The reference comparison keeps the same live instance from being recorded twice.
      if (DumpedExceptions.Where(dumpedException => dumpedException.IsAlive && dumpedException.Target != null).Contains(dumpedException => ReferenceEquals(exception, dumpedException.Target))) {
        return;
      }

      DumpedExceptions.Add(new WeakReference(exception));
    }
    catch (Exception transformException) {
      ProcessExceptionInService(transformException);
    }
  }
}
