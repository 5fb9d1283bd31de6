/*
 * Lets the user choose one upload target from a server-supplied list and stores the choice. On
 * load, GetData fetches the list on a worker thread, adds one radio button per ClientInfo to
 * ContentPanel, and pre-checks the one whose key matches the locally saved target, or else the
 * server's default setting. RadioButton_Checked keeps SelectItem in step with the checked button
 * through its key. Save_Click writes SelectItem to the local config, also posts it to the server
 * for admin users, and closes with a true result; the close and cancel buttons return false.
 */
using BrariTia.Base;
using BrariTia.Entity;
using BrariTia.Helper;
using BrariTia.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace BrariTia.SubWin.Upload
{
    /// <summary>
    /// UploadSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UploadSettingWindow : Window
    {

        /// <summary>
        /// Chosen target; it stays null until a key match in GetData or a click sets it, and
        /// Save_Click refuses to save while it is null.
        /// </summary>
        public ClientInfo SelectItem;

        /// <summary>
        /// Targets from the last GetData; RadioButton_Checked looks the clicked key up here.
        /// </summary>
        public List<ClientInfo> List = new List<ClientInfo>();

        /// <summary>
        /// Local config read in GetData; Save_Click takes the previous isdelete flag from it.
        /// </summary>
        public ConfigInfo config = new ConfigInfo();

        public UploadSettingWindow()
        {
            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/images/app-icon.ico", UriKind.RelativeOrAbsolute));
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetData();
        }

        private async void GetData()
        {
            // A failed request or an empty reply is shown, not left to end the program.
            try
            {
                // The blocking Post runs off the UI thread so the window stays responsive while
                // loading.
                await Task.Run(() =>
                {
                    object obj = new
                    {
                        
                    };
                    // The request body is an empty JSON object; the user id and action travel in
                    // the query string.
                    string url = Constant.Web2Url + "/Api/NewClient/NetDisk/Ajax.aspx?uids=" + ShowWindow.MainWindow.userIdSec + "&action=GetUploadSetting";

                    ResponseUrlInfo info = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, JsonConvert.SerializeObject(obj), true));
                    if (info.st)
                    {
                        // data is reserialised into a JObject so its "list" and "setting" members
                        // can be read by name.
                        JObject jobj = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(info.data));
                        List = JsonConvert.DeserializeObject<List<ClientInfo>>(JsonConvert.SerializeObject(jobj["list"]));

                        config = ConfigHelper.GetConfig();
                        string selectKey = string.Empty;
                        // A target saved in the local config takes precedence over the server's
                        // "setting" key.
                        if (config.UpLoadConfig.SelectUploadTargetInfo != null)
                        {
                            selectKey = config.UpLoadConfig.SelectUploadTargetInfo.key;
                        }
                        else
                        {
                            selectKey = jobj["setting"]["key"].ToString();
                        }

                        foreach (var item in List)
                        {
                            // Controls must be created on the UI thread, so each button is built
                            // through the dispatcher.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                RadioButton radioButton = new RadioButton();
                                radioButton.GroupName = "Setting";
                                radioButton.Content = item.name;
                                // Tag carries the key back to RadioButton_Checked.
                                radioButton.Tag = item.key.ToString();
                                radioButton.HorizontalAlignment = HorizontalAlignment.Left;
                                radioButton.Margin = new Thickness(0, 7, 0, 7);
                                radioButton.Cursor = Cursors.Hand;
                                // IsChecked is set before the Checked handler is attached, so the
                                // preselected button does not fire it; SelectItem is assigned
                                // directly below instead.
                                radioButton.IsChecked = (item.key == selectKey);
                                radioButton.Checked += RadioButton_Checked;
                                this.ContentPanel.Children.Add(radioButton);

                                if (item.key == selectKey)
                                {
                                    SelectItem = item;
                                }
                            }));
                        }
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {                        
                            ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo(info.errormsg, 3000);
                        }));
                    }
                });
            }
            catch (Exception ex)
            {
                ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo(ex.Message, 3000);
            }
        }
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton listBoxItem = (RadioButton)sender;
            var key = listBoxItem.Tag.ToString();
            // FirstOrDefault gives null when no entry has this key, which Save_Click then rejects.
            SelectItem = List.FirstOrDefault((x) => x.key == key);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SelectItem == null)
            {
                ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo("请选择一个上传目标！", 3000);
                return;
            }
            var model = new UpLoadConfigInfo()
            {
                SelectUploadTargetInfo = SelectItem
            };
            // model holds the same object as SelectItem, so this copies the isdelete flag of the
            // previously saved target onto the new one (false when none was saved) before both the
            // local save and the server post.
            model.SelectUploadTargetInfo.isdelete = config.UpLoadConfig.SelectUploadTargetInfo?.isdelete ?? false;
            ConfigHelper.SaveUploadSetting(model);
            // Only admin users push the choice to the server; others keep it locally.
            if (ShowWindow.MainWindow.MainModel.Admin)
            {

                object obj = new
                {
                    selectstr = JsonConvert.SerializeObject(SelectItem)
                };
                string url = Constant.Web2Url + "/Api/NewClient/NetDisk/Ajax.aspx?uids=" + ShowWindow.MainWindow.userIdSec + "&action=SaveUploadSetting";
                ResponseUrlInfo info = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, JsonConvert.SerializeObject(obj), true));
                if (!info.st)
                {
                    ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo(info.errormsg, 3000);
                }
            }
            // Reached even when the server reports failure, since the local save has already
            // happened.
            this.DialogResult = true;
        }

        private void CloseSetting_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
