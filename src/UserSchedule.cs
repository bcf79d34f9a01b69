/*
 * Holds a route's station names, IDs, direction and date, plus the trains parsers fill in.
 * RouteTrain fields start as 0 or empty strings, so unparsed fields are never null.
 */
using System;

namespace TrainScheduler
{
    public class RouteTrain
    {
        public int Type = 0;
        public int SheduleSourse = 0;
        public string Start = "";
        public string Finish = "";
        public string Mode = "";
        public string Notes = "";
        public string Route = "";
        public string Stops = "";
        public string Platform = "";
    }

    public class UserSchedule
    {

        /// <summary>
        /// XmlIgnore keeps the file name out of serialized XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string ScheduleFileName;


        public string StationStart;

        public string StationFinish;

        public string StStartID;

        public string StFinishID;

        public string DirectionID;

        public DateTime DateOfSchedule;

        public int Source;

        /// <summary>
        /// Null until a parser assigns it.
        /// </summary>
        public RouteTrain[] Trains;

    }
}
