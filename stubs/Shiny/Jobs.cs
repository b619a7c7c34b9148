// Stand-in for Shiny.Jobs (the Shiny packages are not served): jobs registered at startup and run
// periodically while their constraints hold.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Shiny.Jobs
{
    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public enum InternetAccess { None, Any, Unmetered }

    public class JobInfo
    {
        public JobInfo(Type jobType, string identifier)
        {
            Type = jobType;
            Identifier = identifier;
        }

        public Type Type { get; }
        public string Identifier { get; }
        public bool BatteryNotLow { get; set; }
        public bool DeviceCharging { get; set; }
        public InternetAccess RequiredInternetAccess { get; set; }
        public bool Repeat { get; set; }
        public TimeSpan PeriodicTime { get; set; }
    }

    public static class JobServiceCollectionExtensions
    {
        /// <summary>The job type becomes resolvable; JobRunner runs it every PeriodicTime.</summary>
        public static void RegisterJob(this IServiceCollection services, JobInfo jobInfo)
        {
            services.AddSingleton(jobInfo);
            services.TryAddTransient(jobInfo.Type);
            services.TryAddSingleton<JobRunner>();
        }
    }

    /// <summary>
    /// One timer per registered JobInfo: first run after PeriodicTime, then every PeriodicTime if
    /// Repeat. A run is skipped while the previous one of the same job is busy, or when internet is
    /// required and the registered IConnectivity reports other than Internet (this host has no
    /// metering or battery information, so Unmetered counts as Any and the battery flags hold).
    /// Disposing the container stops the timers.
    /// </summary>
    class JobRunner : IShinyStartupTask, IDisposable
    {
        readonly IServiceProvider _services;
        readonly List<JobInfo> _jobs;
        readonly List<Timer> _timers = new List<Timer>();
        readonly HashSet<JobInfo> _running = new HashSet<JobInfo>();

        public JobRunner(IServiceProvider services, IEnumerable<JobInfo> jobs)
        {
            _services = services;
            _jobs = jobs.ToList();
        }

        public void Start() => _timers.AddRange(_jobs.Select(job =>
            new Timer(_ => RunAsync(job), null, job.PeriodicTime, job.Repeat ? job.PeriodicTime : Timeout.InfiniteTimeSpan)));

        public void Dispose() => _timers.ForEach(t => t.Dispose());

        async void RunAsync(JobInfo job)
        {
            lock (_running)
                if (!_running.Add(job))
                    return;
            try
            {
                var connectivity = _services.GetService<IConnectivity>();
                if (job.RequiredInternetAccess == InternetAccess.None || connectivity == null || connectivity.NetworkAccess == NetworkAccess.Internet)
                    await ((IJob)_services.GetRequiredService(job.Type)).Run(job, CancellationToken.None);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"Job {job.Identifier} failed: {e}");
            }
            finally
            {
                lock (_running)
                    _running.Remove(job);
            }
        }
    }
}
