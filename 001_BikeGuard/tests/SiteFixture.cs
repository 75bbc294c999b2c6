/*
 * Starts the web site as a bash child process running hosting/start.sh, with PORT 18080 and
 * FCGI_PORT 19000, waits until its home page answers 200, and stops it when the xunit collection
 * "site" ends. Before the start, the database file and its -wal and -shm companions are renamed
 * with a tick-stamped .bak suffix, so the site finds no database; Dispose deletes whatever the run
 * created and moves the kept files back. SiteClient sends requests to the site. Each SiteClient
 * instance has its own cookie container, so it is a separate browser session, and it returns
 * redirects and error statuses as responses instead of following them or throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace BikeGuard.Tests
{
    /// <summary>
    /// The site started the README way (hosting/start.sh) on its own ports, with a new database; stopped at the end
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:18080/";
        private static readonly string Database = Path.Combine(TestDatabase.SiteDir, "App_Data/bikes.sdf");
        /// <summary>
        /// The write-ahead log companions are moved and restored together with the main file so
        /// that no stale journal is left beside a missing database.
        /// </summary>
        private static readonly string[] DatabaseFiles = { Database, Database + "-wal", Database + "-shm" };
        private readonly Process m_site;
        /// <summary>
        /// One suffix per fixture, chosen at construction and used both to move the files away and
        /// to restore them.
        /// </summary>
        private readonly string m_kept = "." + DateTime.Now.Ticks + ".bak";

        public SiteFixture()
        {
            foreach (var file in DatabaseFiles.Where(File.Exists))
                File.Move(file, file + m_kept);
            var start = new ProcessStartInfo("bash", Path.Combine(TestDatabase.SiteDir, "../../hosting/start.sh")) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["PORT"] = "18080";
            start.EnvironmentVariables["FCGI_PORT"] = "19000";
            m_site = Process.Start(start);
            // The output is redirected and drained into an empty handler so the child process does
            // not block on a full pipe.
            m_site.OutputDataReceived += (s, e) => { };
            m_site.BeginOutputReadLine();
            // Polls up to 300 times one second apart, about five minutes. A WebException here
            // means no HTTP response at all, such as a refused connection, because Send turns
            // error statuses into responses.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    if (new SiteClient().Get("").Status == 200)
                        return;
                }
                catch (WebException)
                {
                }
                Thread.Sleep(1000);
            }
            throw new TimeoutException("The site did not start");
        }

        public void Dispose()
        {
            // SIGTERM is sent through kill, and then the fixture waits up to 30 seconds for the
            // process to exit.
            Process.Start("kill", "-TERM " + m_site.Id).WaitForExit();
            m_site.WaitForExit(30000);
            foreach (var file in DatabaseFiles)
            {
                // File.Delete does not throw when the file is absent, so files the site never
                // created are fine here.
                File.Delete(file);
                if (File.Exists(file + m_kept))
                    File.Move(file + m_kept, file);
            }
        }
    }

    /// <summary>
    /// Test classes marked [Collection("site")] share one SiteFixture, which starts the site once
    /// for all of them.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// A browser-like client with its own cookies, following no redirects
    /// </summary>
    public class SiteClient
    {
        public class Response
        {
            public int Status;
            public string Body;
            public string Location;
            public string ContentType;
            public string LastModified;
        }

        private readonly CookieContainer m_cookies = new CookieContainer();

        /// <summary>
        /// ifModifiedSince is a date string, such as a Last-Modified value from an earlier
        /// response, parsed into the request's If-Modified-Since header.
        /// </summary>
        public Response Get(string path, string ifModifiedSince = null)
        {
            return Send(path, null, ifModifiedSince);
        }

        /// <summary>
        /// form alternates names and values: Post(p, "UserName", "a", "Password", "b") sends
        /// UserName=a&amp;Password=b, with each part percent-escaped.
        /// </summary>
        public Response Post(string path, params string[] form)
        {
            var body = new List<string>();
            for (int i = 0; i < form.Length; i += 2)
                body.Add(Uri.EscapeDataString(form[i]) + "=" + Uri.EscapeDataString(form[i + 1]));
            return Send(path, string.Join("&", body), null);
        }

        public SiteClient LogOn(string userName = "admin", string password = "BikeGuard1!")
        {
            // A successful log-on answers with a 302 redirect. The client is returned so calls can
            // be chained with its session cookie.
            Assert.Equal(302, Post("Home/LogOn", "UserName", userName, "Password", password).Status);
            return this;
        }

        private Response Send(string path, string form, string ifModifiedSince)
        {
            var request = (HttpWebRequest)WebRequest.Create(SiteFixture.Url + path);
            request.CookieContainer = m_cookies;
            request.AllowAutoRedirect = false;
            // The 180-second timeout leaves room for slow first requests to the freshly started
            // site.
            request.Timeout = 180000;
            if (ifModifiedSince != null)
                request.IfModifiedSince = DateTime.Parse(ifModifiedSince);
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                var bytes = Encoding.UTF8.GetBytes(form);
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return new Response { Status = (int)response.StatusCode, Body = reader.ReadToEnd(), Location = response.Headers["Location"], ContentType = response.ContentType, LastModified = response.Headers["Last-Modified"] };
        }
    }
}
