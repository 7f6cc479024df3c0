/*
 * Compares the main program's local version with a remote update list and, when the list offers a
 * newer version, downloads, verifies and starts it. The constructor picks the list URL from the
 * configured customer, stops if another copy is running, and reads the local version and vendor
 * through GetAirBoardVersion. It then hands off to updateThread on a background thread, which
 * fetches the list, decides with checkVersion and blocks in downloadFile until the WebClient
 * callback signals threadEvent. All UI changes from that thread go through Dispatcher.Invoke. The
 * process kills itself when the thread finishes or the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace RemoteUpdate
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The local version parts and vendor are filled by GetAirBoardVersion before the worker
        /// thread starts, and checkVersion compares against them.
        /// </summary>
        private int abMajorVersion;
        private int abMinorVersion;
        private int abBuildNumber;
        private int abRevision;
        private string abVendor;
        private static readonly string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        /// <summary>
        /// This is the default update list URL; the constructor may replace it for some configured
        /// customers.
        /// </summary>
        private string jsonFileName = "http://update.example/airboard/updateWithMD5.php";
        private string configFile = "config.json";
        private string curPath = "AirBoard.exe";
        private string processName = "AirBoard";
        private const int MAX_ABORT_COUNT = 5;
        /// <summary>
        /// downloadComplete sets this to release the wait in downloadFile; because it auto-resets,
        /// each download waits for its own completion.
        /// </summary>
        private AutoResetEvent threadEvent = new AutoResetEvent(false);
        /// <summary>
        /// The WebClient completion callback writes this flag, and downloadFile reads it after its
        /// wait returns.
        /// </summary>
        private bool downloadErrorFlag = false;
        private System.Net.WebClient client;

        public MainWindow()
        {
            InitializeComponent();
            progress.Maximum = 100;
            // airBoardConfig is null when config.json could not be loaded, and then the default
            // URL stays.
            switch (App.Curr.airBoardConfig != null ? App.Curr.airBoardConfig.Customer : null)
            {
                case "galreno":
                    jsonFileName = "http://203.0.113.10:5010/airboard/updateWithMD5.php";
                    break;
                case "hf":
                    jsonFileName = "http://203.0.113.11:5010/airboard/updateWithMD5.php";
                    break;
            }
            // The count includes this process, so more than one means another copy is already
            // running.
            if (Process.GetProcessesByName("AirBoardUpdatehelper").Length > 1)
            {
                MessageBox.Show("升级程序已经运行中，请勿重复运行！");
                Process.GetCurrentProcess().Kill();
            }
            // Without a local executable there is nothing to compare, so no worker thread starts
            // and the window only shows the message.
            if (!GetAirBoardVersion(ref abMajorVersion, ref abMinorVersion, ref abBuildNumber, ref abRevision))
            {
                updateLabelCaption("未检测到本地AirBoard程序！");
                updateProgress(0);
                return;
            }
            Thread updateThreadHandle = new Thread(updateThread);
            updateThreadHandle.Start();
        }

        /// <summary>
        /// Returns false only when the executable is missing. The vendor is read separately from
        /// config.json and stays null when the file or its Customer key is absent.
        /// </summary>
        private bool GetAirBoardVersion(ref int major, ref int minor, ref int buildNumber, ref int revision)
        {
            var rootPath = System.AppDomain.CurrentDomain.BaseDirectory;

            string jsonFn = rootPath + configFile;
            if (File.Exists(jsonFn))
            {
                var configString = File.ReadAllText(jsonFn);
                var jsonConfig = Newtonsoft.Json.Linq.JObject.Parse(configString);
                abVendor = (string)jsonConfig.SelectToken("Customer");
            }

            var mainProgramPath = rootPath + @"\" + curPath;
            if (File.Exists(mainProgramPath))
            {
                // Loads the assembly into this process only to read the version from its name.
                var v = System.Reflection.Assembly.LoadFile(mainProgramPath).GetName().Version;
                major = v.Major;
                minor = v.Minor;
                buildNumber = v.Build;
                revision = v.Revision;
                return true;
            }
            return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private bool checkVersion(remoteFileVersion rfv)
        {
            if (rfv.major > abMajorVersion)
            {
                return true;
            }
            else if (rfv.major == abMajorVersion)
            {
                if (rfv.minor > abMinorVersion)
                {
                    return true;
                }
                else if (rfv.minor == abMinorVersion)
                {
                    if (rfv.buildNumber > abBuildNumber)
                        return true;
                    else if (rfv.buildNumber == abBuildNumber)
                    {
                        if (rfv.revision > abRevision)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// This touches a WPF control, so it must run on the UI thread; the worker wraps every call
        /// in Dispatcher.Invoke.
        /// </summary>
        private void updateLabelCaption(string title)
        {
            caption.Content = title;
        }

        private void updateProgress(int percent)
        {
            progress.Value = percent;
        }

        /// <summary>
        /// Kills each process with the given name and waits for it to exit, so none is still
        /// running when the downloaded file is started. A process that has already exited or cannot
        /// be killed is only logged.
        /// </summary>
        private void findAndKillAirBoard(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            foreach (Process process in processes)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (System.ComponentModel.Win32Exception we)
                {
                    System.Diagnostics.Debug.WriteLine(we);
                }
                catch (InvalidOperationException ae)
                {
                    System.Diagnostics.Debug.WriteLine(ae);
                }
            }
        }

        /// <summary>
        /// Records whether the download failed before setting threadEvent, so downloadFile sees the
        /// final flag once its wait returns.
        /// </summary>
        private void downloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                downloadErrorFlag = true;
                System.Console.WriteLine(e.ToString());
            }
            else
            {
                downloadErrorFlag = false;
            }
            threadEvent.Set();
        }

        /// <summary>
        /// Progress arrives off the UI thread, so it is marshalled to the UI. ProgressPercentage
        /// runs from 0 to 100, matching progress.Maximum.
        /// </summary>
        private void downloadChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                updateProgress(e.ProgressPercentage);
            }));
        }

        /// <summary>
        /// Turns the asynchronous WebClient download into a blocking call: it starts the download,
        /// then waits on threadEvent until downloadComplete fires. It has to run off the UI thread,
        /// as updateThread does, because the wait would otherwise freeze the window that shows
        /// progress. It returns true when the download reported no error.
        /// </summary>
        private bool downloadFile(Uri uri, string file)
        {
            try
            {
                client = new System.Net.WebClient();
                downloadErrorFlag = false;
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadComplete);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadChanged);
                client.DownloadFileAsync(uri, file);
                threadEvent.WaitOne();
                client.Dispose();
            }
            catch (System.Net.WebException we)
            {
            }
            return !downloadErrorFlag;
        }

        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent, CookieCollection cookies)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.UserAgent = DefaultUserAgent;
            if (!string.IsNullOrEmpty(userAgent))
            {
                request.UserAgent = userAgent;
            }
            if (timeout.HasValue)
            {
                request.Timeout = timeout.Value;
            }
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            return request.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// The worker loop makes up to three passes, with count at 2, 1 and 0 inside them because
        /// of the post-decrement. Each pass fetches and parses the update list, and the first entry
        /// for the local vendor decides the outcome. Setting count to 0 after a launch, or when no
        /// newer version exists, ends the loop. A failed MD5 check leaves count as it is, so the
        /// next pass fetches and downloads again. When the loop ends, the process kills itself.
        /// </summary>
        private void updateThread()
        {
            int count = 3;
            updateInfo json = null;
            bool vendorFound = false;
            while (count-- > 0)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    updateLabelCaption("正在检测新版本：");
                }));
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    updateProgress(0);
                }));
                // The download goes to the user's Documents folder, not the program folder.
                var downloadPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(jsonFileName);
                    request.Method = "GET";
                    // The request times out after 10 seconds, and a WebException from the request
                    // or response ends the process at once.
                    request.Timeout = 10000;
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            json = JsonConvert.DeserializeObject<updateInfo>(reader.ReadToEnd());
                        }
                    }
                }
                catch (System.Net.WebException we)
                {
                    Process.GetCurrentProcess().Kill();
                }
                // Reset on every pass so that only this pass's list decides.
                vendorFound = false;
                if (json != null)
                {
                    string downloadFullPath;
                    foreach (remoteFileVersion rfv in json.remoteFileVersion)
                    {
                        // This is an exact, case-sensitive match against the Customer value read
                        // from config.json.
                        if (rfv.vendor == abVendor)
                        {
                            vendorFound = true;
                            if(checkVersion(rfv))
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    updateLabelCaption("检测到新版本，正在下载：");
                                }));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    updateProgress(0);
                                }));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    AirBoardUpdateWindow.Visibility = Visibility.Visible;
                                }));
                                downloadFullPath = downloadPath + @"\" + curPath;
                                // Deletes any file left at the target by an earlier pass before
                                // downloading to the same path.
                                if (File.Exists(downloadFullPath))
                                {
                                    File.Delete(downloadFullPath);
                                }
                                if (!downloadFile(new Uri(rfv.newFileName), downloadFullPath))
                                {
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        updateLabelCaption("下载文件失败，请保证网络稳定！");
                                    }));
                                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                        updateProgress(0);
                                    }));
                                    // Returns without killing the process, so the window stays
                                    // open with the failure message until the user closes it.
                                    return;
                                }
                                //check file MD5 code.
                                string downloadFileMD5Code = "";
                                using (MD5 md5 = MD5.Create())
                                {
                                    using (FileStream fs = File.OpenRead(downloadFullPath))
                                    {
                                        byte[] hash = md5.ComputeHash(fs);
                                        // Builds 32 lowercase hex characters from the 16-byte
                                        // hash. The comparison below is ordinal, so the server's
                                        // MD5 value must also be lowercase.
                                        for (int i = 0; i < hash.Length; i++)
                                        {
                                            downloadFileMD5Code += String.Format("{0:x2}", hash[i]);
                                        }
                                    }
                                    if (!downloadFileMD5Code.Equals(rfv.md5Code))
                                    {
                                        // count was already decremented for this pass. On the
                                        // first two passes it is 2 or 1 and a retry follows; on
                                        // the third it is 0 and the loop ends.
                                        if(count > 0)
                                            MessageBox.Show("下载文件校验失败, 将重新下载！");
                                        else
                                            MessageBox.Show("下载文件校验失败, 重复下载次数太多，请检查网络并重新运行！");
                                        // continue moves to the next list entry. If no other entry
                                        // matches this vendor, the foreach ends and the while loop
                                        // starts another pass.
                                        continue;
                                    }
                                }
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    updateLabelCaption("下载成功，请安装。");
                                }));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    updateProgress(100);
                                }));
                                // The running main program is stopped before the downloaded file
                                // is started.
                                findAndKillAirBoard(processName);
                                try
                                {
                                    Process.Start(downloadFullPath);
                                }
                                catch (System.Exception se)
                                {
                                    System.Diagnostics.Debug.WriteLine(se);
                                }
                                count = 0;

                            }
                            else
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    updateLabelCaption("目前没有新版本。");
                                }));
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    updateProgress(100);
                                }));
                                count = 0;
                            }
                                // Only the first entry for the vendor is handled.
                                break;
                        }
                    }
                    // When the list has no entry for this vendor, the loop stops without retrying.
                    if (!vendorFound)
                    {
                        count = 0;
                        break;
                    }
                }
            }
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Closing the window ends the whole process, including a worker thread that may still be
        /// waiting on a download.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Process.GetCurrentProcess().Kill();
        }
    }
}
