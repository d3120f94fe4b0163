/*
 * Builds the main tabs: a web page loaded from APP2_WEBURL, or about:blank when that is unset, and
 * the KYC page.
 */
using System;
using Xamarin.Forms;

namespace App2
{
    public class App : Application
    {
        public App()
        {
            var web = new ContentPage { Title = "Web", Content = new WebView { Source = Environment.GetEnvironmentVariable("APP2_WEBURL") ?? "about:blank" } };
            MainPage = new TabbedPage { Children = { web, new AEPSKYC() } };
        }
    }
}
