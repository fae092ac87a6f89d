namespace DL4Rhino {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DLStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DLStrings() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DL4Rhino.DLStrings", typeof(DLStrings).Assembly);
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
        ///   Recherche une chaîne localisée semblable à Synchronisation.
        /// </summary>
        internal static string DLSynchronize {
            get {
                return ResourceManager.GetString("DLSynchronize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options.
        /// </summary>
        internal static string DLOptions {
            get {
                return ResourceManager.GetString("DLOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} a capturé une exception {1}..
        /// </summary>
        internal static string DLCaughtException {
            get {
                return ResourceManager.GetString("DLCaughtException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Temps d&apos;exécution de {0} : {1}s.
        /// </summary>
        internal static string DLExecutedFor {
            get {
                return ResourceManager.GetString("DLExecutedFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sans titre.
        /// </summary>
        internal static string DLUntitled {
            get {
                return ResourceManager.GetString("DLUntitled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une version plus récente de Direct Link est disponible..
        /// </summary>
        internal static string DLNewerVersion {
            get {
                return ResourceManager.GetString("DLNewerVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Direct Link.
        /// </summary>
        internal static string DLDirectLink {
            get {
                return ResourceManager.GetString("DLDirectLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation échouée..
        /// </summary>
        internal static string DLSynchronizationFailed {
            get {
                return ResourceManager.GetString("DLSynchronizationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les données de synchronisation ont déjà été envoyées. Voulez-vous les conserver ? (Recommandé)..
        /// </summary>
        internal static string DLPreserveSyncData {
            get {
                return ResourceManager.GetString("DLPreserveSyncData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ne plus afficher ce message..
        /// </summary>
        internal static string DLDontShowAnymore {
            get {
                return ResourceManager.GetString("DLDontShowAnymore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Préférences.
        /// </summary>
        internal static string DLRhinoSettings {
            get {
                return ResourceManager.GetString("DLRhinoSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à DirectLink - Options.
        /// </summary>
        internal static string DLRhinoOptionDialogTitle {
            get {
                return ResourceManager.GetString("DLRhinoOptionDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fusion par matériau.
        /// </summary>
        internal static string DLRhinoOptionsMerge {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMerge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de fusion.
        /// </summary>
        internal static string DLRhinoOptionsNoMerge {
            get {
                return ResourceManager.GetString("DLRhinoOptionsNoMerge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fusion par type d&apos;objet.
        /// </summary>
        internal static string DLRhinoOptionsMergeByType {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMergeByType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fusion par calque.
        /// </summary>
        internal static string DLRhinoOptionsMergeByLayer {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMergeByLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fusion par calque et matériau.
        /// </summary>
        internal static string DLRhinoOptionsMergeByLayerAndMaterial {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMergeByLayerAndMaterial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fusion par matériau.
        /// </summary>
        internal static string DLRhinoOptionsMergeByMaterial {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMergeByMaterial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer les données BIM.
        /// </summary>
        internal static string DLRhinoOptionsSendBIMData {
            get {
                return ResourceManager.GetString("DLRhinoOptionsSendBIMData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contextuel.
        /// </summary>
        internal static string DLRhinoOptionsContent {
            get {
                return ResourceManager.GetString("DLRhinoOptionsContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Matériaux de substitution.
        /// </summary>
        internal static string DLRhinoOptionsSubstituteMaterials {
            get {
                return ResourceManager.GetString("DLRhinoOptionsSubstituteMaterials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Objets de substitution.
        /// </summary>
        internal static string DLRhinoOptionsSubstituteObjects {
            get {
                return ResourceManager.GetString("DLRhinoOptionsSubstituteObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Substitutions.
        /// </summary>
        internal static string DLRhinoOptionsSubstitutions {
            get {
                return ResourceManager.GetString("DLRhinoOptionsSubstitutions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Exclure les objets d&apos;une taille inférieure à.
        /// </summary>
        internal static string DLRhinoOptionsExcludeObjectSmallerThan {
            get {
                return ResourceManager.GetString("DLRhinoOptionsExcludeObjectSmallerThan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Optimiser la géométrie.
        /// </summary>
        internal static string DLRhinoOptionsOptimizeGeometry {
            get {
                return ResourceManager.GetString("DLRhinoOptionsOptimizeGeometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maillage.
        /// </summary>
        internal static string DLRhinoOptionsMeshing {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMeshing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Par défaut.
        /// </summary>
        internal static string DLRhinoOptionsDefault {
            get {
                return ResourceManager.GetString("DLRhinoOptionsDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Basse.
        /// </summary>
        internal static string DLRhinoOptionsLow {
            get {
                return ResourceManager.GetString("DLRhinoOptionsLow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Moyenne.
        /// </summary>
        internal static string DLRhinoOptionsMedium {
            get {
                return ResourceManager.GetString("DLRhinoOptionsMedium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Haute.
        /// </summary>
        internal static string DLRhinoOptionsHigh {
            get {
                return ResourceManager.GetString("DLRhinoOptionsHigh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Très haute.
        /// </summary>
        internal static string DLRhinoOptionsUltra {
            get {
                return ResourceManager.GetString("DLRhinoOptionsUltra", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utiliser les paramètres de maillage d&apos;objet personnalisé.
        /// </summary>
        internal static string DLRhinoOptionsUseObjectCustomMeshing {
            get {
                return ResourceManager.GetString("DLRhinoOptionsUseObjectCustomMeshing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Optimisation.
        /// </summary>
        internal static string DLRhinoOptimization {
            get {
                return ResourceManager.GetString("DLRhinoOptimization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Corriger UV pour le maillage de plan.
        /// </summary>
        internal static string DLRhinoOptionsFixUV {
            get {
                return ResourceManager.GetString("DLRhinoOptionsFixUV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copier les couches visibles sur les deux faces.
        /// </summary>
        internal static string DLRhinoOptionsDoubleFace {
            get {
                return ResourceManager.GetString("DLRhinoOptionsDoubleFace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conversion en NURBS.
        /// </summary>
        internal static string DLRhinoOptionsNurbsConversion {
            get {
                return ResourceManager.GetString("DLRhinoOptionsNurbsConversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Port COM.
        /// </summary>
        internal static string DLRhinoOptionsComPort {
            get {
                return ResourceManager.GetString("DLRhinoOptionsComPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connexion.
        /// </summary>
        internal static string DLRhinoOptionsConnection {
            get {
                return ResourceManager.GetString("DLRhinoOptionsConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeurs courantes.
        /// </summary>
        internal static string DLRhinoOptionsDefaults {
            get {
                return ResourceManager.GetString("DLRhinoOptionsDefaults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Définir comme option par défaut.
        /// </summary>
        internal static string DLRhinoOptionsSaveAsDefault {
            get {
                return ResourceManager.GetString("DLRhinoOptionsSaveAsDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rétablir les options d&apos;usine.
        /// </summary>
        internal static string DLRhinoOptionsResetToFactory {
            get {
                return ResourceManager.GetString("DLRhinoOptionsResetToFactory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &amp;Valider.
        /// </summary>
        internal static string DLRhinoOk {
            get {
                return ResourceManager.GetString("DLRhinoOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à A&amp;nnuler.
        /// </summary>
        internal static string DLRhinoCancel {
            get {
                return ResourceManager.GetString("DLRhinoCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à UE4 Direct Link - Progression..
        /// </summary>
        internal static string DLRhinoProgressionDialogTitle {
            get {
                return ResourceManager.GetString("DLRhinoProgressionDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Initialisation de la synchronisation...
        /// </summary>
        internal static string DLRhinoPhaseInitializeSync {
            get {
                return ResourceManager.GetString("DLRhinoPhaseInitializeSync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Enregistrement des modifications...
        /// </summary>
        internal static string DLRhinoPhaseCollectChanges {
            get {
                return ResourceManager.GetString("DLRhinoPhaseCollectChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoi de la géométrie...
        /// </summary>
        internal static string DLRhinoPhaseSendingGeometry {
            get {
                return ResourceManager.GetString("DLRhinoPhaseSendingGeometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maillage de l&apos;objet...
        /// </summary>
        internal static string DLRhinoSubPhaseMeshingObject {
            get {
                return ResourceManager.GetString("DLRhinoSubPhaseMeshingObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conversion de l&apos;objet...
        /// </summary>
        internal static string DLRhinoSubPhaseConvertingObject {
            get {
                return ResourceManager.GetString("DLRhinoSubPhaseConvertingObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Direct Link.
        /// </summary>
        internal static string DLNativeMenuTitle {
            get {
                return ResourceManager.GetString("DLNativeMenuTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation.
        /// </summary>
        internal static string DLNativeMenuSynchronize {
            get {
                return ResourceManager.GetString("DLNativeMenuSynchronize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options....
        /// </summary>
        internal static string DLNativeMenuOptions {
            get {
                return ResourceManager.GetString("DLNativeMenuOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Aide en ligne....
        /// </summary>
        internal static string DLNativeMenuHelp {
            get {
                return ResourceManager.GetString("DLNativeMenuHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer la caméra....
        /// </summary>
        internal static string DLNativeMenuSendCamera {
            get {
                return ResourceManager.GetString("DLNativeMenuSendCamera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à À propos de Direct Link pour Rhino....
        /// </summary>
        internal static string DLNativeMenuAbout {
            get {
                return ResourceManager.GetString("DLNativeMenuAbout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dumper l&apos;arborescence de la scène....
        /// </summary>
        internal static string DLNativeDumpSceneNodes {
            get {
                return ResourceManager.GetString("DLNativeDumpSceneNodes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dumper les matériaux.
        /// </summary>
        internal static string DLNativeDumpSceneMaterials {
            get {
                return ResourceManager.GetString("DLNativeDumpSceneMaterials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecter.
        /// </summary>
        internal static string DLNativeConnect {
            get {
                return ResourceManager.GetString("DLNativeConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélectionner.
        /// </summary>
        internal static string DLNativeSelect {
            get {
                return ResourceManager.GetString("DLNativeSelect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Convertir.
        /// </summary>
        internal static string DLNativeConvert {
            get {
                return ResourceManager.GetString("DLNativeConvert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Envoyer.
        /// </summary>
        internal static string DLNativeSend {
            get {
                return ResourceManager.GetString("DLNativeSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Créer maillage.
        /// </summary>
        internal static string DLNativeCreateGeometry {
            get {
                return ResourceManager.GetString("DLNativeCreateGeometry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Problème, signalez un bug....
        /// </summary>
        internal static string DLProblemBug {
            get {
                return ResourceManager.GetString("DLProblemBug", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Annulation demandée par l&apos;utilisateur....
        /// </summary>
        internal static string DLProblemUserCancel {
            get {
                return ResourceManager.GetString("DLProblemUserCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Il est impossible d&apos;envoyer vers l&apos;application associée, vérifiez qu&apos;elle est installée et démarrée..
        /// </summary>
        internal static string DLProblemAppNotInstalled {
            get {
                return ResourceManager.GetString("DLProblemAppNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation de scène plus ancienne que l&apos;actuelle..
        /// </summary>
        internal static string DLProblemAppSyncDataOlder {
            get {
                return ResourceManager.GetString("DLProblemAppSyncDataOlder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation de scène plus récente que l&apos;actuelle..
        /// </summary>
        internal static string DLProblemAppSyncDataNewer {
            get {
                return ResourceManager.GetString("DLProblemAppSyncDataNewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une autre synchro est en cours, attendez la fin d&apos;éxecution de la commande précédente avant de tenter de renvoyer..
        /// </summary>
        internal static string DLProblemAppNotReady {
            get {
                return ResourceManager.GetString("DLProblemAppNotReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mauvais numéro de port COM..
        /// </summary>
        internal static string DLProblemPortError {
            get {
                return ResourceManager.GetString("DLProblemPortError", resourceCulture);
            }
        }
    }
}
