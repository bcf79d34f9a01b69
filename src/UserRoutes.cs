/*
 * Keeps the list of saved routes, each one a schedule stored as an XML file in a UserRoutes folder
 * beside the executable, and downloads schedules through the current IParser. The static
 * constructor loads only the header fields of every file into StoredRoutes. LoadTrainSchedule
 * reads one full file and records its index in CurrentSheduleIndex, which GetTodayCurrentSchedule
 * later uses. Public wrappers queue the download work on the thread pool, and each worker ends by
 * raising ScheduleSaved with the resulting schedule, whether or not the download succeeded.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading;

namespace TrainScheduler
{
	/// <summary>
	/// Summary description for UserRoutes.
	/// </summary>
	internal class UserRoutes
	{

		/// <summary>
		/// Backing delegate of ScheduleSaved, which the worker methods invoke directly.
		/// </summary>
		static TrainScheduleDelegate ScheduleSaved_;
		static string UserRoutesDir;

		static UserRoutes()
		{
			UserRoutesDir=Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"UserRoutes");
			
			if (!Directory.Exists(UserRoutesDir)) Directory.CreateDirectory(UserRoutesDir);
			string[] UserRouteFiles;
			UserRouteFiles=Directory.GetFiles(UserRoutesDir,"*.xml");
			if (UserRouteFiles==null)
			{
				StoredRoutes=new UserSchedule[0];
				return;
			}
			StoredRoutes=new UserSchedule[UserRouteFiles.Length];
			for (int i=0;i<StoredRoutes.Length;i++)
			{
				StoredRoutes[i]=LoadHeader(UserRouteFiles[i]);
			}
			SetParser(ProgramConfig.Current.SheduleSource);
		}
		
		public static event TrainScheduleDelegate ScheduleSaved
		{
			// Adding and removing handlers are serialized by locking on the type, as static
			// methods with this option do.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ScheduleSaved_+=value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ScheduleSaved_-=value;
			}
		}

		static IParser Parser;

		public static void SetParser(int SheduleSource)
		{
			// Only 0 and 1 are mapped; any other value keeps the previous parser.
			switch (SheduleSource)
			{
				case 0: //Yandex
					Parser = new YandexParser();
					break;
				case 1:
					Parser = new MobileYandexParser();
					break;
			}
		}

		public static void UpdateSchedule(int Index)
		{
			// Returns at once, and the result arrives later through ScheduleSaved.
			ThreadPool.QueueUserWorkItem(new WaitCallback(UpdateSchedule), Index);
		}

		public static UserSchedule LoadTrainSchedule(int Index)
		{
			try
			{
				Stream fs=new FileStream(StoredRoutes[Index].ScheduleFileName,FileMode.Open,FileAccess.Read);
               
				try
				{
					XmlSerializer xmls=new XmlSerializer(typeof(UserSchedule));
					UserSchedule schedule=(UserSchedule)xmls.Deserialize(fs);
					fs.Close();
					// The file name is copied from the header entry onto the result, so a later
					// save writes back to the same file.
					schedule.ScheduleFileName=StoredRoutes[Index].ScheduleFileName;
					CurrentSheduleIndex=Index;
					return schedule;
				}
				catch
				{
					fs.Close();
				}

			}
			catch
			{
			}

			// The result is null for a missing or unreadable file, and CurrentSheduleIndex is then
			// left unchanged.
			return null;
		}

		public static int CurrentSheduleIndex;

		public static void GetTodayCurrentSchedule()
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(GetTodayCurrentSchedule), CurrentSheduleIndex);
		}

		static void GetTodayCurrentSchedule(object ScheduleIndex)
		{
			int idx=(int)ScheduleIndex;
			// The parser fills the stored entry by reference, and a successful result is kept in
			// memory only, without being saved to the file.
			if (Parser.GetTodayShedule(ref StoredRoutes[idx]))
			{
				StoredRoutes[idx].Source=ProgramConfig.Current.SheduleSource;
			}
			else
			{
				MessageBox.Show("Ошибка загрузки расписания!");
			}
			// The event is raised on failure too, so a waiting form leaves its loading state.
			if (ScheduleSaved_!=null) ScheduleSaved_(StoredRoutes[idx]);
		}

		/// <summary>
		/// Bundles the four arguments, because a WaitCallback takes a single object.
		/// </summary>
		private class NewRouteArg
		{
			public NewRouteArg(int WayStart, int StationStart, int WayFinish, int StationFinish)
			{
				this.Start=StationStart;
				this.Finish=StationFinish;
				this.WayStart=WayStart;
				this.WayFinish=WayFinish;
			}

			public int Start;
			public int Finish;
			public int WayStart;
			public int WayFinish;
		}

		public static void AddNewRoute(int WayStart, int StationStart, int WayFinish, int StationFinish)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(AddNewRoute), new NewRouteArg(WayStart, StationStart,WayFinish, StationFinish));
		}

		static void AddNewRoute(object NewRouteParam)
		{
			UserSchedule currentSchedule=new UserSchedule();
			currentSchedule.StationStart=StoredTrainWays.GetStation(((NewRouteArg)NewRouteParam).WayStart, ((NewRouteArg)NewRouteParam).Start).Caption;
			currentSchedule.StationFinish=StoredTrainWays.GetStation(((NewRouteArg)NewRouteParam).WayFinish, ((NewRouteArg)NewRouteParam).Finish).Caption;

			currentSchedule.StStartID=StoredTrainWays.GetStation(((NewRouteArg)NewRouteParam).WayStart, ((NewRouteArg)NewRouteParam).Start).StationID;
			currentSchedule.StFinishID=StoredTrainWays.GetStation(((NewRouteArg)NewRouteParam).WayFinish, ((NewRouteArg)NewRouteParam).Finish).StationID;

			currentSchedule.Source=ProgramConfig.Current.SheduleSource;
			// The direction is taken from the start way only.
			currentSchedule.DirectionID=StoredTrainWays.GetDirection(((NewRouteArg)NewRouteParam).WayStart);
			
			if (Parser.UpdateFromServer(ref currentSchedule))
			{
				// Named after the two station captions, so adding the same pair again overwrites
				// that file and replaces its entry.
				currentSchedule.ScheduleFileName=Path.Combine(UserRoutesDir, currentSchedule.StationStart+"-"+currentSchedule.StationFinish+".xml");
				if (SaveRoute(currentSchedule))
				{
					// Routes are matched by file name. Adding an existing pair replaces its slot;
					// otherwise the array grows by one, for example from 3 to 4 with the new route
					// at index 3.
					int idx=Array.FindIndex(StoredRoutes, delegate(UserSchedule route) { return route.ScheduleFileName==currentSchedule.ScheduleFileName; });
					if (idx==-1)
					{
						Array.Resize(ref StoredRoutes, StoredRoutes.Length+1);
						idx=StoredRoutes.Length-1;
					}
					StoredRoutes[idx]=currentSchedule;
					// Makes the new route the target of a later GetTodayCurrentSchedule.
					CurrentSheduleIndex=idx;
				}
				else
				{
					// A null Trains tells ScheduleSaved handlers that nothing new should be shown.
					currentSchedule.Trains=null;
					MessageBox.Show("Ошибка сохранения расписания!");
				}
			}
			else
			{
				currentSchedule.Trains=null;
				MessageBox.Show("Ошибка загрузки расписания!");
			}
			if (ScheduleSaved_!=null) ScheduleSaved_(currentSchedule);
		
		}

		private static UserSchedule LoadHeader(string RouteFileName)
		{
			UserSchedule header=new UserSchedule();
			try
			{
				header.ScheduleFileName=RouteFileName;
				System.Xml.XmlDocument xmldoc=new System.Xml.XmlDocument();
                xmldoc.Load(RouteFileName);
				// Reads only the direct children of the document's last top-level node and no
				// train data. A parse error stops the reading but keeps the file name and the
				// fields already set.
				foreach(System.Xml.XmlNode node in xmldoc.LastChild.ChildNodes)
				{
					if (node.Name=="StationStart")
					{
						header.StationStart=node.FirstChild.Value;
					}
					else if (node.Name=="StationFinish")
					{
						header.StationFinish=node.FirstChild.Value;

					}
					else if (node.Name == "StStartID")
					{
						header.StStartID = node.FirstChild.Value;

					}
					else if (node.Name=="StFinishID")
					{
						header.StFinishID=node.FirstChild.Value;

					}
					else if (node.Name=="DirectionID")
					{
						header.DirectionID=node.FirstChild.Value;

					}
					else if (node.Name == "DateOfSchedule")
					{
						header.DateOfSchedule = DateTime.Parse(node.FirstChild.Value);

					}
					else if (node.Name=="Source")
					{
						header.Source=int.Parse(node.FirstChild.Value);

					}
				}
			}
			catch
			{
				
			}
			return header;
		}

		public static UserSchedule[] StoredRoutes;
		public static void DeleteSchedule(int Index)
		{
			// Entries after Index shift down one slot, and the array shrinks before the file is
			// removed; for example, deleting index 0 of three moves entries 1 and 2 to 0 and 1.
			string file=StoredRoutes[Index].ScheduleFileName;

			for (int i=Index;i<StoredRoutes.Length-1;i++)
			{
				StoredRoutes[i]=StoredRoutes[i+1];
			}
			Array.Resize(ref StoredRoutes, StoredRoutes.Length-1);
			File.Delete(file);
		}

		static bool SaveRoute(UserSchedule TrainSchedule)
		{
			// Stamped before writing, so the saved file records when the schedule was saved.
			TrainSchedule.DateOfSchedule=DateTime.Now;
			try
			{
				StreamWriter SWriter=new StreamWriter(TrainSchedule.ScheduleFileName);
				try
				{
					XmlSerializer xmls=new XmlSerializer(typeof(UserSchedule));
					xmls.Serialize(SWriter, TrainSchedule);
				}
				finally
				{
					SWriter.Close();
				}
			}
			catch (Exception)
			{
				// Any failure to open or write the file is reported as false instead of being
				// thrown.
				return false;
			}
			return true;
		}


		static void UpdateSchedule(object ScheduleIndex)
		{
			int idx = (int)ScheduleIndex;
			if (Parser.UpdateFromServer(ref StoredRoutes[idx]))
			{
				StoredRoutes[idx].Source = ProgramConfig.Current.SheduleSource;
				if (!SaveRoute(StoredRoutes[idx]))
				{
					// Cleared on save failure, so ScheduleSaved handlers do not show this
					// schedule.
					StoredRoutes[idx].Trains = null;
					MessageBox.Show("Ошибка сохранения расписания!");
				}
			}
			else
			{
				MessageBox.Show("Ошибка загрузки расписания!");
			}
			if (ScheduleSaved_ != null) ScheduleSaved_(StoredRoutes[idx]);
		}
	}
}
