// Stand-in for the FluentScheduler library (not served): registries of jobs run every so many hours on timers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluentScheduler
{
    public interface IJob
    {
        void Execute();
    }

    public class Registry
    {
        internal readonly List<Schedule> schedules = new List<Schedule>();

        public Schedule Schedule<T>() where T : IJob, new()
        {
            var schedule = new Schedule(() => new T().Execute());
            schedules.Add(schedule);
            return schedule;
        }
    }

    public class Schedule
    {
        internal readonly Action job;
        internal TimeSpan interval;

        internal Schedule(Action job) => this.job = job;

        public TimeUnit ToRunEvery(int interval) => new TimeUnit(this, interval);
    }

    public class TimeUnit
    {
        private readonly Schedule schedule;
        private readonly int count;

        internal TimeUnit(Schedule schedule, int count)
        {
            this.schedule = schedule;
            this.count = count;
        }

        public void Hours() => schedule.interval = TimeSpan.FromHours(count);
    }

    /// <summary>
    /// Runs each scheduled job once its interval has passed, and again after every interval.
    /// </summary>
    public static class JobManager
    {
        private static readonly List<Timer> timers = new List<Timer>();

        public static void Initialize(Registry registry)
        {
            lock (timers)
            {
                foreach (Schedule schedule in registry.schedules)
                    timers.Add(new Timer(_ => schedule.job(), null, schedule.interval, schedule.interval));
            }
        }

        public static void Stop()
        {
            lock (timers)
            {
                timers.ForEach(t => t.Dispose());
                timers.Clear();
            }
        }
    }
}
