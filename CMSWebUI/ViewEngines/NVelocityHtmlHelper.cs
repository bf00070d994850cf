/*
 * Lets Velocity templates call Html.TextBox with a non-generic IDictionary of attributes. It
 * converts the dictionary to the generic one MVC expects and returns plain markup text rather than
 * an MvcHtmlString.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Collections;

namespace CMSWebUI.ViewEngines
{
    public static class NVelocityHtmlHelper
    {
        public static string TextBox(this HtmlHelper helper, string htmlName, IDictionary htmlAttributes)
        {
            return TextBox(helper, htmlName, string.Empty, htmlAttributes);
        }

        public static string TextBox(this HtmlHelper helper, string htmlName, string value, IDictionary htmlAttributes)
        {
            return helper.TextBox(htmlName, value, MakeGeneric(htmlAttributes)).ToHtmlString();
        }

        private static IDictionary<string, object> MakeGeneric(IDictionary source)
        {
            var dict = new Dictionary<string, object>();

            // Each key is turned into a string; two keys with the same text make Add throw, and a
            // null source throws.
            foreach (DictionaryEntry item in source)
            {
                dict.Add(item.Key.ToString(), item.Value);
            }

            return dict;
        }
    }
}
