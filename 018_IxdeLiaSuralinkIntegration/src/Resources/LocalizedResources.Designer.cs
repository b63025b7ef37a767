namespace IxdeLia.SuralinkIntegration.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizedResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LocalizedResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("IxdeLia.SuralinkIntegration.Resources.LocalizedResources", typeof(LocalizedResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sign in to SuraLink
        /// </summary>
        public static string LoginTitle {
            get {
                return ResourceManager.GetString("LoginTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Log in
        /// </summary>
        public static string LogIn {
            get {
                return ResourceManager.GetString("LogIn", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sign out
        /// </summary>
        public static string SignOut {
            get {
                return ResourceManager.GetString("SignOut", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retry
        /// </summary>
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Signing out failed. Please try again.
        /// </summary>
        public static string LoginSignOutFailed {
            get {
                return ResourceManager.GetString("LoginSignOutFailed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You are not signed in to IxdeLia. Please sign in and try again.
        /// </summary>
        public static string LoginNotUmsUser {
            get {
                return ResourceManager.GetString("LoginNotUmsUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No SuraLink user was found for this e-mail address.
        /// </summary>
        public static string LoginNoSuralinkUser {
            get {
                return ResourceManager.GetString("LoginNoSuralinkUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The SuraLink API key is missing or not valid. Please contact your administrator.
        /// </summary>
        public static string LoginMissingApiKey {
            get {
                return ResourceManager.GetString("LoginMissingApiKey", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SuraLink could not be reached. Please try again.
        /// </summary>
        public static string LoginServerFailed {
            get {
                return ResourceManager.GetString("LoginServerFailed", resourceCulture);
            }
        }
    }
}
