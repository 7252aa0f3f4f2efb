namespace SecurityClient.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SecurityClient.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string AlreadyConnectedToServer
        {
            get
            {
                return ResourceManager.GetString("AlreadyConnectedToServer", resourceCulture);
            }
        }

        internal static string NotConnected
        {
            get
            {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }

        internal static string RequestedIdNotFound
        {
            get
            {
                return ResourceManager.GetString("RequestedIdNotFound", resourceCulture);
            }
        }

        internal static string ServerNotInitialized
        {
            get
            {
                return ResourceManager.GetString("ServerNotInitialized", resourceCulture);
            }
        }

        internal static string ServiceNotCommunicating
        {
            get
            {
                return ResourceManager.GetString("ServiceNotCommunicating", resourceCulture);
            }
        }

        internal static string ServiceNotInstalled
        {
            get
            {
                return ResourceManager.GetString("ServiceNotInstalled", resourceCulture);
            }
        }

        internal static string ServiceNotRunning
        {
            get
            {
                return ResourceManager.GetString("ServiceNotRunning", resourceCulture);
            }
        }

        internal static string UnableToConnect
        {
            get
            {
                return ResourceManager.GetString("UnableToConnect", resourceCulture);
            }
        }

        internal static string UnableToQueryService
        {
            get
            {
                return ResourceManager.GetString("UnableToQueryService", resourceCulture);
            }
        }

        internal static string UnknownApplication
        {
            get
            {
                return ResourceManager.GetString("UnknownApplication", resourceCulture);
            }
        }
    }
}
