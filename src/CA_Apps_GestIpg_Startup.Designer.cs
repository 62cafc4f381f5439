namespace Lordaren.Apps.GestIpg.Startup {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CA_Apps_GestIpg_Startup {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CA_Apps_GestIpg_Startup() {
        }

        /// <summary>
        ///   Retourne l'instance ResourceManager en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lordaren.Apps.GestIpg.Startup.CA_Apps_GestIpg_Startup", typeof(CA_Apps_GestIpg_Startup).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec de l&apos;appel vers le service d&apos;API &lt;{ApiServiceName}&gt;.
        /// </summary>
        internal static string ApiServiceFailed {
            get {
                return ResourceManager.GetString("ApiServiceFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le service d&apos;API est indisponible &lt;{ApiServiceName}&gt; (tentatives : {MaxRetries}).
        /// </summary>
        internal static string ApiServiceNotAvailable {
            get {
                return ResourceManager.GetString("ApiServiceNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec de la configuration de DbSettingsStore.
        /// </summary>
        internal static string InitDbSettingsStoreFailed {
            get {
                return ResourceManager.GetString("InitDbSettingsStoreFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec de la récupération d&apos;un nouveau jeton de démarrage pour l&apos;application &lt;{appCode}&gt;.
        /// </summary>
        internal static string InitUpdateTokenFailed {
            get {
                return ResourceManager.GetString("InitUpdateTokenFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;utilisateur lié au jeton d&apos;authentification est déclaré sans ID : {CurrentUser}.
        /// </summary>
        internal static string InitUserMissingId {
            get {
                return ResourceManager.GetString("InitUserMissingId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à L&apos;utilisateur n&apos;est pas authentifié : {CurrentUser}.
        /// </summary>
        internal static string InitUserNotLoggedIn {
            get {
                return ResourceManager.GetString("InitUserNotLoggedIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Échec de la récupération des permissions de l&apos;utilisateur &lt;{userId}&gt; pour l&apos;application &lt;{appCode}&gt;.
        /// </summary>
        internal static string InitUserPermissionsFailed {
            get {
                return ResourceManager.GetString("InitUserPermissionsFailed", resourceCulture);
            }
        }
    }
}
