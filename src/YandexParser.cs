/*
 * Fetches a suburban train schedule from the full schedule site and converts its results table
 * into a UserSchedule. Both interface methods build a query from the station names and the IDs
 * prefixed with "s". They differ only in the date part: all days, or today's date as dd.MM.yyyy.
 * GetScheduleFromServer hides every failure behind null, and GetHTML downloads the page and cuts
 * out the table body. ParseXML reads each row as a RouteTrain by fixed cell positions. The
 * caller's Trains array is replaced only when at least one row was read.
 */
using System;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;

namespace TrainScheduler
{
    class YandexParser:IParser
    {

        #region Члены IParser

        public bool UpdateFromServer(ref UserSchedule Shedule)
        {
            string Request = "http://rasp.yandex.ru/search/suburban/?fromName=" + Shedule.StationStart + "&fromId=s" + Shedule.StStartID + "&toName=" + Shedule.StationFinish + "&toId=s" + Shedule.StFinishID + "&when=на+все+дни";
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
            // Day, month and four-digit year limit the query to trains on the current day.
            string Request = "http://rasp.yandex.ru/search/suburban/?fromName=" + Shedule.StationStart + "&fromId=s" + Shedule.StStartID + "&toName=" + Shedule.StationFinish + "&toId=s" + Shedule.StFinishID + "&when=" + DateTime.Now.ToString("dd.MM.yyyy");
            UserSchedule newSchedule = GetScheduleFromServer(Request);
            if (newSchedule != null)
            {
                Shedule.Trains = newSchedule.Trains;
                return true;
            }
            return false;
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

            int start = page.IndexOf("<tbody");

            if (start != -1)
            {
                int end = page.IndexOf("</tbody>");
                if (end != -1)
                {
                    // The fragment runs from the first table body opening to the first closing
                    // tag; 8 is the length of "</tbody>", which keeps the closing tag.
                    page = page.Substring(start, end - start + 8);
                    page = page.Replace("&nbsp;", " ");
                    page = page.Replace("&mdash;", "-");
                    // Dropping every remaining ampersand stops XmlDocument from rejecting unknown
                    // entities.
                    page = page.Replace("&", "");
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
            catch
            {
            }

            return Schedule;
        }

        private UserSchedule ParseXML(string xml)
        {

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(xml);

            UserSchedule Schedule = new UserSchedule();

            // Child 1 of the document is the schedule root after the XML declaration, and its
            // first child is the table body whose children are rows.
            XmlNode xmldet = xmlDoc.ChildNodes[1].ChildNodes[0];

            System.Collections.ArrayList arrTrains = new System.Collections.ArrayList();

            foreach (XmlNode xmlnod in xmldet)
            {
                RouteTrain newTrain = new RouteTrain();
                // Cell 0 holds the route, cell 1 the Start text and platform, cell 2 the Finish
                // text, cell 3 the type marker, cell 4 the stops, and cell 5, when present, the
                // Mode and notes.
                newTrain.Route = xmlnod.ChildNodes[0].ChildNodes[1].InnerText.Trim();
                newTrain.Start = xmlnod.ChildNodes[1].ChildNodes[0].ChildNodes[0].FirstChild.InnerText.Trim();
                // A Start text longer than five characters is cut to the five characters from two
                // before the first colon, so "dep 07:45" gives "07:45"; with no colon the index is
                // negative, Substring throws, and the text is kept as read.
                if (newTrain.Start.Length > 5)
                {
                    try
                    {
                        newTrain.Start = newTrain.Start.Substring(newTrain.Start.IndexOf(":") - 2, 5);
                    }
                    catch { }
                }
                newTrain.Finish = xmlnod.ChildNodes[2].ChildNodes[0].ChildNodes[0].FirstChild.InnerText.Trim();
                newTrain.Stops = xmlnod.ChildNodes[4].ChildNodes[0].FirstChild.InnerText.Trim();
                if (xmlnod.ChildNodes.Count > 5)
                {
                    newTrain.Mode = xmlnod.ChildNodes[5].ChildNodes[0].FirstChild.InnerText.Trim();
                    if (xmlnod.ChildNodes[5].ChildNodes[0].ChildNodes.Count > 2)
                    {
                        // Notes come from the Value of the first child of the third element in
                        // cell 5, so that node must be text.
                        newTrain.Notes = xmlnod.ChildNodes[5].ChildNodes[0].ChildNodes[2].FirstChild.Value.Trim();
                    }
                }
                else
                {
                    // A row without a sixth cell gets the current short date as its Mode.
                    newTrain.Mode = DateTime.Now.ToShortDateString();
                }
                // The platform is read only when that element in cell 1 has children; otherwise it
                // stays empty.
                if (xmlnod.ChildNodes[1].ChildNodes[1].ChildNodes.Count > 0)
                {
                    newTrain.Platform = xmlnod.ChildNodes[1].ChildNodes[1].ChildNodes[0].FirstChild.InnerText.Trim();
                }
                // More than one child node in cell 3 marks the train as Type 1.
                if (xmlnod.ChildNodes[3].ChildNodes.Count > 1)
                {
                    newTrain.Type = 1;
                }
                arrTrains.Add(newTrain);
            }

            // An empty table yields null, so the caller reports failure instead of clearing its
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
