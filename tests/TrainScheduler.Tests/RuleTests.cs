/*
 * Tests the rules the jobs rest on: how both parsers read a route's schedule pages, how a route
 * file's header is loaded, and how saving and loading stored routes fail. The static helpers build
 * trains and schedules relative to the current time and are also used by JobTests. One test serves
 * its own page from a local HttpListener and routes requests to it through the default web proxy,
 * putting the proxy back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace TrainScheduler.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: the parsers' reading of the two pages and the stored
    /// routes' files.
    /// </summary>
    [Collection("App")]
    public class ScheduleRules
    {
        /// <summary>
        /// A train leaving a little more than the given minutes from now.
        /// </summary>
        public static RouteTrain Train(int minutesFromNow, string mode, string platform, string notes)
        {
            RouteTrain train = new RouteTrain();
            // One extra minute is added and HH:mm drops the seconds, so the gap to now lands
            // between the given minutes and one more; for 65, at 10:00:30 the start is "11:06",
            // 65.5 minutes away.
            train.Start = DateTime.Now.AddMinutes(minutesFromNow + 1).ToString("HH:mm");
            // The fixed arrival is what the schedule window shows in brackets for a Type 1 train.
            train.Finish = "23:59";
            train.Mode = mode;
            train.Platform = platform;
            train.Notes = notes;
            // Route and Stops are the texts that tapping a train cycles through.
            train.Route = "Москва - Царицыно";
            train.Stops = "Люблино, Перерва";
            return train;
        }

        public static UserSchedule Schedule(int source, params RouteTrain[] trains)
        {
            UserSchedule schedule = new UserSchedule();
            schedule.StationStart = "Москва";
            schedule.StationFinish = "Царицыно";
            schedule.Source = source;
            // Trains is used as given, so an empty params list leaves a schedule with no trains.
            schedule.Trains = trains;
            return schedule;
        }

        /// <summary>
        /// The days of a train that does not run today (a day before 02:00 counts as the one
        /// before).
        /// </summary>
        public static string OffDay()
        {
            // Two hours are taken off before 02:00, so 01:30 on a Sunday counts as Saturday.
            DayOfWeek day = (DateTime.Now.Hour < 2 ? DateTime.Now.AddHours(-2) : DateTime.Now).DayOfWeek;
            // On a weekend day the train runs on weekdays only, and on a weekday it runs at
            // weekends only, so it never runs today.
            return day == DayOfWeek.Saturday || day == DayOfWeek.Sunday ? "по будням" : "по выходным";
        }

        static UserSchedule Route(string from, string to)
        {
            UserSchedule schedule = Schedule(0);
            schedule.StationStart = "Москва (Курский вокзал)";
            schedule.StationFinish = "Царицыно";
            // The parsers are given the two station IDs, which are used here only as they stand.
            schedule.StStartID = from;
            schedule.StFinishID = to;
            return schedule;
        }

        [Fact]
        public void YandexParserReadsPlatformNoteExpressAndTheDatedPage()
        {
            IParser parser = new YandexParser();
            UserSchedule schedule = Route("2000001", "2000105");

            // The trains are checked by position in the order the parser returns them.
            Assert.True(parser.UpdateFromServer(ref schedule));
            RouteTrain first = schedule.Trains[0], weekdays = schedule.Trains[1], express = schedule.Trains[2], weekend = schedule.Trains[3];
            Assert.Equal(new[] { "05:40", "06:10", "путь 2", "ежедневно", "Москва (Курский вокзал) - Царицыно", "Текстильщики, Люблино, Перерва, Москворечье", "" },
                new[] { first.Start, first.Finish, first.Platform, first.Mode, first.Route, first.Stops, first.Notes });
            Assert.Equal(new[] { "", "по будням" }, new[] { weekdays.Platform, weekdays.Mode });
            // The express train gets Type 1 and ordinary trains keep 0.
            Assert.Equal(new[] { 0, 1 }, new[] { first.Type, express.Type });
            Assert.Equal("кроме 31 декабря", weekend.Notes);

            // Today's schedule puts the date into Mode for every train and leaves no notes.
            Assert.True(parser.GetTodayShedule(ref schedule));
            Assert.All(schedule.Trains, t => Assert.Equal(DateTime.Now.ToShortDateString(), t.Mode));
            Assert.DoesNotContain(schedule.Trains, t => t.Notes != "");
        }

        [Fact]
        public void MobileParserReadsExpressArrivalPlatformAndDays()
        {
            IParser parser = new MobileYandexParser();
            UserSchedule schedule = Route("2000001", "2000105");

            Assert.True(parser.UpdateFromServer(ref schedule));
            RouteTrain first = schedule.Trains[0], weekdays = schedule.Trains[1], express = schedule.Trains[2];
            Assert.Equal(new[] { "05:40", "06:10", "путь 2", "ежедневно" }, new[] { first.Start, first.Finish, first.Platform, first.Mode });
            Assert.Equal(new[] { "", "по будням" }, new[] { weekdays.Platform, weekdays.Mode });
            Assert.Equal(new[] { 0, 1 }, new[] { first.Type, express.Type });
            // The mobile parser also reads the express train's arrival time.
            Assert.Equal("08:48", express.Finish);
        }

        [Fact]
        public void PairWithoutTrainsFailsAndKeepsTheOldTrains()
        {
            foreach (IParser parser in new IParser[] { new YandexParser(), new MobileYandexParser() })
            {
                // The same ID at both ends gives a pair with no trains.
                UserSchedule schedule = Route("2000001", "2000001");
                RouteTrain[] old = schedule.Trains;

                Assert.False(parser.UpdateFromServer(ref schedule));
                Assert.False(parser.GetTodayShedule(ref schedule));
                // A failed update or today's load leaves the same Trains array in place rather
                // than clearing it.
                Assert.Same(old, schedule.Trains);
            }
        }

        [Fact]
        public void YandexParserCutsALongDepartureAndReadsDaysWithoutANote()
        {
            // A one-train page whose departure cell carries text before the time, and whose days
            // cell has no note after the days.
            string page = "<html><body><table><tbody><tr><td><span>1</span><a>А - Б</a></td><td><div><span>отпр. 06:10</span></div><div></div></td>"
                + "<td><div><span>06:40</span></div></td><td></td><td><div>без остановок</div></td><td><div><span>ежедневно</span><br/></div></td></tr></tbody></table></body></html>";
            HttpListener listener = new HttpListener();
            // A random port from 19000 to 19999 makes a clash with a port already in use less
            // likely.
            int port = 19000 + new Random().Next(1000);
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            // The default proxy is kept so that it can be put back in finally.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Serves exactly one request, which is all that a single UpdateFromServer call
                // needs here.
                HttpListenerContext context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(page);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                // Sending every request through the local listener means the parser gets this page
                // whatever URL it asks for.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
                UserSchedule schedule = Route("2000001", "2000105");

                Assert.True(new YandexParser().UpdateFromServer(ref schedule));
                // The departure is cut down to "06:10", the days are read, and the note stays
                // empty.
                Assert.Equal(new[] { "06:10", "ежедневно", "" }, new[] { schedule.Trains.Single().Start, schedule.Trains.Single().Mode, schedule.Trains.Single().Notes });
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
            }
        }

        [Fact]
        public void LoadHeaderStopsAtABadValueButKeepsTheFileName()
        {
            string file = Path.Combine(Path.GetTempPath(), "header-test.xml");
            // DateOfSchedule holds a value that is not a date, with Source and Trains placed after
            // it in the file.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><UserSchedule><StationStart>Люблино</StationStart><StFinishID>2000105</StFinishID>"
                + "<DirectionID>msk_kursk</DirectionID><DateOfSchedule>вчера</DateOfSchedule><Source>1</Source><Trains><RouteTrain /></Trains></UserSchedule>");

            UserSchedule header = (UserSchedule)AppFixture.Call(typeof(UserRoutes), "LoadHeader", file);

            // Fields read before the bad value are kept, and the file name is set whatever the
            // content.
            Assert.Equal(new[] { file, "Люблино", "2000105", "msk_kursk" }, new[] { header.ScheduleFileName, header.StationStart, header.StFinishID, header.DirectionID });
            // Nothing after the bad value is read, so Source keeps its default of 0 and Trains
            // stays null.
            Assert.Equal(0, header.Source);
            Assert.Null(header.Trains);
            File.Delete(file);
        }

        [Fact]
        public void SaveRouteFailsWhenTheFileCannotBeWritten()
        {
            UserSchedule schedule = Route("2000001", "2000105");
            // A directory path cannot be opened as a file, so writing to it fails.
            schedule.ScheduleFileName = Path.GetTempPath();

            // SaveRoute reports the failure by returning false.
            Assert.False((bool)AppFixture.Call(typeof(UserRoutes), "SaveRoute", schedule));
        }

        [Fact]
        public void LoadTrainScheduleGivesNullForABadIndexAndKeepsTheCurrentOne()
        {
            UserRoutes.CurrentSheduleIndex = 0;

            // An index equal to Length is one past the end, so no route is loaded and the result
            // is null.
            Assert.Null(UserRoutes.LoadTrainSchedule(UserRoutes.StoredRoutes.Length));
            // The current index is left as it was when the load fails.
            Assert.Equal(0, UserRoutes.CurrentSheduleIndex);
        }
    }
}
