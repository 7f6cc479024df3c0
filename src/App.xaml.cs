/*
 * Raises the process priority, stores the instance behind App.Curr and loads config.json from the
 * program folder. If reading or parsing fails, airBoardConfig stays null, and MainWindow checks
 * for that.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Windows;
using System.Diagnostics;

namespace RemoteUpdate
{
    public partial class App : Application
    {
        public AirBoardConfig airBoardConfig;
        private static App self = null;

        internal static App Curr
        {
            get
            {
                return self;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            self = this;
            try
            {
                airBoardConfig = JsonConvert.DeserializeObject<AirBoardConfig>(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "config.json"));
            }
            catch (Exception ce)
            {

            }
        }
    }
}
