/*
 * Builds the dependency container the tests run on, from the shared logic's common registrations
 * followed by overrides for the platform services. A DispatchProxy answers each interface in Inert
 * with default values. Small classes cover connectivity, strings, metadata, HTTP handlers and
 * preferences, and the SQLite database sits in a fresh temporary folder. TestApp builds the
 * container in its constructor and deletes that folder in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using LorneVex.Core.Mobile.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.AndroidCommon.Implementations;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimer.Monitoring;

namespace WorkingTimer.Tests
{
    /// <summary>
    /// The shared logic's container on a database in a temporary folder; the platform services it
    /// takes are preferences in memory and inert stand-ins for the rest.
    /// </summary>
    public sealed class TestApp : ContainerSetup, IDisposable
    {
        /// <summary>
        /// IConnectionValidator and IStringProvider are registered again below; Microsoft DI
        /// resolves a single service from its last registration, so those later classes are the
        /// ones used.
        /// </summary>
        static readonly Type[] Inert =
        {
            typeof(IAnalytics), typeof(IConnectionValidator),
            typeof(IStringProvider), typeof(IStorageInfo), typeof(IPermissionValidator), typeof(IDeviceInfoProvider),
            typeof(IEmailSender), typeof(ILocStore), typeof(IWTMetadataProvider), typeof(IExceptionConvertor),
            typeof(IFacebookConnection), typeof(IGoogleConnection)
        };

        /// <summary>
        /// A new GUID in "N" format (32 hex digits, no dashes) gives each instance its own folder,
        /// so two apps never share a database file.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wt-test-" + Guid.NewGuid().ToString("N"));
        public readonly IServiceProvider Services;
        readonly bool _online;

        /// <summary>
        /// Offline, no call leaves the process; online, the app's settings point every call at
        /// the replacement server.
        /// </summary>
        public TestApp(bool online = false)
        {
            // RegisterDependencies reads this flag, so it is set before CreateContainer.
            _online = online;
            Services = CreateContainer();
        }

        public T Get<T>() => Services.GetRequiredService<T>();

        protected override void RegisterDependencies(IServiceCollection cb)
        {
            // The common registrations go first so that each test registration after them wins on
            // resolution.
            RegisterCommonDependencies(cb, new WorkingTimer.App.AppConfig());
            // One proxy instance per interface, shared for the container's lifetime.
            foreach (var type in Inert)
                cb.AddSingleton(type, InertProxy.Create(type));
            // Without this the inert validator's IsConnected returns a completed task holding
            // false.
            if (_online)
                cb.AddSingleton<IConnectionValidator, Online>();
            cb.AddSingleton<IStringProvider, StringIds>();
            cb.AddSingleton<IMetadataProvider, TestMetadata>();
            cb.AddSingleton<ISQLite>(new SQLiteDatabase(Folder));
            cb.AddSingleton<IPreferenceStore, MemoryPreferences>();
            cb.AddSingleton<IHttpClientHandlerProvider, PlainHandlerProvider>();
        }

        public void Dispose()
        {
            // Recursive delete. A missing folder raises DirectoryNotFoundException, a subclass of
            // IOException, so it is swallowed like a file still in use. Other exceptions, such as
            // UnauthorizedAccessException, still propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public class Online : IConnectionValidator
    {
        public Task<bool> IsConnected() => Task.FromResult(true);
    }

    /// <summary>
    /// Shows each string by its id.
    /// </summary>
    public class StringIds : IStringProvider
    {
        public string GetString(string sid) => sid;
        public string GetMonthName(int month) => month.ToString();
    }

    public class TestMetadata : IMetadataProvider
    {
        public LorneVex.Core.Mobile.Models.Metadata Provide() => new LorneVex.Core.Mobile.Models.Metadata { AppVersionCode = 1 };
    }

    public class PlainHandlerProvider : IHttpClientHandlerProvider
    {
        public System.Net.Http.HttpClientHandler Provide() => new System.Net.Http.HttpClientHandler();
    }

    public class MemoryPreferences : IPreferenceStore
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// A missing key returns defVal. A stored value is converted to TResult, or to its
        /// underlying type when TResult is nullable: SetValue("k", 5) then
        /// GetValue&lt;long?&gt;("k") yields 5L. A value that cannot be converted makes ChangeType
        /// throw.
        /// </summary>
        public TResult GetValue<TResult>(string key, TResult defVal = default)
            => _values.TryGetValue(key, out var v) ? (TResult)Convert.ChangeType(v, Nullable.GetUnderlyingType(typeof(TResult)) ?? typeof(TResult)) : defVal;
        public void SetValues(Dictionary<string, object> values) { foreach (var kv in values) SetValue(kv.Key, kv.Value); }
        /// <summary>
        /// Null removes the key, so a later GetValue falls back to its default instead of
        /// converting null.
        /// </summary>
        public void SetValue(string key, object value) { if (value == null) _values.Remove(key); else _values[key] = value; }
        public void ClearValues(params string[] keys) { foreach (var k in keys) _values.Remove(k); }
    }

    /// <summary>
    /// Answers every call with nothing: default values and completed tasks.
    /// </summary>
    public class InertProxy : DispatchProxy
    {
        /// <summary>
        /// The interface is known only at run time, so the generic DispatchProxy.Create&lt;T,
        /// TProxy&gt;() is found by reflection, by its two type parameters and empty argument list,
        /// and then invoked statically.
        /// </summary>
        public static object Create(Type type)
            => typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes)
                .MakeGenericMethod(type, typeof(InertProxy)).Invoke(null, null);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var type = method.ReturnType;
            // A plain Task completes at once, so awaiting callers continue straight away.
            if (type == typeof(Task)) return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // For Task<T> the result is default(T): a zero instance for value types and null
                // otherwise, so Task<bool> yields false and Task<string> yields null.
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
            // Other value types get their zero value; void and reference types get null.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
