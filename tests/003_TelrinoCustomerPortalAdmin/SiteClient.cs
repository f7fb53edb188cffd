/*
 * Drives the served site over plain HTTP the way a browser drives a WebForms page. Get and
 * PostBack both end in Send, which follows redirects itself, keeps cookies in one container for
 * the client's whole lifetime, and records the final Url and Html. PostBack, DoPostBack, FieldName
 * and BoxValue all read that last Html, so a page must be loaded before any of them is called.
 * Each instance is one browser session, which is why tests build a new client to start signed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// A browser for the site the test script serves (TELRINO_SITE_URL): keeps cookies, follows
	/// redirects, posts forms back with their hidden fields.
	/// </summary>
	public sealed class SiteClient
	{
		/// <summary>
		/// The trailing slash is trimmed so that paths beginning with "/" join without a double
		/// slash.
		/// </summary>
		public static readonly string BaseUrl = (Environment.GetEnvironmentVariable("TELRINO_SITE_URL") ?? "http://127.0.0.1:8003").TrimEnd('/');
		private readonly CookieContainer _cookies = new CookieContainer();

		public string Url { get; private set; }
		public string Html { get; private set; }

		public string Get(string path) => Send(path, null);

		/// <summary>Posts the current page's form: its hidden fields plus the given ones.</summary>
		public string PostBack(Dictionary<string, string> fields, string path = null)
		{
			var form = new Dictionary<string, string>();
			// Hidden inputs carry the page state that WebForms needs on a postback. Their values
			// are HTML-decoded because the attribute text is encoded.
			foreach (Match m in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
				form[Attr(m.Value, "name")] = HttpUtility.HtmlDecode(Attr(m.Value, "value"));
			// Given fields override hidden ones of the same name. Visible inputs that are not
			// given are left out of the post, just as an unchecked box would be.
			foreach (var f in fields)
				form[f.Key] = f.Value;
			var body = new StringBuilder();
			foreach (var f in form)
				body.Append(body.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(f.Key)).Append('=').Append(HttpUtility.UrlEncode(f.Value ?? ""));
			// The post goes back to the page last loaded unless a path is given.
			return Send(path ?? Url, body.ToString());
		}

		/// <summary>Raises a control's postback event as __doPostBack does.</summary>
		public string DoPostBack(string target, string argument, Dictionary<string, string> fields = null)
		{
			// A dictionary passed in is changed in place by the two event keys.
			var all = fields ?? new Dictionary<string, string>();
			all["__EVENTTARGET"] = target;
			all["__EVENTARGUMENT"] = argument;
			return PostBack(all);
		}

		public string SignIn(string loginId, string password)
		{
			// The login page is loaded first so that its hidden fields can go back with the
			// credentials.
			Get("/Login.aspx");
			return PostBack(new Dictionary<string, string> { { "loginIdTextbox", loginId }, { "passwordTextbox", password }, { "loginButton", "Sign in" } });
		}

		/// <summary>The name of the form field whose name ends with the suffix.</summary>
		public string FieldName(string suffix)
		{
			// The suffix is escaped so that "$" in names such as "viewDefectFieldsCheckBoxList$2"
			// matches literally. The first match wins.
			Match m = Regex.Match(Html, "name=\"([^\"]*" + Regex.Escape(suffix) + ")\"");
			if (!m.Success) throw new Exception("no field " + suffix + " in " + Url);
			return m.Groups[1].Value;
		}

		/// <summary>The value a browser posts for the checked box whose name ends with the suffix.</summary>
		public string BoxValue(string suffix)
		{
			Match m = Regex.Match(Html, "<input[^>]*name=\"[^\"]*" + Regex.Escape(suffix) + "\"[^>]*>");
			string value = Attr(m.Value, "value");
			// A box without a value attribute posts "on", as browsers do. If no input matches at
			// all, the tag is empty and the result is also "on".
			return value == "" ? "on" : value;
		}

		private static string Attr(string tag, string name)
		{
			Match m = Regex.Match(tag, name + "=\"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : "";
		}

		private string Send(string path, string body)
		{
			string url = path.StartsWith("http") ? path : BaseUrl + path;
			for (int hops = 0; hops < 10; hops++)
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.CookieContainer = _cookies;
				// Redirects are followed by the loop below, so every hop goes through the shared
				// cookie container and Url ends up as the final address.
				request.AllowAutoRedirect = false;
				request.Timeout = 120000;
				if (body != null)
				{
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					using (Stream s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
				}
				HttpWebResponse response;
				try { response = (HttpWebResponse)request.GetResponse(); }
				catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
				using (response)
				{
					if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400)
					{
						// Location may be relative, so it is resolved against the current address.
						url = new Uri(new Uri(url), response.Headers["Location"]).ToString();
						// After a redirect the next request is a GET, as it is in a browser after
						// a form post.
						body = null;
						continue;
					}
					Url = url;
					using (var reader = new StreamReader(response.GetResponseStream()))
						Html = reader.ReadToEnd();
					// Url and Html are already set when this throws, and the message includes the
					// body of the error page.
					if (response.StatusCode != HttpStatusCode.OK)
						throw new Exception(url + " answered " + (int)response.StatusCode + ": " + Html);
					return Html;
				}
			}
			// Ten redirects in a row end the request with an error.
			throw new Exception("too many redirects from " + path);
		}
	}
}
