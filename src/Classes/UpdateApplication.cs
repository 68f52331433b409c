using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BelreRen.Controls.MessageBox;
using BelreRen.Helpers;
using libmpv;
using libmpv.Extensions;
using libmpv.FastJson;
using libthemes;
using libmpv.Network.Http;

namespace BelreRen.Classes
{
    public class UpdateApplication
    {
        public static string BitcoinWalletAddress = "bc1qexamplewalletaddress000000000000000000";

        public static async Task CheckForUpdates(bool autoUpdate)
        {
            await Task.Run(async () =>
            {
                try
                {
                    string data = await DownloadString("https://updates.example/player/main/Update.json", "https://updates.example/player/tree/main");
                    if (data.FirstOrDefault() != '{')
                    {
                        data = await DownloadString("https://updates.example/player/master/Update.json", "https://updates.example/player/tree/master");
                    }

                    var updateData = JsonConvert.Deserialize<UpdateData>(data);
                    if (updateData != null)
                    {
                        BitcoinWalletAddress = updateData.wallet_address;

                        var value = updateData.published_at.TrimFast();
                        if (autoUpdate && !value.IsEmpty() && DateTime.TryParseExact(value, "MM/dd/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var publishedDate))
                        {
                            DateTime.TryParseExact("05/02/2024 15:50:00 PM", "MM/dd/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out var currentReleaseDate);
                            if (currentReleaseDate.Ticks < publishedDate.Ticks)
                            {
                                var resetEvent = new ManualResetEvent(false);
                                var tagName = updateData.tag_name;
                                DispatcherHelper.InvokeOnUI(() =>
                                {
                                    MessageBox msg = new MessageBox("Update available: \"" + tagName + "\"\r\n\r\nClick the \"Yes\" button to update now.", "Update", MsgBoxButtons.YesNoCancel);
                                    msg.ResultClick += (o, e) =>
                                    {
                                        if (e.Result == MsgBoxResult.Yes)
                                        {
                                            string updaterPath = Path.Combine(AppSettings.BaseDirectory, "Updater.exe");
                                            DispatcherHelper.CheckInvokeOnUI(() =>
                                            {
                                                MainWindow.RemovePage();
                                                Process.Start(updaterPath, "-Update \"" + updaterPath + "\"");
                                                App.Instance.Shutdown();
                                            });
                                        }
                                        else
                                        {
                                            DispatcherHelper.CheckInvokeOnUI(() =>
                                            {
                                                MainWindow.RemovePage();
                                            });
                                        }

                                        resetEvent.Set();
                                        resetEvent.Close();
                                    };

                                    MainWindow.AddPage(msg);
                                });
                                resetEvent.WaitOne();
                            }
                        }
                    }
                }
                catch
                {
                    //ignore
                }

                if (BitcoinWalletAddress.IsEmpty())
                    BitcoinWalletAddress = "bc1qexamplewalletaddress000000000000000000";
            });
        }

        public static async Task<string> DownloadString(string url, string referer = null)
        {
            try
            {
                var settings = new HttpSetting()
                {
                    Timeout = 10000,
                    Proxy = null,
                };

                string result = null;
                var httpClient = new HttpClient(settings);
                using (var context = httpClient.GetString(url, null, referer))
                {
                    result = await context.SendAsync();
                }

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return null;
        }
    }
}
