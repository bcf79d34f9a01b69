using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrainScheduler.Tests
{
    /// <summary>
    /// Runs once before every test: a clean folder beside the exe with one route file written by
    /// hand, and the timetable server stand-in as the HTTP proxy, as the README starts them.
    /// </summary>
    public class AppFixture
    {
        public static readonly string AppDir = Path.GetDirectoryName(typeof(UserRoutes).Assembly.Location);

        public AppFixture()
        {
            string routes = Path.Combine(AppDir, "UserRoutes");
            if (Directory.Exists(routes)) Directory.Delete(routes, true);
            Directory.CreateDirectory(routes);
            File.Delete(Path.Combine(AppDir, "TrainScheduler.cfg.xml"));

            UserSchedule schedule = new UserSchedule();
            schedule.StationStart = "Перерва";
            schedule.StationFinish = "Москва (Курский вокзал)";
            schedule.StStartID = "2000103";
            schedule.StFinishID = "2000001";
            schedule.DateOfSchedule = new DateTime(2026, 1, 2);
            schedule.Trains = new RouteTrain[0];
            using (StreamWriter writer = new StreamWriter(Path.Combine(routes, "Перерва-Москва (Курский вокзал).xml")))
            {
                new XmlSerializer(typeof(UserSchedule)).Serialize(writer, schedule);
            }

            int port = 18000 + new Random().Next(1000);
            RaspServer.Program.Start(port);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        /// <summary>
        /// Calls a private method; a Type as target calls a static one.
        /// </summary>
        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Starts a fetch and returns the schedule that ScheduleSaved hands on.
        /// </summary>
        public static UserSchedule Saved(Action start)
        {
            UserSchedule saved = null;
            ManualResetEvent done = new ManualResetEvent(false);
            TrainScheduleDelegate handler = delegate (UserSchedule s) { saved = s; done.Set(); };
            UserRoutes.ScheduleSaved += handler;
            try
            {
                start();
                Assert.True(done.WaitOne(30000), "ScheduleSaved was not raised");
                return saved;
            }
            finally
            {
                UserRoutes.ScheduleSaved -= handler;
            }
        }

        /// <summary>
        /// Sets the schedule source as the settings dialog does.
        /// </summary>
        public static void UseSource(int source)
        {
            ProgramConfig.Current.SheduleSource = source;
            UserRoutes.SetParser(source);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
