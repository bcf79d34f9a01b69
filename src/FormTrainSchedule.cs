/*
 * Shows the trains of one saved route as a scrolling list, under a one-line header naming the
 * start and finish stations. ShowSchedule builds one list item per train, and ShowTime fills their
 * text with departure details and a countdown, then the list scrolls to the nearest train. Tapping
 * an item cycles every item through time, route and stops text. The today menu item asks
 * UserRoutes to download on a worker thread and hides the list behind an animated loading label.
 * The form then waits for the static ScheduleSaved event, which it subscribes to on creation and
 * unsubscribes from on closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MichyPrima.ManilaDotNetSDK;

namespace TrainScheduler
{
	/// <summary>
	/// Summary description for FormTrainSchedule.
	/// </summary>
	public class FormTrainSchedule : System.Windows.Forms.Form
	{
		/// <summary>
		/// Its Trains array matches the list items one to one by index, and every Show method
		/// relies on that match.
		/// </summary>
		UserSchedule CurrentSchedule;
		/// <summary>
		/// Resized train icon shared by all instances of the form and created on first use.
		/// </summary>
		static Image sputnik;
		
		/// <summary>
		/// 0 shows time, 1 shows route and 2 shows stops; the value is advanced by tapping an item.
		/// </summary>
		int CurrentView;
		/// <summary>
		/// Step 0 to 3 of the loading label animation.
		/// </summary>
		int LabelState;

		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu1;
		private MichyPrima.ManilaDotNetSDK.KListControl kListControl1;
		private System.Windows.Forms.MenuItem itemToday;
		private System.Windows.Forms.MenuItem itemBack;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label label1;
		private MichyPrima.ManilaDotNetSDK.KListControl kListControl2;

		public FormTrainSchedule(UserSchedule TrainSchedule)
		{
			//
			// Требуется для поддержки конструктора форм Windows Forms
			//
			InitializeComponent();
			this.Owner=Program.frmUserRoutes;

			this.kListControl2.Width=this.Width;
			ManilaPanelSeparatorItem item=new ManilaPanelSeparatorItem();
			item.Text=TrainSchedule.StationStart+" - "+TrainSchedule.StationFinish;
			this.kListControl2.Items.Add(item);
			this.kListControl2.Height=item.Height;
			
			this.kListControl1.Width=this.Width;
			this.kListControl1.Height=this.Height-this.kListControl2.Height;
			this.kListControl1.Location=new Point(0,this.kListControl2.Height);

			UserRoutes.ScheduleSaved+=new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
			
			// With schedule source 1 the same menu item gets a different caption, but its action
			// is unchanged.
			if (ProgramConfig.Current.SheduleSource==1) itemToday.Text="Обновить";

			ShowSchedule(TrainSchedule);
		}

		private void UserRoutes_ScheduleSaved(UserSchedule Schedule)
		{
			// UserRoutes raises the event from a thread-pool thread, so the call is re-posted to
			// the UI thread before any control is touched.
			if (this.InvokeRequired)
			{
				this.Invoke(new TrainScheduleDelegate(UserRoutes_ScheduleSaved),new object[]{Schedule});
				return;
			}

			// The loading state is undone on both success and failure, so the user can try again.
			this.timer1.Enabled=false;
			this.label1.Visible=false;
			this.kListControl1.Visible=true;
			this.itemToday.Enabled=true;

			// A null Trains marks a failed download or save, and in that case the list keeps
			// showing the previous schedule.
			if (Schedule.Trains==null) return;

			ShowSchedule(Schedule);
		}
		
		public static Image ResizeImg(Image image, Size size)
		{
			
			Image Img = new Bitmap(size.Width, size.Height);
			
			using(Graphics g = Graphics.FromImage(Img))
			{
				System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
				// Pixels that match white in the source image are drawn as transparent through the
				// color key, so the icon's white background does not cover the item.
				imageAttributes.SetColorKey(Color.White, Color.White);
				g.DrawImage(image, new Rectangle(0, 0, size.Width, size.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
			}
			
			return Img;
			
		}

		private void ShowSchedule(UserSchedule TrainSchedule)
		{
			CurrentSchedule=TrainSchedule;
			
			kListControl1.Items.Clear();

			for (int i=0;i<CurrentSchedule.Trains.Length;i++)
			{
				ManilaPanelItem item=new ManilaPanelItem();
				
				if (CurrentSchedule.Trains[i].Type==1)
				{
					// The icon is half the item height so it fits beside the text, and its size is
					// fixed by the first item that needs it.
					if (sputnik==null) sputnik=ResizeImg(TrainScheduler.Properties.Resources.sputnik2, new Size(item.Height/2, item.Height/2));
					item.Image=sputnik;
				}
				item.OnClick+=new ManilaPanelItem.OnClickEventHandler(TrainItem_OnClick);
				kListControl1.Items.Add(item);
				
			}
			int t = ShowTime();
			
			if (t != -1)
			{
				// The returned index times the item height gives the pixel offset, which assumes
				// equal item heights; for example, index 5 with 40-pixel items scrolls to 200.
				this.kListControl1.ScrollToPoint(t * kListControl1.Items[0].Height);
			}
		}

		private void TrainItem_OnClick(object Sender)
		{
			// Schedules from source 1 have a single view, so taps on them are ignored.
			if (CurrentSchedule.Source==1)
			{
				return;
			}
			CurrentView++;
			if (CurrentView>2) CurrentView=0;
			switch (CurrentView)
			{
				case 0:
					ShowTime();
					break;
				case 1:
					ShowRoute();
					break;
				case 2:
					ShowStops();
					break;
			}
		}

		//Отображает расписание. Возвращает индекс ближайшего времени
		private int ShowTime()
		{
			int lastNear = -1;

			// Two days is longer than any possible wait, which is at most one day after the
			// roll-over below, so the first train that passes the day filter always becomes the
			// nearest.
			TimeSpan NearTime=TimeSpan.FromDays(2);

			for (int i=0;i<CurrentSchedule.Trains.Length;i++)
			{
				string trainText=CurrentSchedule.Trains[i].Start+" "+CurrentSchedule.Trains[i].Mode+" ";
				if (CurrentSchedule.Trains[i].Platform!="") //если указан путь прибытия - рисуем его
				{
					trainText+="("+CurrentSchedule.Trains[i].Platform+")";
				}
				else
				{
					trainText+="(приб. в "+CurrentSchedule.Trains[i].Finish+")";
				}
				((ManilaPanelItem)this.kListControl1.Items[i]).MainText=trainText;
				string strTime="";
				try
				{
					// Start is expected as two-digit hour, separator, two-digit minute; for
					// example "07:45" gives 7 and 45. A malformed value throws, the exception is
					// swallowed below, and that train is left without a countdown and outside the
					// nearest search.
					int StartHour=int.Parse(CurrentSchedule.Trains[i].Start.Substring(0,2)), StartMinute=int.Parse(CurrentSchedule.Trains[i].Start.Substring(3,2));
					DateTime StartTime=new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,StartHour,StartMinute,0);

					DayOfWeek dw;
					// Before 2 a.m. the day of the previous date is used, so 01:30 on a Saturday
					// counts as Friday.
					if (DateTime.Now.Hour<2)
					{
						dw=(DateTime.Now-TimeSpan.FromHours(2)).DayOfWeek;
					}
					else dw=DateTime.Now.DayOfWeek;

					// Departures already past today count toward tomorrow: at 10:00 a 09:30 train
					// gives a wait of 23 h 30 m.
					if (StartTime<DateTime.Now) StartTime=StartTime.AddDays(1);
					// Trains whose Mode contains "вых" get no countdown on days other than
					// Saturday and Sunday, and those containing "будн" get none on days other than
					// Monday to Friday.
					if ((CurrentSchedule.Trains[i].Mode.IndexOf("вых")!=-1 && dw!=DayOfWeek.Saturday && dw!=DayOfWeek.Sunday)
						|| (CurrentSchedule.Trains[i].Mode.IndexOf("будн")!=-1 && dw!=DayOfWeek.Monday && dw!=DayOfWeek.Tuesday
						&& dw!=DayOfWeek.Wednesday && dw!=DayOfWeek.Thursday && dw!=DayOfWeek.Friday))
					{
						strTime="";
					}
					else
					{
						TimeSpan diff=StartTime-DateTime.Now;
						if (diff<NearTime)
						{
							lastNear=i;
							NearTime=diff;
						}
						
						
						// No countdown is shown under one minute. Using diff.Hours is enough
						// because diff stays below a day; for example, 1 h 5 m becomes "Через 1 ч
						// 5 м".
						if (diff>new TimeSpan(0,0,59))
						{
							if (lastNear==-1) lastNear=i;
							strTime = "Через " + (diff.Hours > 0 ? diff.Hours.ToString() + " ч " : string.Empty) + diff.Minutes.ToString() + " м";
						}
					}
				}
				catch
				{
					
				}
				//если есть примечание - то показываем его
				if (CurrentSchedule.Trains[i].Notes!="") ((ManilaPanelItem)this.kListControl1.Items[i]).SecondaryText=CurrentSchedule.Trains[i].Notes;
				//иначе - если посчитано - показываем время ("через х минут")
				else ((ManilaPanelItem)this.kListControl1.Items[i]).SecondaryText=strTime;
			}
			//снимаем отображение для предыдущих
			for (int i=0;i<lastNear;i++)
			{
				//если нет примечания - удаляем текст
				if (CurrentSchedule.Trains[i].Notes=="") ((ManilaPanelItem)this.kListControl1.Items[i]).SecondaryText="";
			}
			
			// The result is -1 when no train passed both parsing and the day filter, and
			// ShowSchedule then does not scroll.
			return lastNear;
		
		}

		private void ShowRoute()
		{
			// Unlike ShowTime, which shows the platform when one is given, this always shows the
			// arrival time in MainText.
			for (int i=0;i<CurrentSchedule.Trains.Length;i++)
			{
				((ManilaPanelItem)this.kListControl1.Items[i]).SecondaryText=CurrentSchedule.Trains[i].Route;
				((ManilaPanelItem)this.kListControl1.Items[i]).MainText=CurrentSchedule.Trains[i].Start+" "+CurrentSchedule.Trains[i].Mode+" (приб. в "+CurrentSchedule.Trains[i].Finish+")";
			}
		}

		private void ShowStops()
		{
			for (int i=0;i<CurrentSchedule.Trains.Length;i++)
			{
				((ManilaPanelItem)this.kListControl1.Items[i]).SecondaryText=CurrentSchedule.Trains[i].Stops;
				((ManilaPanelItem)this.kListControl1.Items[i]).MainText=CurrentSchedule.Trains[i].Start+" "+CurrentSchedule.Trains[i].Mode+" (приб. в "+CurrentSchedule.Trains[i].Finish+")";
			}
		}

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.itemToday = new System.Windows.Forms.MenuItem();
			this.itemBack = new System.Windows.Forms.MenuItem();
			this.kListControl1 = new MichyPrima.ManilaDotNetSDK.KListControl();
			this.timer1 = new System.Windows.Forms.Timer();
			this.label1 = new System.Windows.Forms.Label();
			this.kListControl2 = new MichyPrima.ManilaDotNetSDK.KListControl();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.itemToday);
			this.mainMenu1.MenuItems.Add(this.itemBack);
			// 
			// itemToday
			// 
			this.itemToday.Text = "На сегодня";
			this.itemToday.Click += new System.EventHandler(this.itemToday_Click);
			// 
			// itemBack
			// 
			this.itemBack.Text = "Назад";
			this.itemBack.Click += new System.EventHandler(this.itemBack_Click);
			// 
			// kListControl1
			// 
			this.kListControl1.Location = new System.Drawing.Point(0, 16);
			this.kListControl1.Name = "kListControl1";
			this.kListControl1.Size = new System.Drawing.Size(240, 285);
			this.kListControl1.TabIndex = 0;
			// 
			// timer1
			// 
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 61);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 22);
			this.label1.Text = "Загрузка расписания...";
			this.label1.Visible = false;
			// 
			// kListControl2
			// 
			this.kListControl2.Location = new System.Drawing.Point(0, 0);
			this.kListControl2.Name = "kListControl2";
			this.kListControl2.Size = new System.Drawing.Size(240, 30);
			this.kListControl2.TabIndex = 1;
			// 
			// FormTrainSchedule
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.kListControl2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.kListControl1);
			this.Menu = this.mainMenu1;
			this.Name = "FormTrainSchedule";
			this.Text = "Расписание";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormTrainSchedule_Closing);
			this.ResumeLayout(false);

		}

		#endregion

		private void itemBack_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void itemToday_Click(object sender, System.EventArgs e)
		{
			
			// The list stays hidden and the menu item disabled until UserRoutes raises
			// ScheduleSaved, whose handler restores both.
			timer1.Enabled=true;
			label1.Visible=true;
			kListControl1.Visible=false;
			itemToday.Enabled=false;
			// The download targets UserRoutes.CurrentSheduleIndex, which LoadTrainSchedule or
			// AddNewRoute set last.
			UserRoutes.GetTodayCurrentSchedule();

		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			switch (LabelState)
			{
				case 0:
					label1.Text="Загрузка расписания";
					break;
				case 1:
					label1.Text="Загрузка расписания.";
					break;
				case 2:
					label1.Text="Загрузка расписания..";
					break;
				case 3:
					label1.Text="Загрузка расписания...";
					break;
			}
			// The state cycles 0, 1, 2, 3, 0 every 500 ms, giving zero to three trailing dots on
			// the label.
			if (LabelState==3) LabelState=0;
			else LabelState++;
		}


		private void FormTrainSchedule_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// ScheduleSaved is static, so without removing the handler this form would stay
			// reachable and keep receiving schedules after it closes.
			UserRoutes.ScheduleSaved-=new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
			timer1.Tick-=new EventHandler(timer1_Tick);
			this.timer1.Enabled=false;
		}
	}
}
