using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TelroVel;
using Xunit;

namespace Renbetor.Tests
{
    /// <summary>001 TelroVel, the login launcher. Its files live in the base directory the tests give it.</summary>
    [Collection("launcher")]
    public class LauncherTests
    {
        private static string InBase(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        [Fact]
        public void The_saved_login_is_used_only_on_the_machine_that_saved_it()
        {
            File.Delete(InBase("Microsoft.Web.Cache.dll"));
            Assert.Equal("", Utils.GetLoginToken());
            string uuid = Utils.GetUUID();
            Assert.Equal(uuid, Utils.GetUUID());
            Assert.DoesNotContain("-", uuid);

            File.WriteAllText(InBase("Microsoft.Web.Cache.dll"), "abc123-" + uuid);
            Assert.Equal("abc123", Utils.GetLoginToken());
            File.WriteAllText(InBase("Microsoft.Web.Cache.dll"), "abc123-otherpc");
            Assert.Equal("", Utils.GetLoginToken());
            File.WriteAllText(InBase("Microsoft.Web.Cache.dll"), "abc-123-" + uuid);
            Assert.Equal("", Utils.GetLoginToken());
            File.Delete(InBase("Microsoft.Web.Cache.dll"));
        }

        [Fact]
        public void Auto_login_is_on_unless_the_box_was_unticked()
        {
            File.Delete(InBase("Microsoft.Web.AutoCheck.dll"));
            Assert.True(Utils.IsAutoLogin());
            File.WriteAllText(InBase("Microsoft.Web.AutoCheck.dll"), "0");
            Assert.False(Utils.IsAutoLogin());
            File.WriteAllText(InBase("Microsoft.Web.AutoCheck.dll"), "1");
            Assert.True(Utils.IsAutoLogin());
        }

        [Fact]
        public void An_update_folder_counts_only_when_its_number_is_above_the_launcher_version()
        {
            // The launcher is version 1.0.0.1: "100".
            string updateTemp = InBase("UpdateTemp");
            Directory.CreateDirectory(Path.Combine(updateTemp, "Renbetor_Server"));
            Directory.CreateDirectory(Path.Combine(updateTemp, "100"));
            Assert.False(Utils.IsUpdate(out int verid) && verid > 0);
            Directory.CreateDirectory(Path.Combine(updateTemp, "101"));
            Assert.True(Utils.IsUpdate(out verid));
            Assert.Equal(101, verid);
            Directory.Delete(Path.Combine(updateTemp, "101"));
            Directory.Delete(Path.Combine(updateTemp, "100"));
        }

        [Fact]
        public void Md532_IsMobilePhone_and_WriteFile()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.Md532("abc"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utils.Md532("abc", false));
            Assert.True(Utils.IsMobilePhone("13812345678"));
            Assert.False(Utils.IsMobilePhone("10812345678"));
            Assert.False(Utils.IsMobilePhone("1381234567"));

            string file = Path.Combine(TestSetup.NewFolder("write"), "queue.txt");
            Utils.WriteFile(file, "a\r\n");
            Utils.WriteFile(file, "文件\r\n");
            Assert.Equal("a\r\n文件\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void The_link_and_upload_arguments_are_queued_for_the_main_client()
        {
            File.Delete(InBase(Constant.UPLOAD_FILE));
            File.Delete(InBase(Constant.LINK_APP));
            var main = typeof(Utils).Assembly.GetType("TelroVel.MainApp").GetMethod("Main");
            main.Invoke(null, new object[] { new[] { "upload", "/home/a.docx" } });
            main.Invoke(null, new object[] { new[] { "upload", "/home/b.xlsx" } });
            main.Invoke(null, new object[] { new[] { "link", "/home/c.pdf" } });
            main.Invoke(null, new object[] { new[] { "renbetor://open?id=5" } });
            Assert.Equal("/home/a.docx\r\n/home/b.xlsx\r\n", File.ReadAllText(InBase(Constant.UPLOAD_FILE)));
            Assert.Equal("/home/c.pdf\r\n", File.ReadAllText(InBase(Constant.LINK_APP)));
            Assert.Equal("renbetor://open?id=5", File.ReadAllText(InBase(Constant.LINK_ARGUMENTS)));
        }

        [Fact]
        public void HttpUtils_gets_posts_json_and_posts_forms()
        {
            string url = TestSetup.StartHttp((request, body) => Encoding.UTF8.GetBytes(request.HttpMethod + "|" + request.ContentType + "|" + request.Url.Query + "|" + body + "|中")) + "/";

            Assert.Equal("GET||?a=1||中", HttpUtils.Get(url + "?a=1"));
            Assert.Equal("POST|application/json||{\"k\":\"值\"}|中", HttpUtils.Post(url, "{\"k\":\"值\"}", true));
            Assert.Equal("POST|application/x-www-form-urlencoded||token=t1&sourceaction=4|中", HttpUtils.Post(url, new Dictionary<string, string> { { "token", "t1" }, { "sourceaction", "4" } }));
            // Form values with separators arrive whole, in both form overloads.
            var form = new Dictionary<string, string> { { "name", "a&b=c d+" }, { "n", "值" } };
            foreach (string echo in new[] { HttpUtils.Post(url, form), HttpUtils.Post(url, form, Encoding.UTF8) })
            {
                var fields = System.Web.HttpUtility.ParseQueryString(echo.Split('|')[3]);
                Assert.Equal(new[] { "a&b=c d+", "值" }, new[] { fields["name"], fields["n"] });
            }
        }

        /// <summary>The replies are read as the login jobs read them: data re-serialised into its type.</summary>
        private static T Data<T>(string reply) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<ResponseUrlInfo>(reply).data));

        [Fact]
        public void The_centre_replies_parse_into_what_the_login_jobs_read()
        {
            LoginReturnInfo login = Data<LoginReturnInfo>("{\"st\":true,\"data\":{\"GotoType\":0,\"teamdata\":{\"token\":\"tk\",\"serverid\":\"7\",\"userid\":12,\"redirect\":\"dynamicpassword\"}}}");
            Assert.Equal(0, login.GotoType);
            Assert.Equal("tk", login.teamdata.token);
            Assert.Equal("7", login.teamdata.serverid);
            Assert.Equal(12, login.teamdata.userid);
            Assert.Equal("dynamicpassword", login.teamdata.redirect);

            QrCreateInfo qr = Data<QrCreateInfo>("{\"st\":true,\"data\":{\"imageData\":\"iVBO\",\"token\":\"q1\"}}");
            Assert.Equal("q1", qr.token);
            Assert.Equal("iVBO", qr.imageData);
            QrCheckInfo check = Data<QrCheckInfo>("{\"st\":true,\"data\":{\"istimeout\":false,\"isscan\":true}}");
            Assert.True(check.isscan);
            Assert.False(check.istimeout);

            LoginReturnInfo companies = JsonConvert.DeserializeObject<LoginReturnInfo>("{\"GotoType\":3,\"token\":\"t\",\"CompanyList\":[{\"CompanyID\":3,\"CompanyName\":\"甲公司\",\"RelationState\":2},{\"CompanyID\":4,\"RelationState\":-1}]}");
            Assert.Equal(3, companies.GotoType);
            Assert.Equal(2, companies.CompanyList.Count);
            Assert.Equal(2, companies.CompanyList[0].RelationState);
            Assert.Equal(-1, companies.CompanyList[1].RelationState);

            ResponseUrlInfo failed = JsonConvert.DeserializeObject<ResponseUrlInfo>("{\"st\":false,\"errormsg\":\"密码错误\"}");
            Assert.False(failed.st);
            Assert.Equal("密码错误", failed.errormsg);
        }
    }

    [CollectionDefinition("launcher")]
    public class LauncherCollection
    {
    }
}
