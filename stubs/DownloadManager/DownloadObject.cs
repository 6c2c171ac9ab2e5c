// Stand-in for the outside download component (DownloadManager.dll) that the program uses to fetch
// a web site's icon. Only the member the program calls is here: DownloadWebIcon fetches the site's
// favicon into the shared favicon folder and returns the local file path, or "" when it can't.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace DownloadManager
{
    public class DownloadObject
    {
        private const int TimeoutMs = 10000;

        public string DownloadWebIcon(string url)
        {
            try
            {
                Uri site;
                if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out site) ||
                    (site.Scheme != Uri.UriSchemeHttp && site.Scheme != Uri.UriSchemeHttps))
                {
                    return "";
                }

                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // The page may name its icon in a <link rel="icon"> tag; otherwise the icon sits at /favicon.ico.
                Uri iconUri = FindIconInPage(site) ?? new Uri(site, "/favicon.ico");

                byte[] data;
                using (TimedWebClient client = new TimedWebClient())
                {
                    data = client.DownloadData(iconUri);
                }
                if (data == null || data.Length == 0)
                {
                    return "";
                }

                string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TrueSuite"), "Favicon");
                Directory.CreateDirectory(folder);

                string extension = Path.GetExtension(iconUri.AbsolutePath);
                if (string.IsNullOrEmpty(extension) || extension.Length > 5)
                {
                    extension = ".ico";
                }
                string fileName = Path.Combine(folder, site.Host + extension.ToLowerInvariant());
                File.WriteAllBytes(fileName, data);
                return fileName;
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static Uri FindIconInPage(Uri site)
        {
            try
            {
                string html;
                using (TimedWebClient client = new TimedWebClient())
                {
                    html = client.DownloadString(site);
                }
                foreach (Match link in Regex.Matches(html, "<link[^>]*>", RegexOptions.IgnoreCase))
                {
                    if (!Regex.IsMatch(link.Value, "rel\\s*=\\s*[\"'][^\"']*icon[^\"']*[\"']", RegexOptions.IgnoreCase))
                    {
                        continue;
                    }
                    Match href = Regex.Match(link.Value, "href\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase);
                    Uri icon;
                    if (href.Success && Uri.TryCreate(site, WebUtility.HtmlDecode(href.Groups[1].Value), out icon))
                    {
                        return icon;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private class TimedWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = TimeoutMs;
                return request;
            }
        }
    }
}
