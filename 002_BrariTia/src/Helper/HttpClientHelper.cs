/*
 * Fetches a URL and returns its body as text, using a new cookie container for each call. When
 * Constant.PreviewRoleID is positive, it first adds a preview-role cookie for the request URI,
 * with its name built from the main window's userId.
 */
using BrariTia.Base;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrariTia.Helper
{
    public class HttpClientHelper
    {
        public static Task<string> GetAsync(string requestUri)
        {
            CookieContainer cookieContainer = new CookieContainer();
            using (var handler = new HttpClientHandler { CookieContainer = cookieContainer })
            using (var http = new HttpClient(handler))
            {
                if (Constant.PreviewRoleID > 0)
                {
                    cookieContainer.Add(new Uri(requestUri), new Cookie(string.Format("renbetor_preview_role_{0}", ShowWindow.MainWindow.userId), Constant.PreviewRoleID.ToString()));
                }
                // Blocks on the response with .Result, then returns the body-reading task without
                // awaiting it.
                return http.GetAsync(requestUri).Result.Content.ReadAsStringAsync();
            }
        }
    }
}
