using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace QProject.Tests.Support
{
    /// <summary>
    /// A page opened and posted back as a browser does: Get() loads it; Post() sends its form back with the
    /// fields it rendered (__VIEWSTATE, __EVENTVALIDATION, inputs, checked boxes, selects, textareas), the
    /// values given and the submit button clicked, or __EVENTTARGET for an autopostback. A field is named in
    /// full or by the end of its name ("gvTask$ctl02$txtActivity"). Redirects are not followed.
    /// </summary>
    public class PageClient
    {
        private string[] file; // field, file name, content: sent with the next Post as multipart/form-data

        public PageClient(string url) { Url = url; }

        /// <summary>Uploads a text file in the file field with the next Post.</summary>
        public PageClient Attach(string name, string fileName, string content) { file = new[] { name, fileName, content }; return this; }

        public string Url { get; private set; }
        public string Html { get; private set; }
        public string Location { get; private set; }

        public PageClient Get() { return Send(null, null); }

        /// <summary>Posts the form; button is the submit's name or its end (null: none), then name, value pairs.</summary>
        public PageClient Post(string button, params string[] values)
        {
            Dictionary<string, string> fields = Fields();
            string[] names = Regex.Matches(Html, "<(input|select|textarea)\\b[^>]*>").Cast<Match>().Select(m => Attr(m.Value, "name")).ToArray();
            if (button != null) fields[Name(button, names)] = "";
            for (int i = 0; i < values.Length; i += 2) fields[Name(values[i], names)] = values[i + 1];
            if (file == null) return Send(string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))), "application/x-www-form-urlencoded");
            const string part = "\r\n--qproject\r\nContent-Disposition: form-data; name=\"";
            string body = string.Concat(fields.Select(f => part + f.Key + "\"\r\n\r\n" + f.Value)) + part + Name(file[0], names) + "\"; filename=\"" + file[1] + "\"\r\nContent-Type: text/plain\r\n\r\n" + file[2] + "\r\n--qproject--\r\n";
            file = null;
            return Send(body, "multipart/form-data; boundary=qproject");
        }

        /// <summary>The value of a rendered field, by name or the end of its name.</summary>
        public string Field(string name)
        {
            Dictionary<string, string> fields = Fields();
            return fields[Name(name, fields.Keys)];
        }

        private static string Name(string name, IEnumerable<string> names)
        {
            return names.FirstOrDefault(n => n == name) ?? names.FirstOrDefault(n => n != null && n.EndsWith("$" + name)) ?? name;
        }

        private static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private Dictionary<string, string> Fields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input\\b[^>]*>"))
            {
                string type = (Attr(m.Value, "type") ?? "text").ToLowerInvariant(), name = Attr(m.Value, "name");
                if (name == null || m.Value.Contains(" disabled=") || new[] { "submit", "image", "button", "file", "reset" }.Contains(type)) continue;
                if ((type == "checkbox" || type == "radio") && !m.Value.Contains(" checked=")) continue;
                fields[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "(<select\\b[^>]*>)(.*?)</select>", RegexOptions.Singleline))
            {
                if (m.Groups[1].Value.Contains(" disabled=")) continue;
                MatchCollection options = Regex.Matches(m.Groups[2].Value, "<option\\b[^>]*>");
                Match chosen = options.Cast<Match>().FirstOrDefault(o => o.Value.Contains(" selected=")) ?? options.Cast<Match>().FirstOrDefault();
                if (chosen != null) fields[Attr(m.Groups[1].Value, "name")] = Attr(chosen.Value, "value"); // a select without options is not sent
            }
            foreach (Match m in Regex.Matches(Html, "(<textarea\\b[^>]*>)(.*?)</textarea>", RegexOptions.Singleline))
                if (!m.Groups[1].Value.Contains(" disabled="))
                    fields[Attr(m.Groups[1].Value, "name")] = HttpUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "^\\r?\\n", ""));
            return fields;
        }

        private PageClient Send(string form, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.AllowAutoRedirect = false;
            request.Timeout = 300000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                byte[] body = Encoding.UTF8.GetBytes(form);
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Html = reader.ReadToEnd();
                Location = response.Headers["Location"];
                if ((int)response.StatusCode >= 400) throw new InvalidOperationException(Url + ": " + (int)response.StatusCode + "\n" + Html);
            }
            return this;
        }
    }
}
