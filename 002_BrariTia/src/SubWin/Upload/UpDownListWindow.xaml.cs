/*
 * Shows the upload or download history as a single list in a popup window beside the main window.
 * Loading the window, or clicking a tab, sets UpOrDown and calls SetTab, which restyles the tabs
 * and rebuilds the list through GetFileList from FileUpDownHelper records. The row buttons and
 * context menu change a record's status or delete it through FileService. Starting an upload here
 * only writes file paths to the file named by Constant.UPLOAD_FILE; nothing in this window runs
 * the transfer itself.
 */
using BrariTia.Base;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;
using BrariTia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Utils = BrariTia.Base.Utils;

namespace BrariTia.SubWin.Upload
{
    /// <summary>
    /// UpDownListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpDownListWindow : Window
    {
        /// <summary>
        /// Selects which tab and which records are shown: 1 for uploads, any other value for
        /// downloads. It defaults to 1, so the window opens on the upload tab.
        /// </summary>
        public int UpOrDown = 1;//1上传2下载
        /// <summary>
        /// Record ID of the row whose menu button was clicked last. MenuItem_Click acts on it, and
        /// ignores it while it is still 0.
        /// </summary>
        public int MenuID;
        /// <summary>
        /// Rows bound to UploadFileListBox. GetFileList replaces this collection on every reload,
        /// so code that keeps a reference to an older collection will not see later rows.
        /// </summary>
        public ObservableCollection<UpLoadFileInfo> UpLoadFileInfoList = new ObservableCollection<UpLoadFileInfo>();
        /// <summary>
        /// False while GetFileList rebuilds the list and true once the rebuild is done.
        /// </summary>
        public bool Init;
        public UpDownListWindow()
        {
            
            Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/images/app-icon.ico", UriKind.RelativeOrAbsolute));
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetTab();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void DownLoadTab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpOrDown = 2;
            SetTab();
        }

        private void UploadTab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpOrDown = 1;
            SetTab();
        }
        /// <summary>
        /// Places this window near the top right of the main window: its left edge is 600 units in
        /// from the right edge and its top is 50 units down. For a maximized main window, the
        /// screen working area is divided by RatioX and RatioY. For example, a width of 1920 at
        /// ratio 1.25 with left 0 gives 1536 - 600 = 936. In any other state than Maximized or
        /// Normal, the position is left unchanged.
        /// </summary>
        public void SetPosition()
        {
            if (Base.ShowWindow.MainWindow.WindowState == WindowState.Maximized)
            {
                var windowRect = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Base.ShowWindow.MainWindow).Handle).WorkingArea;

                Left = (windowRect.Left / Base.ShowWindow.MainWindow.RatioX) + (windowRect.Width / Base.ShowWindow.MainWindow.RatioX) - 600;
                Top = (windowRect.Top / Base.ShowWindow.MainWindow.RatioY) + 50;
            }
            else if (Base.ShowWindow.MainWindow.WindowState == WindowState.Normal)
            {
                Left = Base.ShowWindow.MainWindow.Left + (Base.ShowWindow.MainWindow.ActualWidth - 600);
                Top = Base.ShowWindow.MainWindow.Top + 50;
            }
        }
        /// <summary>
        /// Highlights the active tab in white with blue text and greys out the other one. The file
        /// picker button is shown only on the upload tab. It ends by reloading the list, so every
        /// tab switch queries the records again.
        /// </summary>
        public void SetTab()
        {
            if (UpOrDown == 1)
            {
                UploadTab.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));
                UploadText.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#409EFF"));

                DownLoadTab.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ECEFF3"));
                DownLoadText.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#000000"));

                SelectUploadFile.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                DownLoadTab.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));
                DownLoadText.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#409EFF"));

                UploadTab.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ECEFF3"));
                UploadText.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#000000"));

                SelectUploadFile.Visibility = System.Windows.Visibility.Collapsed;
            }
            GetFileList();
        }
        /// <summary>
        /// Builds the list in three groups. First come running or paused items, newest first. Next
        /// come items with status None, oldest first. Last come finished or failed items, newest
        /// first, with date header rows between them. Records with any other status, such as
        /// Delete, are not listed.
        /// </summary>
        public void GetFileList()
        {
            Init = false;
            LoadingBorder.Visibility = System.Windows.Visibility.Visible;
            UpLoadFileInfoList.Clear();
            // Asks for the records of the current direction, passing 20 as the second argument.
            var All = FileUpDownHelper.GetShowFileList(UpOrDown, 20);
            List<UpLoadFileInfo> list = new List<UpLoadFileInfo>();
            foreach (FilesInfo item in All.Where(x => x.fileStatus == FileStatus.Runing || x.fileStatus == FileStatus.Pause).OrderByDescending(x => x.createtime))
            {
                UpLoadFileInfo model = new UpLoadFileInfo();
                model.ID = item.id;
                model.FileType = Utils.UploadFileIconType(item.filePath);
                model.FileName = item.fileName;
                model.FileStatus = item.fileStatus;
                model.FileSize = Utils.FormatBytesStr(item.fileSize);
                model.ErrorMsg = item.errormsg;
                model.UpOrDown = item.upOrDown;
                model.CreateTime = item.createtime;

                // Only paused rows get a progress figure here. For example, 999 bytes done out of
                // 1000 gives 99.9, which rounds up to 100.
                if (item.fileStatus == FileStatus.Pause)
                {
                    // The percent is rounded up, so 1 byte of 1000 shows as 1 rather than 0. An
                    // empty file shows 0.
                    decimal ci = item.fileSize == 0 ? 0 : Math.Ceiling((decimal)item.exSize * 100 / (decimal)item.fileSize);
                    model.Percent = ci;
                    model.ExSize = Utils.FormatBytesStr(item.exSize);
                    model.ExSizeLong = item.exSize;
                }

                list.Add(model);
            }
            foreach (FilesInfo item in All.Where(x => x.fileStatus == FileStatus.None).OrderBy(x => x.createtime))
            {
                UpLoadFileInfo model = new UpLoadFileInfo();
                model.ID = item.id;
                model.FileType = Utils.UploadFileIconType(item.filePath);
                model.FileName = item.fileName;
                model.FileStatus = item.fileStatus;
                model.ErrorMsg = item.errormsg;
                model.FileSize = Utils.FormatBytesStr(item.fileSize);
                model.UpOrDown = item.upOrDown;
                model.CreateTime = item.createtime;
                list.Add(model);
            }

            // Holds the previous finished row, so a header row is added before the first row and
            // again whenever the calendar date changes. For example, rows from 10:00 today, 09:00
            // today and some time yesterday give a "今天" header, two rows, a "昨天" header and one
            // row.
            UpLoadFileInfo Temp = null;
            foreach (FilesInfo item in All.Where(x => x.fileStatus == FileStatus.Down || x.fileStatus == FileStatus.Error).OrderByDescending(x => x.createtime))
            {
                if (Temp == null )//第一条数据就是时间轴
                {
                    UpLoadFileInfo TimeLineModel = new UpLoadFileInfo();
                    TimeLineModel.ShowTimeLine = 1;
                    TimeLineModel.TimeLine = GetShowDate(item.createtime);
                    list.Add(TimeLineModel);
                }
                else if (Temp != null && Temp.CreateTime.Date != item.createtime.Date ) //时间轴
                {
                    UpLoadFileInfo TimeLineModel = new UpLoadFileInfo();
                    TimeLineModel.ShowTimeLine = 1;
                    TimeLineModel.TimeLine = GetShowDate(item.createtime);
                    list.Add(TimeLineModel);
                }
                
                UpLoadFileInfo model = new UpLoadFileInfo();
                model.ID = item.id;
                model.FileType = Utils.UploadFileIconType(item.filePath);
                model.FileName = item.fileName;
                model.FileStatus = item.fileStatus;
                model.ErrorMsg = item.errormsg;
                model.FileSize = Utils.FormatBytesStr(item.fileSize);
                model.UpOrDown = item.upOrDown;
                model.CreateTime = item.createtime;

                Temp = model;
                list.Add(model);
            }

            // ItemsSource is set again because a new collection replaces the old one. Setting it
            // makes the list box show the new rows.
            UpLoadFileInfoList = new ObservableCollection<UpLoadFileInfo>(list);
            UploadFileListBox.ItemsSource = UpLoadFileInfoList;

            Init = true;
            LoadingBorder.Visibility = System.Windows.Visibility.Collapsed;
            EmptyText.Visibility = System.Windows.Visibility.Collapsed;
            EmptyText.Text = string.Empty;

            // The empty message depends on the unfiltered record count, so it appears only when
            // GetShowFileList returned no records at all.
            if (All.Count == 0)
            {
                EmptyText.Visibility = System.Windows.Visibility.Visible;
                EmptyText.Text = "暂时没有" + (UpOrDown == 1 ? "上传" : "下载") + "的文件";
            }
        }
         
        /// <summary>
        /// Gives "今天" for today, "昨天" for yesterday, and otherwise year, month and day without
        /// leading zeros.
        /// </summary>
        string GetShowDate(DateTime time)
        {
            if (DateTime.Today == time.Date)
                return "今天";
            else if (DateTime.Today.AddDays(-1) == time.Date)
                return "昨天";
            else
                return time.ToString("yyyy年M月d日");
        }

        /// <summary>
        /// Changes the bound row and the stored status together, so the display and FileService
        /// agree. The speed text is reset because a paused item no longer transfers.
        /// </summary>
        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            UpLoadFileInfo model = (UpLoadFileInfo)((Button)sender).DataContext;
            if (model != null)
            {
                model.FileStatus = FileStatus.Pause;
                FileService.UpdateFileStatus(model.ID, FileStatus.Pause, "");

                model.Speed = "0K/S";
            }
        }

        /// <summary>
        /// Marks the row and the stored record as running again, without reloading the list.
        /// </summary>
        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            UpLoadFileInfo model = (UpLoadFileInfo)((Button)sender).DataContext;
            if (model != null)
            {
                model.FileStatus = FileStatus.Runing;
                FileService.UpdateFileStatus(model.ID, FileStatus.Runing, "");
            }
        }

        /// <summary>
        /// Deletes the record and then rebuilds the whole list, because the row has to leave its
        /// status group.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            UpLoadFileInfo model = (UpLoadFileInfo)((Button)sender).DataContext;
            if (model != null)
            {
                FileService.DeleteFile(model.ID);
                GetFileList();
            }
        }
        
        /// <summary>
        /// Opens the button's context menu and remembers which row it belongs to. MenuItem_Click
        /// reads MenuID, so it acts on the row whose menu button was clicked last.
        /// </summary>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            var LeftBtn = (Button)sender;
            LeftBtn.ContextMenu.IsOpen = true;
            if (LeftBtn.DataContext is UpLoadFileInfo)
            {
                UpLoadFileInfo model = (UpLoadFileInfo)LeftBtn.DataContext;
                MenuID = model.ID;
            }
        }

        /// <summary>
        /// Clears the shared reference in ShowWindow, so it does not keep pointing at this closed
        /// window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            ShowWindow.UpDownListWindow = null;
        }

        /// <summary>
        /// When the dialog is cancelled, FileNames is empty and nothing is written. Each chosen
        /// path is written as its own CRLF-terminated line.
        /// </summary>
        private void SelectUploadFile_Click(object sender, RoutedEventArgs e)
        {
            var fileArr = new System.Windows.Forms.OpenFileDialog
            {
                //设置为可多选
                Multiselect = true
            };
            fileArr.ShowDialog();
            string[] filePath = fileArr.FileNames;
            if (filePath != null)
            {
                foreach (var item in filePath)
                {
                    Utils.WriteFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.UPLOAD_FILE), item + "\r\n");
                }
            }
        }

        /// <summary>
        /// Dispatches on the menu item's header text, so the headers in the XAML must match these
        /// strings exactly. If the local file no longer exists, every action stops with an error,
        /// including delete. Any exception, for example from File.Copy, is passed to ShowErrorInfo
        /// instead of being thrown.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = (MenuItem)sender;
                if (MenuID > 0)
                {
                    var ModelTemp = FileService.GetFile(MenuID);
                    if (ModelTemp != null)
                    {
                        if (!System.IO.File.Exists(ModelTemp.filePath))
                        {
                            ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo("系统未找到指定文件。", 3000);
                            return;
                        }
                        switch (item.Header as string)
                        {
                            case "上传":
                                // Queues the file again by writing its path in the same way as the
                                // file picker does.
                                Utils.WriteFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.UPLOAD_FILE), ModelTemp.filePath + "\r\n");
                                break;
                            case "打开":
                                // 启动进程 
                                PubManage.OpenInBrowers(ModelTemp.filePath);
                                break;
                            case "另存为":
                                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                                sfd.FileName = ModelTemp.fileName;
                                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    // Overwrites an existing file at the chosen destination,
                                    // because the overwrite argument is true.
                                    System.IO.File.Copy(ModelTemp.filePath, sfd.FileName, true);
                                }
                                break;
                            case "删除":
                                // Marks the row and the stored record as Delete but leaves the row
                                // in place. The next GetFileList drops it, since Delete belongs to
                                // none of the listed groups.
                                var file = UpLoadFileInfoList.FirstOrDefault(x => x.ID == MenuID);
                                if (file != null)
                                {
                                    file.FileStatus = FileStatus.Delete;
                                    FileService.UpdateFileStatus(file.ID, FileStatus.Delete, "");
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo(ex.Message, 3000);
            }
            
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            OpenSetting();
        }
        /// <summary>
        /// Dims this window with DialogBackGround while the settings dialog is open, and removes
        /// the dim after the dialog closes. Owner ties the modal dialog to this window. The
        /// dialog's result is returned unchanged.
        /// </summary>
        public bool? OpenSetting()
        {
            DialogBackGround.Visibility = Visibility.Visible;
            UploadSettingWindow win = new UploadSettingWindow
            {
                Owner = this
            };
            var result = win.ShowDialog();
            DialogBackGround.Visibility = Visibility.Collapsed;
            return result;
        }
    }
}
