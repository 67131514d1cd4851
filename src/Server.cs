using System;
using Splash.SplashServices;

namespace Splash
{
    // The licence and repository server.  Its address is the setting SPLASH_TECHURL (an environment variable)
    internal static class Server
    {
        public const string DEFAULTTECHURL = "http://127.0.0.1:8731/";

        public static string TechURL
        {
            get { return Environment.GetEnvironmentVariable("SPLASH_TECHURL") ?? DEFAULTTECHURL; }
        }

        public static LicenceServiceSoapClient LicenceService()
        {
            return new LicenceServiceSoapClient("LicenceServiceSoap", TechURL + "LicenceService.asmx");
        }
    }
}
