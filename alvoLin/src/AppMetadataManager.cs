/*
 * Exposes details of the executing assembly through one lazily created shared instance: its title
 * attribute, its simple name, a fixed application identifier, and its version with the last
 * component removed. The shared instance is built with double-checked locking over a volatile
 * field.
 */
using System;
using System.Reflection;

namespace alvoLin
{
    public class AppMetadataManager
    {
        private static volatile AppMetadataManager sharedAppMetadataManager_;
        private static object syncRoot = new Object();

        public static AppMetadataManager sharedAppMetadataManager
        {
            get
            {
                // The outer null check skips the lock once the instance exists; the inner check,
                // made under the lock, stops two threads that both saw null from creating two
                // instances.
                if (sharedAppMetadataManager_ == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedAppMetadataManager_ == null)
                        {
                            sharedAppMetadataManager_ = new AppMetadataManager();
                        }
                    }
                }

                return AppMetadataManager.sharedAppMetadataManager_;
            }
        }

        public string appName
        {
            get
            {
                string appName = "";

                // Scans every custom attribute, inherited ones included; if several titles match,
                // the last one wins, and with no title the result is an empty string.
                foreach (Attribute attr in Assembly.GetExecutingAssembly().GetCustomAttributes(true))
                {
                    if (attr.GetType() == typeof(AssemblyTitleAttribute))
                    {
                        appName = ((AssemblyTitleAttribute)attr).Title;
                    }
                }

                return appName;
            }
        }


        public string appBinaryName
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Name;
            }
        }

        public string applicationId
        {
            get
            {
                return "com.alvolin.connect.win";
            }
        }

        public string version
        {
            get
            {

                // Remove last subversion
                String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                version = version.Substring(0, version.LastIndexOf('.'));

                return version;
            }
        }
    }
}
