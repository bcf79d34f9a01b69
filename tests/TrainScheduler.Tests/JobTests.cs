/*
 * Runs each numbered job of the program end to end against the real forms and the stored routes in
 * the app directory, reaching private handlers and fields by name through AppFixture. The small
 * helpers build route file paths, find a route's place in UserRoutes.StoredRoutes, add a route and
 * wait on AppFixture.Saved for the result, and read a form's list rows. Tests that switch the
 * schedule source always set it back to 0 in a finally block, and routes added by one test stay in
 * StoredRoutes for the rest. The App collection keeps these tests from running in parallel with
 * others that touch the same shared state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using MichyPrima.ManilaDotNetSDK;
using Xunit;

namespace TrainScheduler.Tests
{
    /// <summary>
    /// One test a job of the program, numbered as in the jobs list.
    /// </summary>
    [Collection("App")]
    public class JobTests
    {
        static string RouteFile(string start, string finish)
        {
            // A route's file is named from its two station names joined by a dash, so each start
            // and finish pair maps to exactly one file.
            return Path.Combine(AppFixture.AppDir, "UserRoutes", start + "-" + finish + ".xml");
        }

        static int RouteIndex(string start, string finish)
        {
            // Gives -1 when no stored route has this pair, and the first match if several do.
            return Array.FindIndex(UserRoutes.StoredRoutes, r => r.StationStart == start && r.StationFinish == finish);
        }

        static UserSchedule AddRoute(int wayStart, int stationStart, int wayFinish, int stationFinish)
        {
            // Hands back the UserSchedule that AppFixture.Saved yields for the new route, so
            // callers can check the very object that was stored.
            return AppFixture.Saved(() => UserRoutes.AddNewRoute(wayStart, stationStart, wayFinish, stationFinish));
        }

        /// <summary>
        /// Answers the next modal dialog, such as a MessageBox, from the dialog's own message loop.
        /// </summary>
        static void Answer(DialogResult answer)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, and a modal dialog
            // pumps its own loop, so the tick still fires while the dialog's call is blocking the
            // test.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                // No modal form yet: the timer keeps ticking every 200 ms until one opens, so
                // Answer must be called before the step that shows the dialog.
                if (modal == null) return;
                timer.Stop();
                // Setting DialogResult on a modal form closes it and makes its show call return
                // this answer.
                modal.DialogResult = answer;
            };
            timer.Start();
        }

        static ManilaPanelItem[] Rows(Form form)
        {
            // Every row of kListControl1 is cast to ManilaPanelItem, so subclasses such as the
            // pick-mode checkbox rows come back too.
            return AppFixture.Field<KListControl>(form, "kListControl1").Items.Cast<ManilaPanelItem>().ToArray();
        }

        [Fact]
        public void Job1_RoutesListShowsEveryStoredRoute()
        {
            FormUserRoutes form = new FormUserRoutes();
            // The load handler fills the list, so without this call the form would have no rows.
            AppFixture.Call(form, "FormUserRoutes_Load", form, EventArgs.Empty);

            UserSchedule onDisk;
            using (FileStream file = File.OpenRead(RouteFile("Перерва", "Москва (Курский вокзал)")))
            {
                // The file is read straight from disk so the expected date comes from the stored
                // file and not from the form's own copy.
                onDisk = (UserSchedule)new XmlSerializer(typeof(UserSchedule)).Deserialize(file);
            }
            ManilaPanelItem row = Rows(form).Single(r => r.MainText == "Перерва - Москва (Курский вокзал)");
            // The secondary line shows the stored schedule date in dd.MM.yyyy after the fixed
            // word, for example "Обновлено 05.03.2024".
            Assert.Equal("Обновлено " + onDisk.DateOfSchedule.ToString("dd.MM.yyyy"), row.SecondaryText);
            // One row per stored route, with no extra header or separator rows.
            Assert.Equal(UserRoutes.StoredRoutes.Length, Rows(form).Length);
        }

        [Theory]
        [InlineData(0, 0, 1, 0, 5, "Текстильщики", "Царицыно")]
        [InlineData(1, 0, 2, 1, 4, "Люблино", "Кусково")]
        public void Job2_AddRouteFetchesSavesAndStoresIt(int source, int wayStart, int stationStart, int wayFinish, int stationFinish, string start, string finish)
        {
            // Each data row runs once per source, with station pairs that exist in that source's
            // lists.
            AppFixture.UseSource(source);
            try
            {
                UserSchedule added = AddRoute(wayStart, stationStart, wayFinish, stationFinish);

                Assert.NotEmpty(added.Trains);
                Assert.Equal(source, added.Source);
                Assert.True(File.Exists(RouteFile(start, finish)));
                // The new route is appended at the end of StoredRoutes, and the same instance is
                // stored rather than a copy.
                Assert.Same(added, UserRoutes.StoredRoutes[UserRoutes.StoredRoutes.Length - 1]);
                // The schedule window's second list holds a single separator titled "start -
                // finish".
                Assert.Equal(start + " - " + finish, AppFixture.Field<KListControl>(new FormTrainSchedule(added), "kListControl2").Items.Cast<ManilaPanelSeparatorItem>().Single().Text);
            }
            finally
            {
                // Puts the default source back even when an assert fails, so later tests start
                // from source 0.
                AppFixture.UseSource(0);
            }
        }

        [Fact]
        public void Job2_FailedLoadGivesTheInputsBackAndKeepsTheFinishLineMirrored()
        {
            FormAddRoute form = new FormAddRoute();
            AppFixture.Call(form, "FormAddRoute_Load", form, EventArgs.Empty);
            // Choosing a start line first makes the check below show whether the finish controls
            // follow it.
            AppFixture.Field<ComboBox>(form, "cbWayStart").SelectedIndex = 1;

            // An empty UserSchedule has no trains and stands for a failed load, which the form
            // must answer by giving its inputs back.
            AppFixture.Call(form, "UserRoutes_ScheduleSaved", new UserSchedule());
            AppFixture.Call(form, "FormAddRoute_Closing", form, new System.ComponentModel.CancelEventArgs());

            Assert.True(AppFixture.Field<ComboBox>(form, "cbStationStart").Enabled);
            // The start station is usable again while the finish line stays disabled, since it
            // mirrors the start line.
            Assert.False(AppFixture.Field<ComboBox>(form, "cbWayFinish").Enabled);
        }

        [Fact]
        public void Job3_ScheduleWindowShowsRowsCountdownsAndNearestTrain()
        {
            // Trains are placed relative to now: one already gone, one in 65 minutes, one on a day
            // it does not run, and one with a note.
            UserSchedule schedule = ScheduleRules.Schedule(0,
                ScheduleRules.Train(-120, "ежедневно", "путь 2", ""),
                ScheduleRules.Train(65, "ежедневно", "", ""),
                ScheduleRules.Train(180, ScheduleRules.OffDay(), "", ""),
                ScheduleRules.Train(200, "ежедневно", "", "кроме 31 декабря"));
            // Type 1 marks the train whose row gets an image, as the assert on rows[1].Image
            // shows.
            schedule.Trains[1].Type = 1;

            FormTrainSchedule form = new FormTrainSchedule(schedule);
            ManilaPanelItem[] rows = Rows(form);

            // A platform is added to the main line in brackets after the days.
            Assert.Equal(schedule.Trains[0].Start + " ежедневно (путь 2)", rows[0].MainText);
            // For a Type 1 train the arrival time appears in brackets in the main line.
            Assert.Equal(schedule.Trains[1].Start + " ежедневно (приб. в 23:59)", rows[1].MainText);
            // Only the next train gets a countdown (65 minutes shows as "Через 1 ч 5 м"); departed
            // and off-day trains show nothing, and a later train shows its note.
            Assert.Equal(new[] { "", "Через 1 ч 5 м", "", "кроме 31 декабря" }, rows.Select(r => r.SecondaryText));
            Assert.NotNull(rows[1].Image);
            Assert.Null(rows[0].Image);
            // ShowTime returns the index of the nearest train still to come, here the 65-minute
            // train at index 1.
            Assert.Equal(1, AppFixture.Call(form, "ShowTime"));
        }

        [Fact]
        public void Job4_TappingATrainCyclesCountdownRouteStopsExceptForTheMobileSource()
        {
            FormTrainSchedule form = new FormTrainSchedule(ScheduleRules.Schedule(0, ScheduleRules.Train(65, "ежедневно", "", "")));
            ManilaPanelItem row = Rows(form)[0];

            // Each tap moves the secondary line on one step: route, then stops, then back to the
            // countdown.
            AppFixture.Call(form, "TrainItem_OnClick", row);
            Assert.Equal("Москва - Царицыно", row.SecondaryText);
            AppFixture.Call(form, "TrainItem_OnClick", row);
            Assert.Equal("Люблино, Перерва", row.SecondaryText);
            AppFixture.Call(form, "TrainItem_OnClick", row);
            Assert.Equal("Через 1 ч 5 м", row.SecondaryText);

            // Source 1 leaves the row as it was: a tap does not change the countdown.
            FormTrainSchedule mobile = new FormTrainSchedule(ScheduleRules.Schedule(1, ScheduleRules.Train(65, "ежедневно", "", "")));
            AppFixture.Call(mobile, "TrainItem_OnClick", Rows(mobile)[0]);
            Assert.Equal("Через 1 ч 5 м", Rows(mobile)[0].SecondaryText);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Job5_TodaysScheduleReplacesTheTrainsOfTheOpenRoute(int source)
        {
            AppFixture.UseSource(source);
            try
            {
                int index = RouteIndex("Перерва", "Москва (Курский вокзал)");
                // Loading the route first makes it the current one, which GetTodayCurrentSchedule
                // then works on.
                Assert.NotNull(UserRoutes.LoadTrainSchedule(index));
                UserSchedule today = AppFixture.Saved(UserRoutes.GetTodayCurrentSchedule);

                // Today's schedule replaces the route at its place in StoredRoutes rather than
                // being added as a new one.
                Assert.Same(UserRoutes.StoredRoutes[index], today);
                Assert.Equal(source, today.Source);
                if (source == 0)
                {
                    // Only the trains of this day, with the date in place of the days.
                    Assert.All(today.Trains, t => Assert.Equal(DateTime.Now.ToShortDateString(), t.Mode));
                    bool weekend = DateTime.Today.DayOfWeek == DayOfWeek.Saturday || DateTime.Today.DayOfWeek == DayOfWeek.Sunday;
                    Assert.Equal(weekend ? 4 : 5, today.Trains.Length);
                }
                else
                {
                    // Source 1 gives six trains here and the test makes no check of Mode.
                    Assert.Equal(6, today.Trains.Length);
                }
            }
            finally
            {
                AppFixture.UseSource(0);
            }
        }

        [Theory]
        [InlineData(0, 1, 3, "Чухлинка")]
        [InlineData(1, 1, 5, "Новогиреево")]
        public void Job6_UpdateRouteRewritesItsFile(int source, int way, int station, string finish)
        {
            AppFixture.UseSource(source);
            try
            {
                AddRoute(way, 0, way, station);
                // Back-dating the file to an old fixed time lets the later check prove that the
                // update really rewrote it.
                File.SetLastWriteTime(RouteFile("Москва (Курский вокзал)", finish), new DateTime(2020, 1, 1));
                FormUserRoutes form = new FormUserRoutes();
                // The form is shown so that it has a message loop to pump and can be closed at the
                // end.
                form.Show();
                // Enters pick mode, in which the rows become checkbox items that can be tapped.
                AppFixture.Call(form, "itemUpdateRoute_Click", form, EventArgs.Empty);
                MyManilaPanelCheckBoxItem pick = Rows(form).Cast<MyManilaPanelCheckBoxItem>().Single(r => r.MainText == "Москва (Курский вокзал) - " + finish);

                UserSchedule updated = AppFixture.Saved(() => AppFixture.Call(form, "UpdateRoute_OnClick", pick, true));
                // The form's own handler runs next, on this thread once it is pumped.
                while (AppFixture.Field<Label>(form, "label1").Visible) Application.DoEvents();

                // The schedule gets today's date, the file is written within the last five
                // minutes, and the row shows the new date.
                Assert.Equal(DateTime.Today, updated.DateOfSchedule.Date);
                Assert.True(File.GetLastWriteTime(RouteFile("Москва (Курский вокзал)", finish)) > DateTime.Now.AddMinutes(-5));
                Assert.Equal("Обновлено " + DateTime.Today.ToString("dd.MM.yyyy"), Rows(form).Cast<MyManilaPanelItem>().Single(r => r.MainText == pick.MainText).SecondaryText);
                form.Close();
            }
            finally
            {
                AppFixture.UseSource(0);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Job7_UpdateAllRewritesEveryRouteEachTime(int source)
        {
            AppFixture.UseSource(source);
            try
            {
                AddRoute(1, 0, 1, 6);
                FormUserRoutes form = new FormUserRoutes();
                // Two rounds prove that Update All works again after it has finished once, not
                // just the first time.
                for (int round = 0; round < 2; round++)
                {
                    // Every file is back-dated before each round, so each round's check can only
                    // pass on a fresh write.
                    foreach (UserSchedule route in UserRoutes.StoredRoutes) File.SetLastWriteTime(route.ScheduleFileName, new DateTime(2020, 1, 1));
                    AppFixture.Call(form, "itemUpdateAll_Click", form, EventArgs.Empty);
                    // Polls every 100 ms for up to 300 tries, about 30 seconds, until itemEdit is
                    // enabled again, which marks the end of the update.
                    for (int wait = 0; wait < 300 && !AppFixture.Field<MenuItem>(form, "itemEdit").Enabled; wait++) Thread.Sleep(100);

                    Assert.All(UserRoutes.StoredRoutes, r => Assert.True(File.GetLastWriteTime(r.ScheduleFileName) > DateTime.Now.AddMinutes(-5), r.ScheduleFileName));
                }
            }
            finally
            {
                AppFixture.UseSource(0);
            }
        }

        [Fact]
        public void Job8_DeleteRouteAsksAndRemovesOnlyOnYes()
        {
            // Two routes to the same finish are added so that one of them has a later route after
            // it that must move up.
            AddRoute(0, 5, 0, 0);
            AddRoute(0, 4, 0, 0);
            int index = RouteIndex("Царицыно", "Москва (Курский вокзал)");
            // The route right after the one to be deleted, kept so that its move can be checked at
            // the end.
            UserSchedule next = UserRoutes.StoredRoutes[index + 1];
            FormUserRoutes form = new FormUserRoutes();

            // No comes first, so the same route is still there when Yes is answered in the second
            // pass.
            foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Yes })
            {
                AppFixture.Call(form, "itemDeleteRoute_Click", form, EventArgs.Empty);
                // Rows in pick mode carry their place in StoredRoutes as YIndex.
                MyManilaPanelCheckBoxItem pick = Rows(form).Cast<MyManilaPanelCheckBoxItem>().Single(r => r.YIndex == index);
                // The answer is set up before the delete call, because that call blocks on its
                // confirmation dialog.
                Answer(answer);
                AppFixture.Call(form, "DeleteRoute_OnClick", pick, true);

                // After either answer the form leaves delete mode and the edit menu works again.
                Assert.True(AppFixture.Field<MenuItem>(form, "itemEdit").Enabled);
                // Both the file and the stored entry stay only when the answer is No.
                Assert.Equal(answer == DialogResult.No, File.Exists(RouteFile("Царицыно", "Москва (Курский вокзал)")));
                Assert.Equal(answer == DialogResult.No, RouteIndex("Царицыно", "Москва (Курский вокзал)") == index);
            }
            // Later routes move up by one, and the list is built anew for their new places.
            Assert.Same(next, UserRoutes.StoredRoutes[index]);
            // The row at the old index now shows the route that moved up.
            Assert.Equal("Москворечье - Москва (Курский вокзал)", Rows(form).Cast<MyManilaPanelItem>().Single(r => r.YIndex == index).MainText);
        }

        [Fact]
        public void Job9_SettingsAreSavedOnOkAndKeptOnCancel()
        {
            string configFile = Path.Combine(AppFixture.AppDir, "TrainScheduler.cfg.xml");
            try
            {
                // Cancel runs first, so the OK pass still starts from the default settings.
                foreach (bool ok in new[] { false, true })
                {
                    FormSettings form = new FormSettings();
                    AppFixture.Field<ComboBox>(form, "cbCity").SelectedIndex = 1;
                    AppFixture.Field<ComboBox>(form, "cbSource").SelectedIndex = 1;
                    // Both passes pick city 1 and source 1, so only the button used decides what
                    // is saved.
                    AppFixture.Call(form, ok ? "itemOK_Click" : "itemCancel_Click", form, EventArgs.Empty);

                    ProgramConfig.CurrentProgramConfig saved;
                    using (FileStream file = File.OpenRead(configFile))
                    {
                        saved = (ProgramConfig.CurrentProgramConfig)new XmlSerializer(typeof(ProgramConfig.CurrentProgramConfig)).Deserialize(file);
                    }
                    // The saved file is read back: Cancel leaves city and source at 0, OK writes 1
                    // for both.
                    Assert.Equal(ok ? 1 : 0, saved.City);
                    Assert.Equal(ok ? 1 : 0, saved.SheduleSource);
                    // The city choice changes the line list straight away, from two lines to one.
                    Assert.Equal(ok ? new[] { "Московское" } : new[] { "Курское", "Горьковское" }, StoredTrainWays.GetWays());
                    // The schedule window's itemToday label depends on the chosen source.
                    Assert.Equal(ok ? "Обновить" : "На сегодня", AppFixture.Field<MenuItem>(new FormTrainSchedule(ScheduleRules.Schedule(0)), "itemToday").Text);
                }
                // The private static Parser field of UserRoutes is swapped for the mobile parser
                // once source 1 is saved.
                Assert.IsType<MobileYandexParser>(typeof(UserRoutes).GetField("Parser", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            }
            finally
            {
                ProgramConfig.Current.City = 0;
                AppFixture.UseSource(0);
                // Resets city and source and saves them, so the config file returns to its
                // defaults for later tests.
                ProgramConfig.Save();
            }
        }

        [Fact]
        public void Job10_ExitLeavesPickModeFirstThenCloses()
        {
            FormUserRoutes form = new FormUserRoutes();
            // The form is shown so that closing it disposes it, which the last assert relies on.
            form.Show();
            AppFixture.Call(form, "itemUpdateRoute_Click", form, EventArgs.Empty);
            // In pick mode the exit item becomes a cancel item.
            Assert.Equal("Отмена", AppFixture.Field<MenuItem>(form, "itemExit").Text);

            AppFixture.Call(form, "itemExit_Click", form, EventArgs.Empty);
            Assert.Equal("Выход", AppFixture.Field<MenuItem>(form, "itemExit").Text);
            // The first exit only leaves pick mode: the label returns, the rows go back to plain
            // items and the form stays open.
            Assert.All(Rows(form), r => Assert.IsType<MyManilaPanelItem>(r));
            Assert.False(form.IsDisposed);

            AppFixture.Call(form, "itemExit_Click", form, EventArgs.Empty);
            // A second exit, made outside pick mode, closes the form.
            Assert.True(form.IsDisposed);
        }
    }
}
