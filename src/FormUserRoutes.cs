/*
 * Shows the user's stored routes and lets them open, add, update or delete one, or update all of
 * them. FormUserRoutes rebuilds its list from UserRoutes.StoredRoutes, and the list index of each
 * item is the route's position there. While an update runs, the form subscribes to
 * UserRoutes.ScheduleSaved, hides the list and animates a loading label. When the save arrives,
 * the form unsubscribes and rebuilds the list. A disabled Edit menu marks any mode other than the
 * plain list. FormAddRoute collects a start line and station and a finish line and station as
 * combo indexes, then passes them to UserRoutes.AddNewRoute and waits for the save.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using MichyPrima.ManilaDotNetSDK;

namespace TrainScheduler
{
	/// <summary>
	/// Summary description for FormUserRoutes.
	/// </summary>
	public class FormUserRoutes : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private MichyPrima.ManilaDotNetSDK.KListControl kListControl1;
		private MenuItem itemEdit;
        private MenuItem itemNewRoute;
		private MenuItem itemUpdateRoute;
		private MenuItem itemDeleteRoute;
        private MenuItem itemExit;
        /// <summary>
        /// Position in UserRoutes.StoredRoutes of the route being refreshed during update-all;
        /// UserRoutes_ScheduleSaved2 advances it.
        /// </summary>
        private int index_update;
        private Timer timer1;
        /// <summary>
        /// Step of the loading animation, 0 to 3. It is not reset when the timer stops, so the next
        /// load resumes from the same step.
        /// </summary>
        private int LabelState;
        private ManilaHeader manilaHeader1;
        private Label label1;
        private MenuItem itemUpdateAll;
        private MenuItem itemSettings;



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


        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.itemEdit = new System.Windows.Forms.MenuItem();
            this.itemNewRoute = new System.Windows.Forms.MenuItem();
            this.itemUpdateRoute = new System.Windows.Forms.MenuItem();
            this.itemUpdateAll = new System.Windows.Forms.MenuItem();
            this.itemDeleteRoute = new System.Windows.Forms.MenuItem();
            this.itemSettings = new System.Windows.Forms.MenuItem();
            this.itemExit = new System.Windows.Forms.MenuItem();
            this.kListControl1 = new MichyPrima.ManilaDotNetSDK.KListControl();
            this.timer1 = new System.Windows.Forms.Timer();
            this.manilaHeader1 = new MichyPrima.ManilaDotNetSDK.ManilaHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.itemEdit);
            this.mainMenu1.MenuItems.Add(this.itemExit);
            // 
            // itemEdit
            // 
            this.itemEdit.MenuItems.Add(this.itemNewRoute);
            this.itemEdit.MenuItems.Add(this.itemUpdateRoute);
            this.itemEdit.MenuItems.Add(this.itemUpdateAll);
            this.itemEdit.MenuItems.Add(this.itemDeleteRoute);
            this.itemEdit.MenuItems.Add(this.itemSettings);
            this.itemEdit.Text = "Правка...";
            // 
            // itemNewRoute
            // 
            this.itemNewRoute.Text = "Новый";
            this.itemNewRoute.Click += new System.EventHandler(this.itemNewRoute_Click);
            // 
            // itemUpdateRoute
            // 
            this.itemUpdateRoute.Text = "Обновить";
            this.itemUpdateRoute.Click += new System.EventHandler(this.itemUpdateRoute_Click);
            // 
            // itemUpdateAll
            // 
            this.itemUpdateAll.Text = "Обновить все";
            this.itemUpdateAll.Click += new System.EventHandler(this.itemUpdateAll_Click);
            // 
            // itemDeleteRoute
            // 
            this.itemDeleteRoute.Text = "Удалить";
            this.itemDeleteRoute.Click += new System.EventHandler(this.itemDeleteRoute_Click);
            // 
            // itemSettings
            // 
            this.itemSettings.Text = "Настройки...";
            this.itemSettings.Click += new System.EventHandler(this.itemSettings_Click);
            // 
            // itemExit
            // 
            this.itemExit.Text = "Выход";
            this.itemExit.Click += new System.EventHandler(this.itemExit_Click);
            // 
            // kListControl1
            // 
            this.kListControl1.Location = new System.Drawing.Point(0, 39);
            this.kListControl1.Name = "kListControl1";
            this.kListControl1.Size = new System.Drawing.Size(176, 141);
            this.kListControl1.TabIndex = 0;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // manilaHeader1
            // 
            this.manilaHeader1.Location = new System.Drawing.Point(0, 0);
            this.manilaHeader1.Name = "manilaHeader1";
            this.manilaHeader1.Size = new System.Drawing.Size(176, 41);
            this.manilaHeader1.TextSize = 4F;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(169, 22);
            this.label1.Text = "Загрузка данных...";
            this.label1.Visible = false;
            // 
            // FormUserRoutes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.manilaHeader1);
            this.Controls.Add(this.kListControl1);
            this.Menu = this.mainMenu1;
            this.Name = "FormUserRoutes";
            this.Text = "Расписание";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.FormUserRoutes_Load);
            this.ResumeLayout(false);

        }
		

		public FormUserRoutes()
		{
			InitializeComponent();
            // Makes the list fill the form below the header, using the form size known right after
            // InitializeComponent.
            kListControl1.Width = this.Width;
            kListControl1.Height = this.Height - manilaHeader1.Height;
            kListControl1.Location = new Point(0, manilaHeader1.Height);
            manilaHeader1.Text = "Мои маршруты";
		}



        /// <summary>
        /// Ends a single-route update. If the event arrives off the UI thread, it is re-posted
        /// through Invoke before any control is touched.
        /// </summary>
        private void UserRoutes_ScheduleSaved(UserSchedule Schedule)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new TrainScheduleDelegate(UserRoutes_ScheduleSaved), Schedule);
                return;
            }
            this.timer1.Enabled = false;
            this.label1.Visible = false;
            this.kListControl1.Visible = true;
            // Unsubscribes so that later saves, such as one raised for a new route, no longer
            // rebuild this form. Removing a newly built delegate works because delegates with the
            // same target and method compare equal.
            UserRoutes.ScheduleSaved -= new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
            ShowRoutes();
        }

        /// <summary>
        /// Drives update-all one route at a time. Each save that has trains moves to the next index
        /// and requests it, until the end of StoredRoutes. With 3 routes: UpdateSchedule(0), then a
        /// save gives index 1 and UpdateSchedule(1), then index 2 and UpdateSchedule(2), then index
        /// 3, which is not below 3, so the form finishes.
        /// </summary>
        private void UserRoutes_ScheduleSaved2(UserSchedule Schedule)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new TrainScheduleDelegate(UserRoutes_ScheduleSaved2), Schedule);
                return;
            }
            if (Schedule.Trains != null)
            {
                this.index_update++;
                if (this.index_update < UserRoutes.StoredRoutes.Length)
                {
                    UserRoutes.UpdateSchedule(this.index_update);
                    return;
                }
            }
            else
            {
                // A save without trains stops the chain here, so the remaining routes are not
                // requested.
                this.index_update = 0;
            }
            this.timer1.Enabled = false;
            this.label1.Visible = false;
            this.kListControl1.Visible = true;
            UserRoutes.ScheduleSaved -= new TrainScheduleDelegate(UserRoutes_ScheduleSaved2);
            ShowRoutes();
        }



        /// <summary>
        /// Rebuilds the plain list and leaves any update or delete mode by re-enabling Edit and
        /// restoring the Exit label. Each item's YIndex is its position in StoredRoutes, so the
        /// list must be rebuilt after any change to that array.
        /// </summary>
        private void ShowRoutes()
        {
            this.itemEdit.Enabled = true;
            this.itemExit.Text = "Выход";
            this.kListControl1.Items.Clear();
            for (int i = 0; i < UserRoutes.StoredRoutes.Length; i++)
            {
                MyManilaPanelItem Item = new MyManilaPanelItem();
                Item.YIndex = i;
                Item.MainText = UserRoutes.StoredRoutes[i].StationStart + " - " + UserRoutes.StoredRoutes[i].StationFinish;
                // Shows the schedule date as day.month.year, for example 05.03.2010.
                Item.SecondaryText = "Обновлено " + UserRoutes.StoredRoutes[i].DateOfSchedule.ToString("dd.MM.yyyy");
                Item.OnClick += new ManilaPanelItem.OnClickEventHandler(RouteItem_OnClick);
                this.kListControl1.Items.Add(Item);
            }
        }


        private void FormUserRoutes_Load(object sender, EventArgs e)
        {
            ShowRoutes();
        }

        private void RouteItem_OnClick(object Sender)
        {
            // The clicked item's YIndex selects which stored route's schedule is loaded and shown
            // in a modal dialog. The dialog is disposed once it closes.
            UserSchedule Schedule = UserRoutes.LoadTrainSchedule(((MyManilaPanelItem)Sender).YIndex);
            FormTrainSchedule frmTrainSchedule1 = new FormTrainSchedule(Schedule);
            frmTrainSchedule1.ShowDialog();
            frmTrainSchedule1.Dispose();
        }

        /// <summary>
        /// Subscribes before starting the update, so a save raised during UpdateSchedule is not
        /// missed. The list is hidden and Edit is disabled until the save event or the exit item
        /// restores them.
        /// </summary>
        private void UpdateRoute_OnClick(object Sender, bool Checked)
        {
            this.timer1.Enabled = true;
            this.label1.Visible = true;
            this.itemEdit.Enabled = false;
            this.kListControl1.Visible = false;
            UserRoutes.ScheduleSaved +=new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
            UserRoutes.UpdateSchedule(((MyManilaPanelCheckBoxItem)Sender).YIndex);
        }

        /// <summary>
        /// Asks for confirmation, with the second button (No) as the default. The list is rebuilt
        /// whatever the answer, so each pick from the Delete menu allows one deletion.
        /// </summary>
        private void DeleteRoute_OnClick(object Sender, bool Checked)
        {
            int YIndex = ((MyManilaPanelCheckBoxItem)Sender).YIndex;
            if (MessageBox.Show("Удалить маршрут\r\n" + ((MyManilaPanelCheckBoxItem)Sender).MainText + "?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                UserRoutes.DeleteSchedule(YIndex);
            }
            ShowRoutes();
        }

        private void itemExit_Click(object sender, EventArgs e)
        {
            // A disabled Edit means a pick, update or delete mode is active, so Exit acts as
            // Cancel. It removes both save handlers; removing one that is not subscribed does
            // nothing.
            if (!this.itemEdit.Enabled)
            {
                this.timer1.Enabled = false;
                this.label1.Visible = false;
                this.kListControl1.Visible = true;
                UserRoutes.ScheduleSaved -= new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
                UserRoutes.ScheduleSaved -= new TrainScheduleDelegate(UserRoutes_ScheduleSaved2);
                ShowRoutes();
                return;
            }
            this.Close();
        }
        /// <summary>
        /// Fills the list with checkbox items in the same order as ShowRoutes. Checking one starts
        /// UpdateRoute_OnClick for that route's index.
        /// </summary>
        private void itemUpdateRoute_Click(object sender, EventArgs e)
        {
            this.kListControl1.Items.Clear();
            this.itemEdit.Enabled = false;
            this.itemExit.Text = "Отмена";
            for (int i = 0; i < UserRoutes.StoredRoutes.Length; i++)
            {
                MyManilaPanelCheckBoxItem Item = new MyManilaPanelCheckBoxItem();
                Item.YIndex = i;
                Item.MainText = UserRoutes.StoredRoutes[i].StationStart + " - " + UserRoutes.StoredRoutes[i].StationFinish;
                Item.SecondaryText = "Обновлено " + UserRoutes.StoredRoutes[i].DateOfSchedule.ToString("dd.MM.yyyy");
                Item.StatusChanged += new ManilaPanelCheckBoxItem.StatusChangedEventHandler(UpdateRoute_OnClick);
                this.kListControl1.Items.Add(Item);
            }
        }

        /// <summary>
        /// Works like the update mode, except that a checkbox change goes to DeleteRoute_OnClick.
        /// </summary>
        private void itemDeleteRoute_Click(object sender, EventArgs e)
        {
            this.itemEdit.Enabled = false;
            this.itemExit.Text = "Отмена";
            this.kListControl1.Items.Clear();
            for (int i = 0; i < UserRoutes.StoredRoutes.Length; i++)
            {
                MyManilaPanelCheckBoxItem Item = new MyManilaPanelCheckBoxItem();
                Item.YIndex = i;
                Item.MainText = UserRoutes.StoredRoutes[i].StationStart + " - " + UserRoutes.StoredRoutes[i].StationFinish;
                Item.SecondaryText = "Обновлено " + UserRoutes.StoredRoutes[i].DateOfSchedule.ToString("dd.MM.yyyy");
                Item.StatusChanged += new ManilaPanelCheckBoxItem.StatusChangedEventHandler(DeleteRoute_OnClick);
                this.kListControl1.Items.Add(Item);
            }
        }

        private void itemNewRoute_Click(object sender, EventArgs e)
        {
            FormAddRoute frmAddRoute = new FormAddRoute();
            // FormAddRoute returns Yes only after the new route's schedule was saved with trains.
            // The new route is then the current entry in StoredRoutes, and it is opened at once.
            if (frmAddRoute.ShowDialog() == DialogResult.Yes)
            {
                FormTrainSchedule frmTrainSchedule1 = new FormTrainSchedule(UserRoutes.StoredRoutes[UserRoutes.CurrentSheduleIndex]);
                frmTrainSchedule1.ShowDialog();
                frmTrainSchedule1.Dispose();
                ShowRoutes();
            }
            frmAddRoute.Dispose();
        }

        /// <summary>
        /// Cycles the label through zero to three trailing dots, one step every 500 ms, so a full
        /// cycle takes 2 seconds. After step 3 the state returns to 0.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            switch (this.LabelState)
            {
                case 0:
                    this.label1.Text = "Загрузка расписания";
                    break;
                case 1:
                    this.label1.Text = "Загрузка расписания.";
                    break;
                case 2:
                    this.label1.Text = "Загрузка расписания..";
                    break;
                case 3:
                    this.label1.Text = "Загрузка расписания...";
                    break;
            }
            if (this.LabelState == 3)
            {
                this.LabelState = 0;
                return;
            }
            this.LabelState++;    
        }

        private void itemUpdateAll_Click(object sender, EventArgs e)
        {
            // With no stored routes nothing starts, so UpdateSchedule(0) is never called on an
            // empty array.
            if (UserRoutes.StoredRoutes.Length > 0)
            {
                this.timer1.Enabled = true;
                this.label1.Visible = true;
                this.itemEdit.Enabled = false;
                this.kListControl1.Visible = false;
                // The handler is attached and index_update set to 0 before the first request, so a
                // save raised during UpdateSchedule(0) is counted from index 0.
                UserRoutes.ScheduleSaved += new TrainScheduleDelegate(this.UserRoutes_ScheduleSaved2);
                this.index_update = 0;
                UserRoutes.UpdateSchedule(0);
            }
        }

        /// <summary>
        /// Opens the settings dialog modally and disposes it when the dialog closes.
        /// </summary>
        private void itemSettings_Click(object sender, EventArgs e)
        {
            FormSettings f = new FormSettings();

            f.ShowDialog();

            f.Dispose();
        }
        
    }

    /// <summary>
    /// Collects a start and a finish line and station as combo indexes, asks UserRoutes to add the
    /// route, and closes with Yes when a save with trains arrives.
    /// </summary>
    public class FormAddRoute : Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private Label label1;
        private ComboBox cbWayStart;
        private Label label2;
        private ComboBox cbStationStart;
        private MenuItem itemLoad;
        private MenuItem itemCancel;
        private Label label3;
        private ComboBox cbStationFinish;
        private Label label4;
        private Timer timer1;
        /// <summary>
        /// Step of this form's loading animation, 0 to 3.
        /// </summary>
        private int LabelState;
        private Label label5;
        private Label label6;
        private ComboBox cbWayFinish;
        private CheckBox chckOtherWay;



        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.itemLoad = new System.Windows.Forms.MenuItem();
            this.itemCancel = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.cbWayStart = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbStationStart = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbStationFinish = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cbWayFinish = new System.Windows.Forms.ComboBox();
            this.chckOtherWay = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.itemLoad);
            this.mainMenu1.MenuItems.Add(this.itemCancel);
            // 
            // itemLoad
            // 
            this.itemLoad.Enabled = false;
            this.itemLoad.Text = "Загрузить";
            this.itemLoad.Click += new System.EventHandler(this.itemLoad_Click);
            // 
            // itemCancel
            // 
            this.itemCancel.Text = "Отмена";
            this.itemCancel.Click += new System.EventHandler(this.itemCancel_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(233, 18);
            this.label1.Text = "Направление:";
            // 
            // cbWayStart
            // 
            this.cbWayStart.Location = new System.Drawing.Point(3, 48);
            this.cbWayStart.Name = "cbWayStart";
            this.cbWayStart.Size = new System.Drawing.Size(233, 21);
            this.cbWayStart.TabIndex = 1;
            this.cbWayStart.SelectedIndexChanged += new System.EventHandler(this.cbWayStart_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(233, 18);
            this.label2.Text = "Станция:";
            // 
            // cbStationStart
            // 
            this.cbStationStart.Enabled = false;
            this.cbStationStart.Location = new System.Drawing.Point(3, 93);
            this.cbStationStart.Name = "cbStationStart";
            this.cbStationStart.Size = new System.Drawing.Size(233, 21);
            this.cbStationStart.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 204);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(233, 18);
            this.label3.Text = "Станция:";
            // 
            // cbStationFinish
            // 
            this.cbStationFinish.Enabled = false;
            this.cbStationFinish.Location = new System.Drawing.Point(4, 225);
            this.cbStationFinish.Name = "cbStationFinish";
            this.cbStationFinish.Size = new System.Drawing.Size(233, 21);
            this.cbStationFinish.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(3, 249);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(232, 18);
            this.label4.Text = "Загрузка расписания...";
            this.label4.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(3, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(233, 18);
            this.label5.Text = "Пункт отправления:";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(3, 131);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(233, 18);
            this.label6.Text = "Пункт назначения:";
            // 
            // cbWayFinish
            // 
            this.cbWayFinish.Enabled = false;
            this.cbWayFinish.Location = new System.Drawing.Point(4, 180);
            this.cbWayFinish.Name = "cbWayFinish";
            this.cbWayFinish.Size = new System.Drawing.Size(233, 21);
            this.cbWayFinish.TabIndex = 1;
            this.cbWayFinish.SelectedIndexChanged += new System.EventHandler(this.cbWayFinish_SelectedIndexChanged);
            // 
            // chckOtherWay
            // 
            this.chckOtherWay.Location = new System.Drawing.Point(4, 152);
            this.chckOtherWay.Name = "chckOtherWay";
            this.chckOtherWay.Size = new System.Drawing.Size(152, 22);
            this.chckOtherWay.TabIndex = 8;
            this.chckOtherWay.Text = "Направление другое";
            this.chckOtherWay.CheckStateChanged += new System.EventHandler(this.chckOtherWay_CheckStateChanged);
            // 
            // FormAddRoute
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.chckOtherWay);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cbStationFinish);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbStationStart);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbWayFinish);
            this.Controls.Add(this.cbWayStart);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "FormAddRoute";
            this.Text = "Новый маршрут";
            this.Load += new System.EventHandler(this.FormAddRoute_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormAddRoute_Closing);
            this.ResumeLayout(false);

        }

        public FormAddRoute()
        {
            InitializeComponent();
            // Sets the route list form held by Program as the owner of this dialog.
            this.Owner = Program.frmUserRoutes;
            // Subscribes for the whole life of the dialog; FormAddRoute_Closing removes this
            // handler.
            UserRoutes.ScheduleSaved += new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
        }

        /// <summary>
        /// Inputs are re-enabled whatever the outcome, so a failed load can be retried; the finish
        /// line only while the other-line box is checked. Setting DialogResult on the modal
        /// dialog closes it.
        /// </summary>
        private void UserRoutes_ScheduleSaved(UserSchedule Schedule)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new TrainScheduleDelegate(UserRoutes_ScheduleSaved), Schedule);
                return;
            }
            this.timer1.Enabled = false;
            this.cbWayStart.Enabled = true;
            this.cbWayFinish.Enabled = this.chckOtherWay.Checked;
            this.cbStationStart.Enabled = true;
            this.cbStationFinish.Enabled = true;
            this.label1.Enabled = true;
            this.label2.Enabled = true;
            this.label3.Enabled = true;
            this.label4.Visible = false;
            if (Schedule.Trains != null)
            {
                this.DialogResult = DialogResult.Yes;
            }
        }

        /// <summary>
        /// Passes the four selected indexes to AddNewRoute. The inputs stay disabled, with the
        /// animation running, until UserRoutes_ScheduleSaved re-enables them. Load is only enabled
        /// once both line combos have a selection.
        /// </summary>
        private void itemLoad_Click(object sender, EventArgs e)
        {
            UserRoutes.AddNewRoute(this.cbWayStart.SelectedIndex, this.cbStationStart.SelectedIndex, this.cbWayFinish.SelectedIndex, this.cbStationFinish.SelectedIndex);
            this.cbWayStart.Enabled = false;
            this.cbWayFinish.Enabled = false;
            this.cbStationStart.Enabled = false;
            this.cbStationFinish.Enabled = false;
            this.label1.Enabled = false;
            this.label2.Enabled = false;
            this.label3.Enabled = false;
            this.timer1.Enabled = true;
            this.label4.Visible = true;
        }

        private void itemCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Both line combos get the same list in the same order, so index i names the same line in
        /// either one.
        /// </summary>
        private void FormAddRoute_Load(object sender, EventArgs e)
        {
            this.cbWayStart.Items.Clear();
            string[] ways = StoredTrainWays.GetWays();
            for (int i = 0; i < ways.Length; i++)
            {
                this.cbWayStart.Items.Add(ways[i]);
                this.cbWayFinish.Items.Add(ways[i]);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            switch (this.LabelState)
            {
                case 0:
                    this.label4.Text = "Загрузка расписания";
                    break;
                case 1:
                    this.label4.Text = "Загрузка расписания.";
                    break;
                case 2:
                    this.label4.Text = "Загрузка расписания..";
                    break;
                case 3:
                    this.label4.Text = "Загрузка расписания...";
                    break;
            }
            this.LabelState++;
            if (this.LabelState == 4) 
            {
                this.LabelState = 0;
            }
        }

        /// <summary>
        /// Detaches from the UserRoutes save event and stops the timer when the dialog closes, so a
        /// later save does not reach this closed form. Setting DialogResult from the menu or the
        /// save handler also leads here.
        /// </summary>
        private void FormAddRoute_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UserRoutes.ScheduleSaved -= new TrainScheduleDelegate(UserRoutes_ScheduleSaved);
            this.timer1.Tick -= new EventHandler(timer1_Tick);
            this.timer1.Enabled = false;
        }

        private void cbWayStart_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The finish stations are cleared only while the finish follows the start line. When
            // another line is checked, its own station list is kept.
            this.cbStationStart.Items.Clear();
            if (!this.chckOtherWay.Checked)
            {
                this.cbStationFinish.Items.Clear();
            }
            TrainStation[] stations = StoredTrainWays.GetStations(this.cbWayStart.SelectedIndex);
            if (stations != null)
            {
                for (int i = 0; i < stations.Length; i++)
                {
                    this.cbStationStart.Items.Add(stations[i].Caption);
                    // Copies start stations into the finish list only while that list has no
                    // selection, as happens after the clear above.
                    if (this.cbStationFinish.SelectedIndex == -1)
                    {
                        this.cbStationFinish.Items.Add(stations[i].Caption);
                    }
                }
                this.cbStationStart.SelectedIndex = 0;
                this.cbStationStart.Enabled = true;
                if (!this.chckOtherWay.Checked)
                {
                    this.cbStationFinish.SelectedIndex = 0;
                    this.cbStationFinish.Enabled = true;
                    // Sets the finish line to match the start line. The SelectedIndexChanged
                    // handler of that combo returns at once here because the box is unchecked.
                    this.cbWayFinish.SelectedIndex = this.cbWayStart.SelectedIndex;
                }
                if (this.cbWayStart.SelectedIndex != -1 && this.cbWayFinish.SelectedIndex != -1)
                {
                    this.itemLoad.Enabled = true;
                }
            }
        }

        private void cbWayFinish_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the finish follows the start line, cbWayStart_SelectedIndexChanged fills the
            // finish stations, so this handler does nothing.
            if (!this.chckOtherWay.Checked)
            {
                return;
            }
            this.cbStationFinish.Items.Clear();
            TrainStation[] stations = StoredTrainWays.GetStations(this.cbWayFinish.SelectedIndex);
            if (stations != null)
            {
                for (int i = 0; i < stations.Length; i++)
                {
                    this.cbStationFinish.Items.Add(stations[i].Caption);
                }
                this.cbStationFinish.SelectedIndex = 0;
                this.cbStationFinish.Enabled = true;
                if (this.cbWayStart.SelectedIndex != -1 && this.cbWayFinish.SelectedIndex != -1)
                {
                    this.itemLoad.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Only enables or disables the finish line combo. Its stations are reloaded when a line is
        /// picked there.
        /// </summary>
        private void chckOtherWay_CheckStateChanged(object sender, EventArgs e)
        {
            cbWayFinish.Enabled = chckOtherWay.Checked;
        }		
		
    }
}
