using System;
using System.Threading;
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

        /// <summary>
        /// Makes the call with no synchronization context, so that the reply is not waited for on the thread making the call
        /// (which is waiting for it, e.g. the user interface thread)
        /// </summary>
        internal static T WithoutContext<T>(Func<T> call)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
