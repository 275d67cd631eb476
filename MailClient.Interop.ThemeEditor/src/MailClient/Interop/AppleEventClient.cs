/*
 * Implements the theme-editor application interface with AppKit and Foundation. Ping always
 * answers "pong". The app name is looked up once from running applications that share the bundle
 * identifier, then cached in a field.
 */
using System.Reflection;
using AppKit;
using Foundation;

namespace MailClient.Interop
{
    public class AppleEventClient : IThemeEditorApplication
    {
        private const string defaultBundleId = "com.examplesoft.mail.client";
        private const string defaultRenrilioBundleName = "Example Mail";
        private string renrilioAppName;

        public int ProcessId() { 
            return 0;
        }

        protected string RenrilioBundleIdentifier
        {
            get
            {
                // Uses the constant identifier when there is no main bundle or it has no
                // identifier.
                return NSBundle.MainBundle?.BundleIdentifier ?? defaultBundleId;
            }
        }

        protected string RenrilioAppName
        {
            get
            {
                if (renrilioAppName == null)
                {
                    var runningApps = NSRunningApplication.GetRunningApplications(RenrilioBundleIdentifier);
                    // Takes the first match's localized name, or the constant name if nothing is
                    // running. Either value is cached, so a later launch is not noticed.
                    renrilioAppName = (runningApps.Length != 0) ? runningApps[0].LocalizedName : defaultRenrilioBundleName;

                }
                return renrilioAppName;

            }
        }

        public void Activate()
        {
            NotImplemented(MethodBase.GetCurrentMethod().Name);
        }

        public string GetInstanceHash()
        {
            NotImplemented(MethodBase.GetCurrentMethod().Name);
            return string.Empty;
        }

        public string Ping()
        {
            return "pong";
        }

        private static void NotImplemented(string name)
        {
            return;
        }
    }
}
