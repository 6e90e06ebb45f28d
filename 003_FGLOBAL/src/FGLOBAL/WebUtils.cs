/*
 * Sends a contact to a CRM as a form POST and reports the outcome as 1 or 0. Before each post,
 * ContactUrl can swap the target's scheme, host and port for those in the environment.
 */
namespace FGLOBAL
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using System.Text;

    public static partial class WebUtils
    {
        /// <summary>
        /// Returns 1 only when the response body decodes to exactly "OK". Any other body, or any
        /// exception from the upload, yields 0.
        /// </summary>
        public static int AddContactToCRM(string email, string firstname, string lastname)
        {
            WebClient client = new WebClient();
            NameValueCollection values = new NameValueCollection();
            values.Add("busdiv", "p2p");
            values.Add("action", "order");
            values.Add("email", email);
            values.Add("firstname", firstname);
            values.Add("lastname", lastname);
            values.Add("code", "YOUR_CRM_FORM_CODE");
            values.Add("submitted", "1");
            string response = null;
            try
            {
                byte[] bytes = client.UploadValues(ContactUrl("http://www.crm-vendor.example/_prog/contacts/add.php"), "POST", values);
                response = Encoding.UTF8.GetString(bytes);
            }
            catch (Exception)
            {
                // Every exception is swallowed here, so Dispose below runs on both paths and
                // callers never see a throw from the post.
                response = "ERROR";
            }
            client.Dispose();

            if (string.Equals(response, "OK"))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The environment variable CRM_URL (scheme, host and port) points the contact posts at
        /// another CRM; unset, the given URL stands.
        /// </summary>
        internal static string ContactUrl(string url)
        {
            string crm = Environment.GetEnvironmentVariable("CRM_URL");
            // A trailing slash on CRM_URL is dropped before the path is appended, so the default
            // "/_prog/contacts/add.php" follows it with a single slash.
            return string.IsNullOrEmpty(crm) ? url : crm.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }
}
