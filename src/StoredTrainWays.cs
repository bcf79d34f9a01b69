/*
 * Reads cities, ways and stations from trainways.xml next to the executable. The file is loaded
 * once in the static constructor. Every lookup walks from the root through the city node chosen by
 * ProgramConfig.Current.City, then a way index, then a station index. Cities and ways carry a
 * caption attribute, ways also a direction attribute, and stations an id attribute plus a text
 * caption.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Reflection;

namespace TrainScheduler
{
    public class TrainStation
    {
        public string Caption;
        public string StationID;
    }

    class StoredTrainWays
    {
        private static XmlNode RootNode;

        /// <summary>
        /// A missing or malformed file makes the first use of this class throw.
        /// </summary>
        static StoredTrainWays()
        {
            string trainWaysFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "trainways.xml");

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(trainWaysFile);
            // LastChild skips the XML declaration and takes the root element.
            RootNode = xmldoc.LastChild;
        }

        public static string[] GetWays()
        {
            ArrayList tmpWays = new ArrayList();

            foreach (XmlNode way in RootNode.ChildNodes[ProgramConfig.Current.City].ChildNodes)
            {
                tmpWays.Add(way.Attributes["caption"].Value);
            }

            return (string[])tmpWays.ToArray(typeof(string));
        }

        public static string[] GetCityList()
        {
            ArrayList tmpCities = new ArrayList();

            foreach (XmlNode city in RootNode.ChildNodes)
            {
                tmpCities.Add(city.Attributes["caption"].Value);
            }

            return (string[])tmpCities.ToArray(typeof(string));
        }

        public static string GetDirection(int Way)
        {
            // An out-of-range city or way index throws here, since nothing catches it.
            return RootNode.ChildNodes[ProgramConfig.Current.City].ChildNodes[Way].Attributes["direction"].Value;
        }

        public static TrainStation[] GetStations(int Way)
        {
            ArrayList tmpStations = new ArrayList();

            for (int i = 0; i < RootNode.ChildNodes[ProgramConfig.Current.City].ChildNodes[Way].ChildNodes.Count; i++)
            {
                // Stations that fail to read are skipped, so positions in the returned array can
                // differ from node indices.
                TrainStation StoredStation = GetStation(Way, i);
                if (StoredStation != null)
                {
                    tmpStations.Add(StoredStation);
                }
            }

            return (TrainStation[])tmpStations.ToArray(typeof(TrainStation));
        }

        public static TrainStation GetStation(int Way, int Index)
        {
            TrainStation Station = new TrainStation();

            // Any failure, such as a missing id attribute or an index past the end, yields null
            // instead of throwing.
            try
            {
                Station.Caption = RootNode.ChildNodes[ProgramConfig.Current.City].ChildNodes[Way].ChildNodes[Index].FirstChild.Value;
                Station.StationID = RootNode.ChildNodes[ProgramConfig.Current.City].ChildNodes[Way].ChildNodes[Index].Attributes["id"].Value;
            }
            catch
            {
                Station = null;
            }

            return Station;
        }
    }
}
