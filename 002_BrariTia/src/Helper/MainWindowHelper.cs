/*
 * Turns the clipboard into a JSON array of {name, path} entries, where name is a data URL, and
 * passes it to the page's uploaderImage function on the main window. PasteFile takes the first
 * clipboard format that matches, in the order image, file drop list, then text holding a path. It
 * uses FileToBase64String for files sent as they are and ImageToBase64 for images re-encoded as
 * JPEG. GetJsFileType maps the extension to the MIME type in the data URL. An exception anywhere
 * ends PasteFile silently.
 */
using braritia_exe;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

namespace BrariTia.Helper
{
    public class MainWindowHelper
    {
        private MainWindow mainWindow;
        public MainWindowHelper(MainWindow mainWindowInput) {
            mainWindow = mainWindowInput;
        }

        /// <summary>
        /// 通用粘贴事件
        /// </summary>
        public void PasteFile()
        {
            try{
                IDataObject iData = System.Windows.Clipboard.GetDataObject();
                string strBase64 = string.Empty;
                string filename = string.Empty;
                string extention = string.Empty;
                List<object> fileJson = new List<object>();
                // The image check comes first, so clipboard content that offers both a bitmap and
                // a file list is pasted as one image.
                if (iData.GetDataPresent(System.Windows.Forms.DataFormats.MetafilePict) || iData.GetDataPresent(System.Windows.Forms.DataFormats.Bitmap))
                {
                    // ImageToBase64 encodes as JPEG.
                    strBase64 = ImageToBase64(System.Windows.Forms.Clipboard.GetImage());
                    extention = ".jpg";
                    // A fresh GUID in N format (32 hex digits, no hyphens) names the pasted image.
                    filename = Guid.NewGuid().ToString("N")+".jpg";
                    fileJson.Add(new
                    {
                        name = "data:" + GetJsFileType(extention) + ";base64," + strBase64,
                        path = filename
                    });
                }
                else if (iData.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
                {
                    StringCollection Files = System.Windows.Clipboard.GetFileDropList();
                    if (Files.Count > 0)
                    {
                        // Each list entry yields at most one item; strBase64, filename and
                        // extention are shared across iterations, but both branches set all three
                        // before the item is added.
                        foreach (var item in Files)
                        {
                            var path = item;
                            // 1024 * 1024 * 30 = 31,457,280 bytes. Missing or larger files go
                            // through Image.FromFile and are re-encoded as JPEG. A non-image there
                            // throws, and only that item is left out.
                            try
                            {
                                if (File.Exists(path) && new FileInfo(path).Length <= 1024 * 1024 * 30)
                                {
                                    strBase64 = FileToBase64String(path);
                                    filename = Path.GetFileName(path);
                                    extention = Path.GetExtension(path);
                                }
                                else
                                {
                                    // The using block disposes the loaded image once it has been
                                    // encoded.
                                    using (Image image = Image.FromFile(item))
                                        strBase64 = ImageToBase64(image);
                                    extention = ".jpg";
                                    filename = Guid.NewGuid().ToString("N") + ".jpg";
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                
                            fileJson.Add(new
                            {
                                name = "data:" + GetJsFileType(extention) + ";base64," + strBase64,
                                path = filename
                            });
                        }
                    }
                }
                else if (iData.GetDataPresent(System.Windows.Forms.DataFormats.Text))
                {
                    var fileName = (string)iData.GetData(System.Windows.Forms.DataFormats.Text);
                    char[] invalidPathChars = Path.GetInvalidPathChars();
                    // The checks short-circuit in order, so FileInfo is built only for an existing
                    // path free of invalid characters; text that is not such a path adds nothing.
                    if (fileName.IndexOfAny(invalidPathChars) < 0 && File.Exists(fileName) && new FileInfo(fileName).Length <= 1024 * 1024 * 30)
                    {
                        Path.GetFileNameWithoutExtension(fileName);
                        // The extension is compared after lowercasing, so .PNG and .JPEG also
                        // pass, while .gif does not.
                        string extension = Path.GetExtension(fileName);
                        // The extension must be one of this list.
                        if (".png|.jpg|.jpeg".Split('|').Contains(extension.ToLower()))
                        {
                            strBase64 = FileToBase64String(fileName);
                            filename = Path.GetFileName(fileName);
                            extention = Path.GetExtension(fileName);
                            fileJson.Add(new
                            {
                                name = "data:" + GetJsFileType(extention) + ";base64," + strBase64,
                                path = filename
                            });
                        }
                    }
                }
                // When nothing matched, the list is empty and the page still receives [].
                string json = JsonConvert.SerializeObject(fileJson);
                // For example, a copied file photo.png gives
                // [{"name":"data:image/png;base64,...","path":"photo.png"}], spliced straight into
                // the script call.
                mainWindow.execJs(ClientEnum.ExecJsWindow.MainWindow, "top.window.topParentVue.uploaderImage(" + json + ")", "");
            } catch (Exception) { };
        }

        private string GetJsFileType(string ext)
        {
            string fileType = string.Empty;
            // Leading and trailing dots are trimmed and case is ignored, so .JPEG gives
            // image/jpeg; an extension not listed, such as .pdf, gives an empty type and a data
            // URL starting data:;base64,.
            switch (ext.ToLower().Trim('.'))
            {
                case "jpg":
                case "jpeg":
                    fileType = "image/jpeg";
                    break;
                case "png":
                    fileType = "image/png";
                    break;
                case "gif":
                    fileType = "image/gif";
                    break;
                case "ico":
                case "icon":
                    fileType = "image/x-icon";
                    break;
                default:
                    break;
            }

            return fileType;
        }

        private string FileToBase64String(string filePath)
        {
            // The stream is opened outside the try, so a failure to open reaches the caller;
            // FileShare.ReadWrite still allows reading files that other programs hold open for
            // writing.
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            string base64 = "";
            try
            {
                fileStream.Seek(0, SeekOrigin.Begin);
                byte[] bt = new byte[fileStream.Length];
                //调用read读取方法
                int n = Convert.ToInt32(fileStream.Length);
                fileStream.Read(bt, 0, n);
                base64 = Convert.ToBase64String(bt);
                return base64;

            }
            catch (Exception)
            {
                return base64;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// 图片转化为base64指定格式字符串
        /// </summary>
        /// <param name="bmp">图片</param>
        /// <returns></returns>
        private static string ImageToBase64(System.Drawing.Image bmp)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // Every image is encoded as JPEG whatever its source, so PNG transparency is not
                // kept. On any failure null is returned, and string concatenation in PasteFile
                // treats that as empty.
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                byte[] arr = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                ms.Close();
                return Convert.ToBase64String(arr);
            }
            catch (Exception)
            {
                return null;
            }
           
        }
    }
}
