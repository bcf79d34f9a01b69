/*
 * Lets the user pick a city and a schedule source, both kept in ProgramConfig.Current as list
 * positions. The constructor fills and preselects the combo boxes from the config. OK writes the
 * selected indices back, saves the config and switches UserRoutes to the matching parser, while
 * Cancel closes without changing anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TrainScheduler
{
	/// <summary>
	/// Summary description for FormSettings.
	/// </summary>
	public class FormSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem itemOK;
		private System.Windows.Forms.MenuItem itemCancel;
		private System.Windows.Forms.ComboBox cbCity;
		private System.Windows.Forms.ComboBox cbSource;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		public FormSettings()
		{
			//
			// Требуется для поддержки конструктора форм Windows Forms
			//
			InitializeComponent();
			this.Owner=Program.frmUserRoutes;

			string []Cities=StoredTrainWays.GetCityList();
			foreach (string City in Cities)
			{
				this.cbCity.Items.Add(City);
			}
			// The stored city index is applied directly to SelectedIndex, so it must be a valid
			// position in the list just built from GetCityList.
			this.cbCity.SelectedIndex=ProgramConfig.Current.City;
			
			// The two source entries are fixed in InitializeComponent, so their positions 0 and 1
			// are exactly the values UserRoutes.SetParser maps.
			this.cbSource.SelectedIndex=ProgramConfig.Current.SheduleSource;
		}

		private void itemOK_Click(object sender, System.EventArgs e)
		{
			ProgramConfig.Current.City=this.cbCity.SelectedIndex;
			ProgramConfig.Current.SheduleSource=this.cbSource.SelectedIndex;
			ProgramConfig.Save();
			// Applied at once so later downloads use the new source, since otherwise SetParser
			// runs only in the UserRoutes static constructor.
			UserRoutes.SetParser(ProgramConfig.Current.SheduleSource);
			this.Close();

		}

		private void itemCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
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
			this.itemOK = new System.Windows.Forms.MenuItem();
			this.itemCancel = new System.Windows.Forms.MenuItem();
			this.cbCity = new System.Windows.Forms.ComboBox();
			this.cbSource = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.itemOK);
			this.mainMenu1.MenuItems.Add(this.itemCancel);
			// 
			// itemOK
			// 
			this.itemOK.Text = "ОК";
			this.itemOK.Click += new System.EventHandler(this.itemOK_Click);
			// 
			// itemCancel
			// 
			this.itemCancel.Text = "Отмена";
			this.itemCancel.Click += new System.EventHandler(this.itemCancel_Click);
			// 
			// cbCity
			// 
			this.cbCity.Location = new System.Drawing.Point(3, 34);
			this.cbCity.Name = "cbCity";
			this.cbCity.Size = new System.Drawing.Size(182, 22);
			this.cbCity.TabIndex = 0;
			// 
			// cbSource
			// 
			this.cbSource.Items.Add("Яндекс");
			this.cbSource.Items.Add("Мобильный яндекс");
			this.cbSource.Location = new System.Drawing.Point(3, 84);
			this.cbSource.Name = "cbSource";
			this.cbSource.Size = new System.Drawing.Size(182, 22);
			this.cbSource.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 22);
			this.label1.Text = "Город:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(3, 59);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 22);
			this.label2.Text = "Источник расписания:";
			// 
			// FormSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cbSource);
			this.Controls.Add(this.cbCity);
			this.Menu = this.mainMenu1;
			this.Name = "FormSettings";
			this.Text = "Настройки программы";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
