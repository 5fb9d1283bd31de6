/*
 * Sends blocking HTTP requests with HttpWebRequest and returns the whole response body as a
 * string. Get reads the body as UTF-8. The first Post sends a raw string as JSON. The other two
 * send a dictionary as a form-urlencoded body, encoded either with WebUtility in UTF-8 or with
 * HttpUtility in an encoding the caller chooses. Each method writes the body and then reads the
 * response to the end. Nothing is caught here, so network failures and error statuses surface as
 * WebException from GetRequestStream or GetResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace TelroVel
{
    /// <summary>
    /// http网络请求工具
    /// </summary>
    public class HttpUtils
    {
        /* Get */
        public static string Get(string url)
        {
            Encoding encoding = Encoding.UTF8;
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(url);
            hwr.Method = "GET";

            // Disposing the reader also closes the response stream it wraps.
            using (StreamReader sr = new StreamReader(((HttpWebResponse)hwr.GetResponse()).GetResponseStream(), encoding))
            {
                return sr.ReadToEnd();
            }
        }

        /* Post */
        public static string Post(string url, string body, bool utf8 = true)
        {
            Encoding encoding = Encoding.UTF8;
            // When utf8 is false, Encoding.Default is used both for the request bytes and for
            // reading the response. That is the system ANSI code page on .NET Framework and UTF-8
            // on .NET Core and later.
            if (!utf8)
            {
                encoding = Encoding.Default;
            }
            var hwr = (HttpWebRequest)WebRequest.Create(url);
            hwr.Method = "POST";

            hwr.Accept = "text/html, application/xhtml+xml, */*";
            hwr.ContentType = "application/json";
            hwr.UserAgent = "NewPcClient";
            byte[] buffer = encoding.GetBytes(body);
            // ContentLength must be the byte count, not the character count: "é" is one character
            // but two UTF-8 bytes.
            hwr.ContentLength = buffer.Length;
            using (Stream ss = hwr.GetRequestStream())
            {
                ss.Write(buffer, 0, buffer.Length);
            }
            using (StreamReader sr = new StreamReader(((HttpWebResponse)hwr.GetResponse()).GetResponseStream(), encoding))
            {
                return sr.ReadToEnd();
            }
        }

        public static string Post(string url, Dictionary<string, string> postData)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "post";
            http.ContentType = "application/x-www-form-urlencoded";
            StringBuilder builder = new StringBuilder();
            foreach (string key in postData.Keys)
            {
                // Every pair is written with a leading '&'. For example, a→"1" and b→"x y" build
                // "&a=1&b=x+y" before trimming, because WebUtility encodes a space as '+'.
                builder.AppendFormat("&{0}={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(postData[key]));
            }

            // Keys and values are URL-encoded (UTF-8). Trimming removes the leading '&'. An
            // empty dictionary sends an empty body.
            byte[] buffer = Encoding.UTF8.GetBytes(builder.ToString().Trim(new char[] { '&' }));
            // The request stream is closed before GetResponse is called, so the full body is sent
            // before the reply is read.
            Stream requestStream = http.GetRequestStream();
            requestStream.Write(buffer, 0, buffer.Length);
            requestStream.Close();
            using (StreamReader sr = new StreamReader(http.GetResponse().GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        public static string Post(string url, Dictionary<string, string> postData, Encoding encoding)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "post";
            http.ContentType = "application/x-www-form-urlencoded";
            StringBuilder builder = new StringBuilder();
            foreach (string key in postData.Keys)
            {
                // Non-ASCII characters become percent-escaped bytes of the chosen encoding. One
                // Chinese character becomes two %XX groups in GB2312 and three in UTF-8.
                builder.AppendFormat("&{0}={1}", HttpUtility.UrlEncode(key, encoding), HttpUtility.UrlEncode(postData[key], encoding));
            }

            // Keys and values are URL-encoded in the given encoding, which is also used for the body
            // and for reading the response.
            byte[] buffer = encoding.GetBytes(builder.ToString().Trim(new char[] { '&' }));
            Stream requestStream = http.GetRequestStream();
            requestStream.Write(buffer, 0, buffer.Length);
            requestStream.Close();
            using (StreamReader sr = new StreamReader(http.GetResponse().GetResponseStream(), encoding))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
