/*
 * Holds a cookie collection and a referer string as plain settable properties with no checks; the
 * referer starts null and the cookie field starts unset until assigned.
 */
using System;
using System.Net;

namespace ZENDENO.DataActivity
{
    public class HttpClientContext
    {
        private CookieCollection cookies;
        private String referer = null;

        public System.Net.CookieCollection Cookies
        {
            get
            {
                return cookies;
            }
            set
            {
                cookies = value;
            }
        }

        public String Referer
        {
            get
            {
                return referer;
            }
            set
            {
                referer = value;
            }
        }
    }
}
