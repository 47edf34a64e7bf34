/*
 * Registry key-value storage whose exception hook passes failures to ExceptionPolicy. When it is
 * built with a driver-blockings factory, the hook also fetches the latest driver blocks and traces
 * how many there are.
 */
using System;
using System.Collections.Generic;
using NorveVia.Platform.NativeInterop;
using NorveVia.Platform.NativeInterop.Eka.Bl;
using NorveVia.Platform.NativeInterop.Eka.Bl.BlockingOperaton;
using NorveVia.Platform.NativeInterop.Eka.Bl.DriverBlocking;
using NorveVia.UI.Core;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.Log;
using NorveVia.UI.Framework.Storage;
using NorveVia.UI.Framework.Storage.KeyValue;
using Microsoft.Win32;

namespace NorveVia.Pure.RestoreTool.Visuals.Services {
    public class RegistryStorageService : RegistryKeyValueStorage
    {
        private static readonly ComponentTracer Trace = ComponentTracer.Get("Common");
        private readonly Lazy<IDriverBlockingsLog>? _driverBlockingsLog;

        public RegistryStorageService(string root, IRegistry registry) : base(root, registry)
        {
        }

        /// <summary>
        /// The factory is wrapped in Lazy, so the log is created on the first reported exception.
        /// The two-argument constructor leaves it null, and no blocks are fetched.
        /// </summary>
        public RegistryStorageService(string root, Func<IDriverBlockingsLog> driverBlockingsLogFactory, IRegistry registry) : this(root, registry)
        {
            Guard.ArgumentIsNotNull(driverBlockingsLogFactory);
            _driverBlockingsLog = new Lazy<IDriverBlockingsLog>(driverBlockingsLogFactory);
        }

        protected override void OnException(Exception exception, string message)
        {
            ExceptionPolicy.ProcessExceptionInService(exception, message);

            // Runs after the exception is processed. A critical exception rethrown by
            // ProcessExceptionInService skips this block.
            if (_driverBlockingsLog != null)
            {
                _blocks = _driverBlockingsLog.Value.GetLastBlockings();
                Trace.TraceError($"Total driver blocks: {_blocks.Count}");
            }
        }
        /// <summary>
        /// Static, so the list fetched by any instance replaces the previous one; here it is read
        /// only for its count.
        /// </summary>
        private static IList<DriverBlocking>? _blocks;
    }
}
