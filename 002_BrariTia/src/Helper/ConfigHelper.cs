/*
 * Loads and saves the application settings as one JSON document at the path Constant.CONFIG, using
 * Newtonsoft.Json. SaveUploadSetting calls GetConfig and then SaveConfig so that only the upload
 * section changes.
 */
using System;
using BrariTia.Base;
using BrariTia.Entity;
using Newtonsoft.Json;

using System.IO;
using System.Text;

namespace BrariTia.Helper
{
    public class ConfigHelper
    {
        public static BrariTia.Entity.ConfigInfo ConfigInfo;

        public static BrariTia.Entity.ConfigInfo GetConfig() {

            // When no file exists yet, a new default ConfigInfo is returned, so callers can change
            // it and save it without a null check.
            if (File.Exists(Constant.CONFIG))
            {
                var config = JsonConvert.DeserializeObject<BrariTia.Entity.ConfigInfo>(File.ReadAllText(Constant.CONFIG));

                return config;
            }

            return new BrariTia.Entity.ConfigInfo();
        }

        public static void SaveConfig(BrariTia.Entity.ConfigInfo info)
        {
            // The append argument is false, so the whole file is rewritten with Encoding.Default
            // instead of being merged.
            using (StreamWriter sw = new StreamWriter(Constant.CONFIG, false, Encoding.Default))
            {
                sw.Write(JsonConvert.SerializeObject(info));
            }
        }

        public static string SaveUploadSetting(UpLoadConfigInfo info)
        {
            string error = string.Empty;
            // Failures are not thrown. The method returns an empty string on success and otherwise
            // the exception message.
            try
            {
                BrariTia.Entity.ConfigInfo _info = GetConfig();
                _info.UpLoadConfig = info;
                SaveConfig(_info);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return error;
        }
    }
}
