// Stands in for the two timetable pages that TrainScheduler's parsers read
// (rasp.yandex.ru/search/suburban/ and m.rasp.yandex.ru/suburban_search), which cannot be reached
// here. It serves HTTP on this machine at the port given on its command line and is used as the
// program's HTTP proxy; each page is computed from the request and timetable.txt beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace RaspServer
{
    public class Program
    {
        class Train
        {
            public string Number, Days, Platform, Note;
            public bool Express;
            public string[] StopIds, StopTimes;
        }

        /// <summary>
        /// A train between two of its stops, as one row of a page.
        /// </summary>
        class Trip
        {
            public Train Train;
            public int From, To;
        }

        static Dictionary<string, string> Names = new Dictionary<string, string>();
        static List<Train> Trains = new List<Train>();

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("RaspServer: http://*:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Reads the timetable and answers requests on a background thread.
        /// </summary>
        public static void Start(int Port)
        {
            Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "timetable.txt"));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + Port + "/");
            listener.Start();
            Thread worker = new Thread(delegate () { while (true) Answer(listener.GetContext()); });
            worker.IsBackground = true;
            worker.Start();
        }

        static void Load(string FileName)
        {
            foreach (string line in File.ReadAllLines(FileName, Encoding.UTF8))
            {
                if (line.StartsWith("#") || line.Trim() == "") continue;
                string[] parts = line.Split('|');
                if (parts.Length == 1)
                {
                    int equals = line.IndexOf('=');
                    Names[line.Substring(0, equals)] = line.Substring(equals + 1);
                    continue;
                }
                Train train = new Train();
                train.Number = (6001 + Trains.Count).ToString();
                train.Days = parts[0];
                train.Express = parts[1] == "1";
                train.Platform = parts[2];
                train.Note = parts[3];
                string[] stops = parts[4].Split(',');
                train.StopIds = new string[stops.Length];
                train.StopTimes = new string[stops.Length];
                for (int i = 0; i < stops.Length; i++)
                {
                    string[] stop = stops[i].Split(' ');
                    train.StopIds[i] = stop[0];
                    train.StopTimes[i] = stop[1];
                }
                Trains.Add(train);
            }
        }

        static void Answer(HttpListenerContext Context)
        {
            var query = Context.Request.QueryString;
            string page;
            switch (Context.Request.Url.AbsolutePath)
            {
                case "/search/suburban/":
                    page = FullPage(StationId(query["fromId"]), StationId(query["toId"]), query["when"]);
                    break;
                case "/suburban_search":
                    page = MobilePage(query["station_from"], query["station_to"]);
                    break;
                default:
                    Context.Response.StatusCode = 404;
                    page = "<html><body>Страница не найдена</body></html>";
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(page);
            Context.Response.ContentType = "text/html; charset=utf-8";
            Context.Response.ContentLength64 = body.Length;
            Context.Response.OutputStream.Write(body, 0, body.Length);
            Context.Response.Close();
        }

        /// <summary>
        /// The full page writes each id with an "s" before it.
        /// </summary>
        static string StationId(string Value)
        {
            return Value != null && Value.StartsWith("s") ? Value.Substring(1) : Value;
        }

        static bool RunsOn(Train Train, DateTime Day)
        {
            bool weekend = Day.DayOfWeek == DayOfWeek.Saturday || Day.DayOfWeek == DayOfWeek.Sunday;
            if (Train.Days == "по будням") return !weekend;
            if (Train.Days == "по выходным") return weekend;
            return true;
        }

        /// <summary>
        /// The trains that stop at From and later at To, on Day or on any day when Day is null, in
        /// order of departure from From.
        /// </summary>
        static List<Trip> FindTrips(string From, string To, DateTime? Day)
        {
            List<Trip> trips = new List<Trip>();
            foreach (Train train in Trains)
            {
                int from = Array.IndexOf(train.StopIds, From);
                int to = Array.LastIndexOf(train.StopIds, To);
                if (from == -1 || to <= from || (Day != null && !RunsOn(train, Day.Value))) continue;
                Trip trip = new Trip();
                trip.Train = train;
                trip.From = from;
                trip.To = to;
                trips.Add(trip);
            }
            trips.Sort(delegate (Trip a, Trip b) { return string.CompareOrdinal(a.Train.StopTimes[a.From], b.Train.StopTimes[b.From]); });
            return trips;
        }

        /// <summary>
        /// One table row a train: route, departure with platform, arrival, express mark, stops,
        /// and for all days the days with the note.
        /// </summary>
        static string FullPage(string From, string To, string When)
        {
            DateTime day;
            bool dated = DateTime.TryParseExact(When, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
            StringBuilder page = new StringBuilder("<html><head><meta charset=\"utf-8\"/><title>Расписание электричек</title></head><body>\r\n<table class=\"b-timetable\"><tbody>\r\n");
            foreach (Trip trip in FindTrips(From, To, dated ? day : (DateTime?)null))
            {
                Train train = trip.Train;
                List<string> stops = new List<string>();
                for (int i = trip.From + 1; i < trip.To; i++) stops.Add(Names[train.StopIds[i]]);
                page.Append("<tr><td><span>" + train.Number + "</span><a href=\"/thread/" + train.Number + "\">" + Names[train.StopIds[0]] + " - " + Names[train.StopIds[train.StopIds.Length - 1]] + "</a></td>");
                page.Append("<td><div><span>" + train.StopTimes[trip.From] + "</span></div><div>" + (train.Platform != "" ? "<span>" + train.Platform + "</span>" : "") + "</div></td>");
                page.Append("<td><div><span>" + train.StopTimes[trip.To] + "</span></div></td>");
                page.Append(train.Express ? "<td><span class=\"b-express\"></span><span>экспресс</span></td>" : "<td></td>");
                page.Append("<td><div>" + (stops.Count > 0 ? string.Join(", ", stops.ToArray()) : "без остановок") + "</div></td>");
                if (!dated) page.Append("<td><div><span>" + train.Days + "</span>" + (train.Note != "" ? "<br/><span>" + train.Note + "</span>" : "") + "</div></td>");
                page.Append("</tr>\r\n");
            }
            page.Append("</tbody></table>\r\n</body></html>\r\n");
            return page.ToString();
        }

        /// <summary>
        /// One list item a train: departure and arrival (with "sputnik" in the class of an
        /// express), the days, and the platform where there is one.
        /// </summary>
        static string MobilePage(string From, string To)
        {
            StringBuilder page = new StringBuilder("<html><head><meta charset=\"utf-8\"/><title>Электрички</title></head><body>\r\n<ul class=\"b-holster b-schedule-electric-train\">\r\n");
            foreach (Trip trip in FindTrips(From, To, null))
            {
                Train train = trip.Train;
                page.Append("<li><div class=\"b-train" + (train.Express ? " b-train_sputnik" : "") + "\"><b>" + train.StopTimes[trip.From] + "</b><i> - </i>" + train.StopTimes[trip.To] + "</div>");
                page.Append("<div class=\"b-days\">" + train.Days + "</div>");
                if (train.Platform != "") page.Append("<div class=\"b-platform\">" + train.Platform + "</div>");
                page.Append("</li>\r\n");
            }
            page.Append("</ul>\r\n</body></html>\r\n");
            return page.ToString();
        }
    }
}
