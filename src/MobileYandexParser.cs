/*
 * Fetches a suburban train schedule from a mobile schedule page and turns it into a UserSchedule.
 * UpdateFromServer builds the query from the station and direction IDs. GetScheduleFromServer runs
 * GetHTML and hides any failure. GetHTML downloads the page and cuts out the schedule list, and
 * ParseXML reads one RouteTrain from each list item. Only the Trains array of the caller's
 * schedule is replaced, and only when at least one train was read.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;

namespace TrainScheduler
{
    class MobileYandexParser : IParser
    {
        #region Члены IParser

        public bool UpdateFromServer(ref UserSchedule Shedule)
        {
            string Request = "http://m.rasp.yandex.ru/suburban_search?mode=all&station_from=" + Shedule.StStartID + "&station_to=" + Shedule.StFinishID + "&direction="+Shedule.DirectionID;
            // A null result here covers network errors, a page without the list and any parse
            // failure, so the caller's schedule is left untouched and false is returned.
            UserSchedule newSchedule = GetScheduleFromServer(Request);
            if (newSchedule != null)
            {
                Shedule.Trains = newSchedule.Trains;
                return true;
            }
            return false;
        }

        public bool GetTodayShedule(ref UserSchedule Shedule)
        {
            // The query already asks for all trains, so today's schedule uses the same request.
            return UpdateFromServer(ref Shedule);
        }


        #endregion
        #region Тупые приватные методы

        private UserSchedule GetHTML(string RequestString)
        {

            UserSchedule Schedule = null;

            WebRequest request = WebRequest.Create(RequestString);

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            Stream objStream = response.GetResponseStream();

            StreamReader objReader = new StreamReader(objStream, Encoding.UTF8);

            string page;
            try
            {
                page = objReader.ReadToEnd();
            }
            finally
            {
                objReader.Close();
                objStream.Close();
                response.Close();
            }

            // Only the first such list is used; if the marker or its closing tag is missing, null
            // is returned.
            int start = page.IndexOf("<ul class=\"b-holster b-schedule-electric-train\">");

            if (start != -1)
            {
                int end = page.IndexOf("</ul>", start);
                if (end != -1)
                {
                    // Adding 5, the length of "</ul>", keeps the closing tag so the fragment stays
                    // well-formed.
                    page = page.Substring(start, end - start + 5);
                    page = page.Replace("&nbsp;", " ");
                    page = page.Replace("&mdash;", "-");
                    // Any other entity left in the fragment would make XmlDocument reject it, so
                    // every remaining ampersand is dropped.
                    page = page.Replace("&", "");
                    // Wrapping the fragment in a schedule root lets ParseXML reach the list as
                    // that root's first child.
                    page = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n<schedule>\r\n" + page + "</schedule>\r\n";
                    Schedule = ParseXML(page);
                }
            }

            return Schedule;
        }

        private UserSchedule GetScheduleFromServer(string RequestString)
        {
            UserSchedule Schedule = null;
            
            try
            {
                // Every exception is swallowed, so callers see only null for any failure.
                Schedule = GetHTML(RequestString);
            }
            catch (Exception)
            {
            }

            return Schedule;
        }

        private UserSchedule ParseXML(string xml)
        {

            XmlDocument xmlDoc = new XmlDocument();
            
            xmlDoc.LoadXml(xml);
            
            UserSchedule Schedule = new UserSchedule();

            // Child 0 of the document is the XML declaration, so child 1 is the schedule root and
            // its first child is the list.
            XmlNode xmldet = xmlDoc.ChildNodes[1].ChildNodes[0];

            System.Collections.ArrayList arrTrains = new System.Collections.ArrayList();

            foreach (XmlNode xmlnod in xmldet)
            {
                RouteTrain newTrain = new RouteTrain();
                // A class attribute containing "sputnik" marks the train as Type 1; otherwise Type
                // stays 0.
                if (xmlnod.ChildNodes[0].Attributes["class"].Value.Contains("sputnik"))
                {
                    newTrain.Type = 1;
                }
                newTrain.Start = xmlnod.ChildNodes[0].ChildNodes[0].InnerText.Trim();
                // Finish is read from the third child node's Value, so that node must be a text
                // node.
                newTrain.Finish = xmlnod.ChildNodes[0].ChildNodes[2].Value.Trim();
                newTrain.Mode = xmlnod.ChildNodes[1].InnerText.Trim();
                if (xmlnod.ChildNodes.Count > 2)
                {
                    newTrain.Platform = xmlnod.ChildNodes[2].InnerText.Trim();
                }

                arrTrains.Add(newTrain);
            }

            // An empty list yields null, so the caller reports failure instead of clearing its
            // trains.
            if (arrTrains.Count == 0)
            {
                return null;
            }

            Schedule.Trains = (RouteTrain[])arrTrains.ToArray(typeof(RouteTrain));

            return Schedule;
        }
        #endregion
    }
}
