namespace FTP.Resources.Local {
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
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FTP.Resources.Local.Strings", typeof(Strings).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string account_azureAccessKey {
            get {
                return ResourceManager.GetString("account_azureAccessKey", resourceCulture);
            }
        }
        
        public static string account_defaultLogin {
            get {
                return ResourceManager.GetString("account_defaultLogin", resourceCulture);
            }
        }
        
        public static string account_login {
            get {
                return ResourceManager.GetString("account_login", resourceCulture);
            }
        }
        
        public static string account_password {
            get {
                return ResourceManager.GetString("account_password", resourceCulture);
            }
        }
        
        public static string account_port {
            get {
                return ResourceManager.GetString("account_port", resourceCulture);
            }
        }
        
        public static string account_s3AccessKey {
            get {
                return ResourceManager.GetString("account_s3AccessKey", resourceCulture);
            }
        }
        
        public static string account_s3SecretKey {
            get {
                return ResourceManager.GetString("account_s3SecretKey", resourceCulture);
            }
        }
        
        public static string account_server {
            get {
                return ResourceManager.GetString("account_server", resourceCulture);
            }
        }

        public static string application_alphaExpired {
            get {
                return ResourceManager.GetString("application_alphaExpired", resourceCulture);
            }
        }
        
        public static string application_alphaExpiredInfo {
            get {
                return ResourceManager.GetString("application_alphaExpiredInfo", resourceCulture);
            }
        }

        public static string askPassphrase_eachTime {
            get {
                return ResourceManager.GetString("askPassphrase_eachTime", resourceCulture);
            }
        }
        
        public static string askPassphrase_instruction {
            get {
                return ResourceManager.GetString("askPassphrase_instruction", resourceCulture);
            }
        }
        
        public static string askPassphrase_passphrase {
            get {
                return ResourceManager.GetString("askPassphrase_passphrase", resourceCulture);
            }
        }
        
        public static string askPassphrase_text {
            get {
                return ResourceManager.GetString("askPassphrase_text", resourceCulture);
            }
        }
        
        public static string askPassphrase_title {
            get {
                return ResourceManager.GetString("askPassphrase_title", resourceCulture);
            }
        }
        
        public static string askPassword_site {
            get {
                return ResourceManager.GetString("askPassword_site", resourceCulture);
            }
        }
        
        public static string askPassword_title {
            get {
                return ResourceManager.GetString("askPassword_title", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_close {
            get {
                return ResourceManager.GetString("bookmarksImporter_close", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_defaultBookmarkName {
            get {
                return ResourceManager.GetString("bookmarksImporter_defaultBookmarkName", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_description {
            get {
                return ResourceManager.GetString("bookmarksImporter_description", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_doneProcessing {
            get {
                return ResourceManager.GetString("bookmarksImporter_doneProcessing", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_import {
            get {
                return ResourceManager.GetString("bookmarksImporter_import", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_information {
            get {
                return ResourceManager.GetString("bookmarksImporter_information", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_loading {
            get {
                return ResourceManager.GetString("bookmarksImporter_loading", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_nbBookmarks {
            get {
                return ResourceManager.GetString("bookmarksImporter_nbBookmarks", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_nothingToImport {
            get {
                return ResourceManager.GetString("bookmarksImporter_nothingToImport", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_processing {
            get {
                return ResourceManager.GetString("bookmarksImporter_processing", resourceCulture);
            }
        }
        
        public static string bookmarksImporter_title {
            get {
                return ResourceManager.GetString("bookmarksImporter_title", resourceCulture);
            }
        }
        
        public static string breadcrumb_cantFindPath {
            get {
                return ResourceManager.GetString("breadcrumb_cantFindPath", resourceCulture);
            }
        }
        
        public static string breadcrumb_errorListingFiles {
            get {
                return ResourceManager.GetString("breadcrumb_errorListingFiles", resourceCulture);
            }
        }
        
        public static string breadcrumb_listingFiles {
            get {
                return ResourceManager.GetString("breadcrumb_listingFiles", resourceCulture);
            }
        }
        
        public static string crashReport_closeAndRestartInfo {
            get {
                return ResourceManager.GetString("crashReport_closeAndRestartInfo", resourceCulture);
            }
        }
        
        public static string crashReport_closeAndRestartTitle {
            get {
                return ResourceManager.GetString("crashReport_closeAndRestartTitle", resourceCulture);
            }
        }
        
        public static string crashReport_continueInfo {
            get {
                return ResourceManager.GetString("crashReport_continueInfo", resourceCulture);
            }
        }
        
        public static string crashReport_continueTitle {
            get {
                return ResourceManager.GetString("crashReport_continueTitle", resourceCulture);
            }
        }
        
        public static string crashReport_explication {
            get {
                return ResourceManager.GetString("crashReport_explication", resourceCulture);
            }
        }
        
        public static string crashReport_helpUs {
            get {
                return ResourceManager.GetString("crashReport_helpUs", resourceCulture);
            }
        }
        
        public static string crashReport_information {
            get {
                return ResourceManager.GetString("crashReport_information", resourceCulture);
            }
        }
        
        public static string crashReport_title {
            get {
                return ResourceManager.GetString("crashReport_title", resourceCulture);
            }
        }
        
        public static string download_canceled {
            get {
                return ResourceManager.GetString("download_canceled", resourceCulture);
            }
        }
        
        public static string download_completed {
            get {
                return ResourceManager.GetString("download_completed", resourceCulture);
            }
        }
        
        public static string download_discovering {
            get {
                return ResourceManager.GetString("download_discovering", resourceCulture);
            }
        }
        
        public static string download_downloaded {
            get {
                return ResourceManager.GetString("download_downloaded", resourceCulture);
            }
        }
        
        public static string download_enqueued {
            get {
                return ResourceManager.GetString("download_enqueued", resourceCulture);
            }
        }
        
        public static string download_error {
            get {
                return ResourceManager.GetString("download_error", resourceCulture);
            }
        }
        
        public static string download_paused {
            get {
                return ResourceManager.GetString("download_paused", resourceCulture);
            }
        }
        
        public static string download_pausedNoDetail {
            get {
                return ResourceManager.GetString("download_pausedNoDetail", resourceCulture);
            }
        }
        
        public static string download_transferred {
            get {
                return ResourceManager.GetString("download_transferred", resourceCulture);
            }
        }
        
        public static string download_transferredAndEstimate {
            get {
                return ResourceManager.GetString("download_transferredAndEstimate", resourceCulture);
            }
        }
        
        public static string download_uploaded {
            get {
                return ResourceManager.GetString("download_uploaded", resourceCulture);
            }
        }
        
        public static string downloadManager_avgSpeed {
            get {
                return ResourceManager.GetString("downloadManager_avgSpeed", resourceCulture);
            }
        }
        
        public static string downloadManager_cancel {
            get {
                return ResourceManager.GetString("downloadManager_cancel", resourceCulture);
            }
        }
        
        public static string downloadManager_cancelAll {
            get {
                return ResourceManager.GetString("downloadManager_cancelAll", resourceCulture);
            }
        }
        
        public static string downloadManager_clear {
            get {
                return ResourceManager.GetString("downloadManager_clear", resourceCulture);
            }
        }
        
        public static string downloadManager_clearAllFinished {
            get {
                return ResourceManager.GetString("downloadManager_clearAllFinished", resourceCulture);
            }
        }
        
        public static string downloadManager_downloadCount {
            get {
                return ResourceManager.GetString("downloadManager_downloadCount", resourceCulture);
            }
        }
        
        public static string downloadManager_downloadFinished {
            get {
                return ResourceManager.GetString("downloadManager_downloadFinished", resourceCulture);
            }
        }
        
        public static string downloadManager_downloadsCount {
            get {
                return ResourceManager.GetString("downloadManager_downloadsCount", resourceCulture);
            }
        }
        
        public static string downloadManager_downloadStatus {
            get {
                return ResourceManager.GetString("downloadManager_downloadStatus", resourceCulture);
            }
        }

        public static string downloadManager_downloadStatusEstimate {
            get {
                return ResourceManager.GetString("downloadManager_downloadStatusEstimate", resourceCulture);
            }
        }
        
        public static string downloadManager_noDownload {
            get {
                return ResourceManager.GetString("downloadManager_noDownload", resourceCulture);
            }
        }
        
        public static string downloadManager_openFolder {
            get {
                return ResourceManager.GetString("downloadManager_openFolder", resourceCulture);
            }
        }
        
        public static string downloadManager_openWhenDownloaded {
            get {
                return ResourceManager.GetString("downloadManager_openWhenDownloaded", resourceCulture);
            }
        }
        
        public static string downloadManager_pause {
            get {
                return ResourceManager.GetString("downloadManager_pause", resourceCulture);
            }
        }
        
        public static string downloadManager_reDownload {
            get {
                return ResourceManager.GetString("downloadManager_reDownload", resourceCulture);
            }
        }

        public static string downloadManager_transferAdded {
            get {
                return ResourceManager.GetString("downloadManager_transferAdded", resourceCulture);
            }
        }
        
        public static string downloadManager_transferCompleted {
            get {
                return ResourceManager.GetString("downloadManager_transferCompleted", resourceCulture);
            }
        }
        
        public static string duplicate_dateModified {
            get {
                return ResourceManager.GetString("duplicate_dateModified", resourceCulture);
            }
        }
        
        public static string duplicate_dontMove {
            get {
                return ResourceManager.GetString("duplicate_dontMove", resourceCulture);
            }
        }
        
        public static string duplicate_dontMoveDescription {
            get {
                return ResourceManager.GetString("duplicate_dontMoveDescription", resourceCulture);
            }
        }
        
        public static string duplicate_explication {
            get {
                return ResourceManager.GetString("duplicate_explication", resourceCulture);
            }
        }
        
        public static string duplicate_keepForNext {
            get {
                return ResourceManager.GetString("duplicate_keepForNext", resourceCulture);
            }
        }
        
        public static string duplicate_moveAndReplace {
            get {
                return ResourceManager.GetString("duplicate_moveAndReplace", resourceCulture);
            }
        }
        
        public static string duplicate_moveAndReplaceDescription {
            get {
                return ResourceManager.GetString("duplicate_moveAndReplaceDescription", resourceCulture);
            }
        }
        
        public static string duplicate_moveBoth {
            get {
                return ResourceManager.GetString("duplicate_moveBoth", resourceCulture);
            }
        }
        
        public static string duplicate_moveBothDescription {
            get {
                return ResourceManager.GetString("duplicate_moveBothDescription", resourceCulture);
            }
        }
        
        public static string duplicate_option {
            get {
                return ResourceManager.GetString("duplicate_option", resourceCulture);
            }
        }
        
        public static string duplicate_size {
            get {
                return ResourceManager.GetString("duplicate_size", resourceCulture);
            }
        }
        
        public static string duplicate_skip {
            get {
                return ResourceManager.GetString("duplicate_skip", resourceCulture);
            }
        }
        
        public static string duplicate_title {
            get {
                return ResourceManager.GetString("duplicate_title", resourceCulture);
            }
        }
        
        public static string duplicateFolder_already {
            get {
                return ResourceManager.GetString("duplicateFolder_already", resourceCulture);
            }
        }
        
        public static string duplicateFolder_dateCreated {
            get {
                return ResourceManager.GetString("duplicateFolder_dateCreated", resourceCulture);
            }
        }
        
        public static string duplicateFolder_doThisForAll {
            get {
                return ResourceManager.GetString("duplicateFolder_doThisForAll", resourceCulture);
            }
        }
        
        public static string duplicateFolder_doYouStill {
            get {
                return ResourceManager.GetString("duplicateFolder_doYouStill", resourceCulture);
            }
        }
        
        public static string duplicateFolder_ifAny {
            get {
                return ResourceManager.GetString("duplicateFolder_ifAny", resourceCulture);
            }
        }
        
        public static string duplicateFolder_title {
            get {
                return ResourceManager.GetString("duplicateFolder_title", resourceCulture);
            }
        }
        
        public static string duplicateFolder_withThisOne {
            get {
                return ResourceManager.GetString("duplicateFolder_withThisOne", resourceCulture);
            }
        }
        
        public static string endTrial_10Days {
            get {
                return ResourceManager.GetString("endTrial_10Days", resourceCulture);
            }
        }
        
        public static string endTrial_buy {
            get {
                return ResourceManager.GetString("endTrial_buy", resourceCulture);
            }
        }
        
        public static string endTrial_needLicense {
            get {
                return ResourceManager.GetString("endTrial_needLicense", resourceCulture);
            }
        }
        
        public static string endTrial_register {
            get {
                return ResourceManager.GetString("endTrial_register", resourceCulture);
            }
        }
        
        public static string endTrial_thankYou {
            get {
                return ResourceManager.GetString("endTrial_thankYou", resourceCulture);
            }
        }
        
        public static string fileBrowser_extensionFileType {
            get {
                return ResourceManager.GetString("fileBrowser_extensionFileType", resourceCulture);
            }
        }
        
        public static string fileBrowser_folderIsEmpty {
            get {
                return ResourceManager.GetString("fileBrowser_folderIsEmpty", resourceCulture);
            }
        }
        
        public static string fileBrowser_modificationDate {
            get {
                return ResourceManager.GetString("fileBrowser_modificationDate", resourceCulture);
            }
        }
        
        public static string fileBrowser_name {
            get {
                return ResourceManager.GetString("fileBrowser_name", resourceCulture);
            }
        }
        
        public static string fileBrowser_newBucket {
            get {
                return ResourceManager.GetString("fileBrowser_newBucket", resourceCulture);
            }
        }
        
        public static string fileBrowser_newContainer {
            get {
                return ResourceManager.GetString("fileBrowser_newContainer", resourceCulture);
            }
        }
        
        public static string fileBrowser_newFolder {
            get {
                return ResourceManager.GetString("fileBrowser_newFolder", resourceCulture);
            }
        }
        
        public static string fileBrowser_noFileType {
            get {
                return ResourceManager.GetString("fileBrowser_noFileType", resourceCulture);
            }
        }
        
        public static string fileBrowser_noSearchResults {
            get {
                return ResourceManager.GetString("fileBrowser_noSearchResults", resourceCulture);
            }
        }
        
        public static string fileBrowser_openFileLocation {
            get {
                return ResourceManager.GetString("fileBrowser_openFileLocation", resourceCulture);
            }
        }
        
        public static string fileBrowser_openInExplorer {
            get {
                return ResourceManager.GetString("fileBrowser_openInExplorer", resourceCulture);
            }
        }
        
        public static string fileBrowser_properties {
            get {
                return ResourceManager.GetString("fileBrowser_properties", resourceCulture);
            }
        }
        
        public static string fileBrowser_refresh {
            get {
                return ResourceManager.GetString("fileBrowser_refresh", resourceCulture);
            }
        }
        
        public static string fileBrowser_size {
            get {
                return ResourceManager.GetString("fileBrowser_size", resourceCulture);
            }
        }
        
        public static string fileBrowser_transfer {
            get {
                return ResourceManager.GetString("fileBrowser_transfer", resourceCulture);
            }
        }
        
        public static string fileBrowser_type {
            get {
                return ResourceManager.GetString("fileBrowser_type", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_acceptAndSave {
            get {
                return ResourceManager.GetString("hostKeyVerification_acceptAndSave", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_acceptOnce {
            get {
                return ResourceManager.GetString("hostKeyVerification_acceptOnce", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_algorithm {
            get {
                return ResourceManager.GetString("hostKeyVerification_algorithm", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_bits {
            get {
                return ResourceManager.GetString("hostKeyVerification_bits", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_deny {
            get {
                return ResourceManager.GetString("hostKeyVerification_deny", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_fingerprint {
            get {
                return ResourceManager.GetString("hostKeyVerification_fingerprint", resourceCulture);
            }
        }

        public static string hostKeyVerification_info {
            get {
                return ResourceManager.GetString("hostKeyVerification_info", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_info2 {
            get {
                return ResourceManager.GetString("hostKeyVerification_info2", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_size {
            get {
                return ResourceManager.GetString("hostKeyVerification_size", resourceCulture);
            }
        }

        public static string hostKeyVerification_title {
            get {
                return ResourceManager.GetString("hostKeyVerification_title", resourceCulture);
            }
        }
        
        public static string hostKeyVerification_unknown {
            get {
                return ResourceManager.GetString("hostKeyVerification_unknown", resourceCulture);
            }
        }
        
        public static string jumplist_newTab {
            get {
                return ResourceManager.GetString("jumplist_newTab", resourceCulture);
            }
        }
        
        public static string main_byte {
            get {
                return ResourceManager.GetString("main_byte", resourceCulture);
            }
        }
        
        public static string main_cancel {
            get {
                return ResourceManager.GetString("main_cancel", resourceCulture);
            }
        }
        
        public static string main_connect {
            get {
                return ResourceManager.GetString("main_connect", resourceCulture);
            }
        }
        
        public static string main_copy {
            get {
                return ResourceManager.GetString("main_copy", resourceCulture);
            }
        }
        
        public static string main_cut {
            get {
                return ResourceManager.GetString("main_cut", resourceCulture);
            }
        }
        
        public static string main_delete {
            get {
                return ResourceManager.GetString("main_delete", resourceCulture);
            }
        }
        
        public static string main_disconnect {
            get {
                return ResourceManager.GetString("main_disconnect", resourceCulture);
            }
        }
        
        public static string main_edit {
            get {
                return ResourceManager.GetString("main_edit", resourceCulture);
            }
        }
        
        public static string main_gbyte {
            get {
                return ResourceManager.GetString("main_gbyte", resourceCulture);
            }
        }
        
        public static string main_kbyte {
            get {
                return ResourceManager.GetString("main_kbyte", resourceCulture);
            }
        }
        
        public static string main_mbyte {
            get {
                return ResourceManager.GetString("main_mbyte", resourceCulture);
            }
        }
        
        public static string main_no {
            get {
                return ResourceManager.GetString("main_no", resourceCulture);
            }
        }
        
        public static string main_ok {
            get {
                return ResourceManager.GetString("main_ok", resourceCulture);
            }
        }
        
        public static string main_open {
            get {
                return ResourceManager.GetString("main_open", resourceCulture);
            }
        }
        
        public static string main_openWith {
            get {
                return ResourceManager.GetString("main_openWith", resourceCulture);
            }
        }
        
        public static string main_paste {
            get {
                return ResourceManager.GetString("main_paste", resourceCulture);
            }
        }
        
        public static string main_rename {
            get {
                return ResourceManager.GetString("main_rename", resourceCulture);
            }
        }
        
        public static string main_save {
            get {
                return ResourceManager.GetString("main_save", resourceCulture);
            }
        }
        
        public static string main_yes {
            get {
                return ResourceManager.GetString("main_yes", resourceCulture);
            }
        }
        
        public static string messageBox_accessDeniedText {
            get {
                return ResourceManager.GetString("messageBox_accessDeniedText", resourceCulture);
            }
        }
        
        public static string messageBox_awsNotSignedUpInstruction {
            get {
                return ResourceManager.GetString("messageBox_awsNotSignedUpInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_awsNotSignedUpText {
            get {
                return ResourceManager.GetString("messageBox_awsNotSignedUpText", resourceCulture);
            }
        }
        
        public static string messageBox_bucketNameAlreadyExistsInstruction {
            get {
                return ResourceManager.GetString("messageBox_bucketNameAlreadyExistsInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_bucketNameInvalidInstruction {
            get {
                return ResourceManager.GetString("messageBox_bucketNameInvalidInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_bucketNameInvalidText {
            get {
                return ResourceManager.GetString("messageBox_bucketNameInvalidText", resourceCulture);
            }
        }
        
        public static string messageBox_cannotAuthenticateAnonymousUserInstruction {
            get {
                return ResourceManager.GetString("messageBox_cannotAuthenticateAnonymousUserInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_cannotAuthenticateUserAzureText {
            get {
                return ResourceManager.GetString("messageBox_cannotAuthenticateUserAzureText", resourceCulture);
            }
        }
        
        public static string messageBox_cannotAuthenticateUserInstruction {
            get {
                return ResourceManager.GetString("messageBox_cannotAuthenticateUserInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_cannotAuthenticateUserS3Text {
            get {
                return ResourceManager.GetString("messageBox_cannotAuthenticateUserS3Text", resourceCulture);
            }
        }
        
        public static string messageBox_cannotAuthenticateUserText {
            get {
                return ResourceManager.GetString("messageBox_cannotAuthenticateUserText", resourceCulture);
            }
        }
        
        public static string messageBox_cannotChangePermissions {
            get {
                return ResourceManager.GetString("messageBox_cannotChangePermissions", resourceCulture);
            }
        }
        
        public static string messageBox_cannotChangePermissionsGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotChangePermissionsGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotConnect {
            get {
                return ResourceManager.GetString("messageBox_cannotConnect", resourceCulture);
            }
        }
        
        public static string messageBox_cannotConnectGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotConnectGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotCreateDirectory {
            get {
                return ResourceManager.GetString("messageBox_cannotCreateDirectory", resourceCulture);
            }
        }
        
        public static string messageBox_cannotCreateDirectoryGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotCreateDirectoryGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotCreateFile {
            get {
                return ResourceManager.GetString("messageBox_cannotCreateFile", resourceCulture);
            }
        }
        
        public static string messageBox_cannotCreateFileGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotCreateFileGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotDeleteDirectory {
            get {
                return ResourceManager.GetString("messageBox_cannotDeleteDirectory", resourceCulture);
            }
        }
        
        public static string messageBox_cannotDeleteDirectoryGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotDeleteDirectoryGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotDeleteFile {
            get {
                return ResourceManager.GetString("messageBox_cannotDeleteFile", resourceCulture);
            }
        }
        
        public static string messageBox_cannotDeleteFileGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotDeleteFileGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotList {
            get {
                return ResourceManager.GetString("messageBox_cannotList", resourceCulture);
            }
        }
        
        public static string messageBox_cannotListGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotListGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotMoveDirectory {
            get {
                return ResourceManager.GetString("messageBox_cannotMoveDirectory", resourceCulture);
            }
        }
        
        public static string messageBox_cannotMoveDirectoryGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotMoveDirectoryGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotMoveFile {
            get {
                return ResourceManager.GetString("messageBox_cannotMoveFile", resourceCulture);
            }
        }
        
        public static string messageBox_cannotMoveFileGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotMoveFileGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotMoveFilesGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotMoveFilesGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotOpenFile {
            get {
                return ResourceManager.GetString("messageBox_cannotOpenFile", resourceCulture);
            }
        }
        
        public static string messageBox_cannotRenameDirectory {
            get {
                return ResourceManager.GetString("messageBox_cannotRenameDirectory", resourceCulture);
            }
        }
        
        public static string messageBox_cannotRenameDirectoryGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotRenameDirectoryGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotRenameFile {
            get {
                return ResourceManager.GetString("messageBox_cannotRenameFile", resourceCulture);
            }
        }
        
        public static string messageBox_cannotRenameFileGeneric {
            get {
                return ResourceManager.GetString("messageBox_cannotRenameFileGeneric", resourceCulture);
            }
        }
        
        public static string messageBox_cannotSetupSyncInstruction {
            get {
                return ResourceManager.GetString("messageBox_cannotSetupSyncInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_cannotSetupSyncText {
            get {
                return ResourceManager.GetString("messageBox_cannotSetupSyncText", resourceCulture);
            }
        }
        
        public static string messageBox_closeApplicationInstruction {
            get {
                return ResourceManager.GetString("messageBox_closeApplicationInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_closeApplicationText {
            get {
                return ResourceManager.GetString("messageBox_closeApplicationText", resourceCulture);
            }
        }
        
        public static string messageBox_closeTabInstruction {
            get {
                return ResourceManager.GetString("messageBox_closeTabInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_closeTabText {
            get {
                return ResourceManager.GetString("messageBox_closeTabText", resourceCulture);
            }
        }
        
        public static string messageBox_connectionUnavailableInstruction {
            get {
                return ResourceManager.GetString("messageBox_connectionUnavailableInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_connectionUnavailableText {
            get {
                return ResourceManager.GetString("messageBox_connectionUnavailableText", resourceCulture);
            }
        }
        
        public static string messageBox_containerNameInvalidInstruction {
            get {
                return ResourceManager.GetString("messageBox_containerNameInvalidInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_containerNameInvalidText {
            get {
                return ResourceManager.GetString("messageBox_containerNameInvalidText", resourceCulture);
            }
        }
        
        public static string messageBox_deleteConnectionAzureText {
            get {
                return ResourceManager.GetString("messageBox_deleteConnectionAzureText", resourceCulture);
            }
        }
        
        public static string messageBox_deleteConnectionInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteConnectionInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteConnectionS3Text {
            get {
                return ResourceManager.GetString("messageBox_deleteConnectionS3Text", resourceCulture);
            }
        }
        
        public static string messageBox_deleteConnectionText {
            get {
                return ResourceManager.GetString("messageBox_deleteConnectionText", resourceCulture);
            }
        }
        
        public static string messageBox_deleteConnectionTitle {
            get {
                return ResourceManager.GetString("messageBox_deleteConnectionTitle", resourceCulture);
            }
        }
        
        public static string messageBox_deleteGroupNoSitesInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteGroupNoSitesInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteGroupTitle {
            get {
                return ResourceManager.GetString("messageBox_deleteGroupTitle", resourceCulture);
            }
        }
        
        public static string messageBox_deleteGroupWithSitesInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteGroupWithSitesInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteMultipleInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteMultipleInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteMultipleTitle {
            get {
                return ResourceManager.GetString("messageBox_deleteMultipleTitle", resourceCulture);
            }
        }
        
        public static string messageBox_deleteMultipleTransferInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteMultipleTransferInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteMultipleTransferText {
            get {
                return ResourceManager.GetString("messageBox_deleteMultipleTransferText", resourceCulture);
            }
        }
        
        public static string messageBox_deleteSingleInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteSingleInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteSingleTitle {
            get {
                return ResourceManager.GetString("messageBox_deleteSingleTitle", resourceCulture);
            }
        }
        
        public static string messageBox_deleteSingleTransferInstruction {
            get {
                return ResourceManager.GetString("messageBox_deleteSingleTransferInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_deleteSingleTransferText {
            get {
                return ResourceManager.GetString("messageBox_deleteSingleTransferText", resourceCulture);
            }
        }
        
        public static string messageBox_disconnectWithTransfersInstruction {
            get {
                return ResourceManager.GetString("messageBox_disconnectWithTransfersInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_disconnectWithTransfersText {
            get {
                return ResourceManager.GetString("messageBox_disconnectWithTransfersText", resourceCulture);
            }
        }
        
        public static string messageBox_error {
            get {
                return ResourceManager.GetString("messageBox_error", resourceCulture);
            }
        }
        
        public static string messageBox_errorTitle {
            get {
                return ResourceManager.GetString("messageBox_errorTitle", resourceCulture);
            }
        }
        
        public static string messageBox_fileAlreadyExistsInstruction {
            get {
                return ResourceManager.GetString("messageBox_fileAlreadyExistsInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_fileUnavailableInstruction {
            get {
                return ResourceManager.GetString("messageBox_fileUnavailableInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_fileUnavailableText {
            get {
                return ResourceManager.GetString("messageBox_fileUnavailableText", resourceCulture);
            }
        }
        
        public static string messageBox_genericMessage {
            get {
                return ResourceManager.GetString("messageBox_genericMessage", resourceCulture);
            }
        }
        
        public static string messageBox_invalideFileNameInstruction {
            get {
                return ResourceManager.GetString("messageBox_invalideFileNameInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_invalideFileNameText {
            get {
                return ResourceManager.GetString("messageBox_invalideFileNameText", resourceCulture);
            }
        }
        
        public static string messageBox_languageChangeInstruction {
            get {
                return ResourceManager.GetString("messageBox_languageChangeInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_languageChangeTitle {
            get {
                return ResourceManager.GetString("messageBox_languageChangeTitle", resourceCulture);
            }
        }
        
        public static string messageBox_localNetworkErrorInstruction {
            get {
                return ResourceManager.GetString("messageBox_localNetworkErrorInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_localNetworkErrorText {
            get {
                return ResourceManager.GetString("messageBox_localNetworkErrorText", resourceCulture);
            }
        }
        
        public static string messageBox_openWithInstruction {
            get {
                return ResourceManager.GetString("messageBox_openWithInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_openWithText {
            get {
                return ResourceManager.GetString("messageBox_openWithText", resourceCulture);
            }
        }
        
        public static string messageBox_openWithTitle {
            get {
                return ResourceManager.GetString("messageBox_openWithTitle", resourceCulture);
            }
        }
        
        public static string messageBox_renameFileInstruction {
            get {
                return ResourceManager.GetString("messageBox_renameFileInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_renameFileText {
            get {
                return ResourceManager.GetString("messageBox_renameFileText", resourceCulture);
            }
        }
        
        public static string messageBox_renameFileTitle {
            get {
                return ResourceManager.GetString("messageBox_renameFileTitle", resourceCulture);
            }
        }
        
        public static string messageBox_renameText {
            get {
                return ResourceManager.GetString("messageBox_renameText", resourceCulture);
            }
        }
        
        public static string messageBox_renameTitle {
            get {
                return ResourceManager.GetString("messageBox_renameTitle", resourceCulture);
            }
        }
        
        public static string messageBox_sharedKnownHostsInstruction {
            get {
                return ResourceManager.GetString("messageBox_sharedKnownHostsInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_sharedKnownHostsText {
            get {
                return ResourceManager.GetString("messageBox_sharedKnownHostsText", resourceCulture);
            }
        }
        
        public static string messageBox_sharedSslCertificiatesInstruction {
            get {
                return ResourceManager.GetString("messageBox_sharedSslCertificiatesInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_sharedSslCertificiatesText {
            get {
                return ResourceManager.GetString("messageBox_sharedSslCertificiatesText", resourceCulture);
            }
        }
        
        public static string messageBox_unableToReachAzureInstruction {
            get {
                return ResourceManager.GetString("messageBox_unableToReachAzureInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_unableToReachHostInstruction {
            get {
                return ResourceManager.GetString("messageBox_unableToReachHostInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_unableToReachHostText {
            get {
                return ResourceManager.GetString("messageBox_unableToReachHostText", resourceCulture);
            }
        }
        
        public static string messageBox_unableToReachS3Instruction {
            get {
                return ResourceManager.GetString("messageBox_unableToReachS3Instruction", resourceCulture);
            }
        }
        
        public static string messageBox_wrongParameterHostInstruction {
            get {
                return ResourceManager.GetString("messageBox_wrongParameterHostInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_wrongParameterHostText {
            get {
                return ResourceManager.GetString("messageBox_wrongParameterHostText", resourceCulture);
            }
        }
        
        public static string messageBox_wrongParameterInstruction {
            get {
                return ResourceManager.GetString("messageBox_wrongParameterInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_wrongParameterPortInstruction {
            get {
                return ResourceManager.GetString("messageBox_wrongParameterPortInstruction", resourceCulture);
            }
        }
        
        public static string messageBox_wrongParameterPortText {
            get {
                return ResourceManager.GetString("messageBox_wrongParameterPortText", resourceCulture);
            }
        }
        
        public static string messageBox_wrongParameterText {
            get {
                return ResourceManager.GetString("messageBox_wrongParameterText", resourceCulture);
            }
        }
        
        public static string newSite_addAsFavorites {
            get {
                return ResourceManager.GetString("newSite_addAsFavorites", resourceCulture);
            }
        }
        
        public static string newSite_connect {
            get {
                return ResourceManager.GetString("newSite_connect", resourceCulture);
            }
        }
        
        public static string newSite_newConnection {
            get {
                return ResourceManager.GetString("newSite_newConnection", resourceCulture);
            }
        }
        
        public static string notifications_informations {
            get {
                return ResourceManager.GetString("notifications_informations", resourceCulture);
            }
        }
        
        public static string notifications_transferCompleted {
            get {
                return ResourceManager.GetString("notifications_transferCompleted", resourceCulture);
            }
        }
        
        public static string notifications_transfersCompleted {
            get {
                return ResourceManager.GetString("notifications_transfersCompleted", resourceCulture);
            }
        }
        
        public static string options_aboutInfo {
            get {
                return ResourceManager.GetString("options_aboutInfo", resourceCulture);
            }
        }
        
        public static string options_aboutTitle {
            get {
                return ResourceManager.GetString("options_aboutTitle", resourceCulture);
            }
        }
        
        public static string options_applicationLanguage {
            get {
                return ResourceManager.GetString("options_applicationLanguage", resourceCulture);
            }
        }
        
        public static string options_askWhatToDo {
            get {
                return ResourceManager.GetString("options_askWhatToDo", resourceCulture);
            }
        }
        
        public static string options_authorizationTitle {
            get {
                return ResourceManager.GetString("options_authorizationTitle", resourceCulture);
            }
        }
        
        public static string options_bandwidthThrottling {
            get {
                return ResourceManager.GetString("options_bandwidthThrottling", resourceCulture);
            }
        }
        
        public static string options_bandwidthThrottlingDownload {
            get {
                return ResourceManager.GetString("options_bandwidthThrottlingDownload", resourceCulture);
            }
        }
        
        public static string options_bandwidthThrottlingRate {
            get {
                return ResourceManager.GetString("options_bandwidthThrottlingRate", resourceCulture);
            }
        }
        
        public static string options_bandwidthThrottlingUpload {
            get {
                return ResourceManager.GetString("options_bandwidthThrottlingUpload", resourceCulture);
            }
        }
        
        public static string options_bookmarksBackup {
            get {
                return ResourceManager.GetString("options_bookmarksBackup", resourceCulture);
            }
        }
        
        public static string options_bookmarksConfirm {
            get {
                return ResourceManager.GetString("options_bookmarksConfirm", resourceCulture);
            }
        }
        
        public static string options_bookmarksInfo {
            get {
                return ResourceManager.GetString("options_bookmarksInfo", resourceCulture);
            }
        }
        
        public static string options_bookmarksTitle {
            get {
                return ResourceManager.GetString("options_bookmarksTitle", resourceCulture);
            }
        }
        
        public static string options_checkForUpdate {
            get {
                return ResourceManager.GetString("options_checkForUpdate", resourceCulture);
            }
        }
        
        public static string options_checkForUpdateAuto {
            get {
                return ResourceManager.GetString("options_checkForUpdateAuto", resourceCulture);
            }
        }
        
        public static string options_cloudHeaders {
            get {
                return ResourceManager.GetString("options_cloudHeaders", resourceCulture);
            }
        }
        
        public static string options_cloudHeadersCloud {
            get {
                return ResourceManager.GetString("options_cloudHeadersCloud", resourceCulture);
            }
        }
        
        public static string options_cloudHeadersExtension {
            get {
                return ResourceManager.GetString("options_cloudHeadersExtension", resourceCulture);
            }
        }
        
        public static string options_cloudHeadersInfo {
            get {
                return ResourceManager.GetString("options_cloudHeadersInfo", resourceCulture);
            }
        }
        
        public static string options_cloudHeadersName {
            get {
                return ResourceManager.GetString("options_cloudHeadersName", resourceCulture);
            }
        }
        
        public static string options_cloudHeadersValue {
            get {
                return ResourceManager.GetString("options_cloudHeadersValue", resourceCulture);
            }
        }
        
        public static string options_connectionInfo {
            get {
                return ResourceManager.GetString("options_connectionInfo", resourceCulture);
            }
        }
        
        public static string options_connectionKeepAlive {
            get {
                return ResourceManager.GetString("options_connectionKeepAlive", resourceCulture);
            }
        }
        
        public static string options_connectionKeepAliveInfo {
            get {
                return ResourceManager.GetString("options_connectionKeepAliveInfo", resourceCulture);
            }
        }
        
        public static string options_connectionProxyInfo {
            get {
                return ResourceManager.GetString("options_connectionProxyInfo", resourceCulture);
            }
        }
        
        public static string options_connectionTitle {
            get {
                return ResourceManager.GetString("options_connectionTitle", resourceCulture);
            }
        }
        
        public static string options_defaultBookmarks {
            get {
                return ResourceManager.GetString("options_defaultBookmarks", resourceCulture);
            }
        }
        
        public static string options_deletePermanently {
            get {
                return ResourceManager.GetString("options_deletePermanently", resourceCulture);
            }
        }
        
        public static string options_downloads {
            get {
                return ResourceManager.GetString("options_downloads", resourceCulture);
            }
        }
        
        public static string options_generalInfo {
            get {
                return ResourceManager.GetString("options_generalInfo", resourceCulture);
            }
        }
        
        public static string options_generalTitle {
            get {
                return ResourceManager.GetString("options_generalTitle", resourceCulture);
            }
        }
        
        public static string options_ignore {
            get {
                return ResourceManager.GetString("options_ignore", resourceCulture);
            }
        }
        
        public static string options_importBookmarks {
            get {
                return ResourceManager.GetString("options_importBookmarks", resourceCulture);
            }
        }
        
        public static string options_importBookmarksInfo {
            get {
                return ResourceManager.GetString("options_importBookmarksInfo", resourceCulture);
            }
        }
        
        public static string options_importXBookmarksInfo {
            get {
                return ResourceManager.GetString("options_importXBookmarksInfo", resourceCulture);
            }
        }
        
        public static string options_itemAlreadyExists {
            get {
                return ResourceManager.GetString("options_itemAlreadyExists", resourceCulture);
            }
        }
        
        public static string options_lastCheckForUpdate {
            get {
                return ResourceManager.GetString("options_lastCheckForUpdate", resourceCulture);
            }
        }
        
        public static string options_licenseDayLeft {
            get {
                return ResourceManager.GetString("options_licenseDayLeft", resourceCulture);
            }
        }
        
        public static string options_licenseDaysLeft {
            get {
                return ResourceManager.GetString("options_licenseDaysLeft", resourceCulture);
            }
        }
        
        public static string options_licenseEnterYourKey {
            get {
                return ResourceManager.GetString("options_licenseEnterYourKey", resourceCulture);
            }
        }
        
        public static string options_licenseError {
            get {
                return ResourceManager.GetString("options_licenseError", resourceCulture);
            }
        }
        
        public static string options_licenseErrorBadFormat {
            get {
                return ResourceManager.GetString("options_licenseErrorBadFormat", resourceCulture);
            }
        }
        
        public static string options_licenseErrorBlacklisted {
            get {
                return ResourceManager.GetString("options_licenseErrorBlacklisted", resourceCulture);
            }
        }
        
        public static string options_licenseErrorNotFound {
            get {
                return ResourceManager.GetString("options_licenseErrorNotFound", resourceCulture);
            }
        }
        
        public static string options_licenseErrorTooManyActivation {
            get {
                return ResourceManager.GetString("options_licenseErrorTooManyActivation", resourceCulture);
            }
        }
        
        public static string options_licenseInfo {
            get {
                return ResourceManager.GetString("options_licenseInfo", resourceCulture);
            }
        }
        
        public static string options_licenseNeedInternet {
            get {
                return ResourceManager.GetString("options_licenseNeedInternet", resourceCulture);
            }
        }
        
        public static string options_licenseRegister {
            get {
                return ResourceManager.GetString("options_licenseRegister", resourceCulture);
            }
        }
        
        public static string options_licenseRegistered {
            get {
                return ResourceManager.GetString("options_licenseRegistered", resourceCulture);
            }
        }
        
        public static string options_licenseTitle {
            get {
                return ResourceManager.GetString("options_licenseTitle", resourceCulture);
            }
        }
        
        public static string options_licenseUnregistered {
            get {
                return ResourceManager.GetString("options_licenseUnregistered", resourceCulture);
            }
        }
        
        public static string options_licenseYourKey {
            get {
                return ResourceManager.GetString("options_licenseYourKey", resourceCulture);
            }
        }
        
        public static string options_neverCheckedForUpdate {
            get {
                return ResourceManager.GetString("options_neverCheckedForUpdate", resourceCulture);
            }
        }
        
        public static string options_passiveMode {
            get {
                return ResourceManager.GetString("options_passiveMode", resourceCulture);
            }
        }
        
        public static string options_passiveModeInfo {
            get {
                return ResourceManager.GetString("options_passiveModeInfo", resourceCulture);
            }
        }
        
        public static string options_preferencesTitle {
            get {
                return ResourceManager.GetString("options_preferencesTitle", resourceCulture);
            }
        }
        
        public static string options_proxyPassword {
            get {
                return ResourceManager.GetString("options_proxyPassword", resourceCulture);
            }
        }
        
        public static string options_proxyPort {
            get {
                return ResourceManager.GetString("options_proxyPort", resourceCulture);
            }
        }
        
        public static string options_proxyServer {
            get {
                return ResourceManager.GetString("options_proxyServer", resourceCulture);
            }
        }
        
        public static string options_proxyServerType {
            get {
                return ResourceManager.GetString("options_proxyServerType", resourceCulture);
            }
        }
        
        public static string options_proxyUsername {
            get {
                return ResourceManager.GetString("options_proxyUsername", resourceCulture);
            }
        }
        
        public static string options_rename {
            get {
                return ResourceManager.GetString("options_rename", resourceCulture);
            }
        }
        
        public static string options_replace {
            get {
                return ResourceManager.GetString("options_replace", resourceCulture);
            }
        }
        
        public static string options_reportABug {
            get {
                return ResourceManager.GetString("options_reportABug", resourceCulture);
            }
        }
        
        public static string options_selectSynchronizationService {
            get {
                return ResourceManager.GetString("options_selectSynchronizationService", resourceCulture);
            }
        }
        
        public static string options_sendAnonymousData {
            get {
                return ResourceManager.GetString("options_sendAnonymousData", resourceCulture);
            }
        }
        
        public static string options_setupSyncInPending {
            get {
                return ResourceManager.GetString("options_setupSyncInPending", resourceCulture);
            }
        }
        
        public static string options_setupSyncInProgress {
            get {
                return ResourceManager.GetString("options_setupSyncInProgress", resourceCulture);
            }
        }
        
        public static string options_syncBookmarksInfo {
            get {
                return ResourceManager.GetString("options_syncBookmarksInfo", resourceCulture);
            }
        }
        
        public static string options_transferDoubleClick {
            get {
                return ResourceManager.GetString("options_transferDoubleClick", resourceCulture);
            }
        }
        
        public static string options_transfersInfo {
            get {
                return ResourceManager.GetString("options_transfersInfo", resourceCulture);
            }
        }
        
        public static string options_transfersTitle {
            get {
                return ResourceManager.GetString("options_transfersTitle", resourceCulture);
            }
        }
        
        public static string options_updateInfo {
            get {
                return ResourceManager.GetString("options_updateInfo", resourceCulture);
            }
        }
        
        public static string options_updateTitle {
            get {
                return ResourceManager.GetString("options_updateTitle", resourceCulture);
            }
        }
        
        public static string options_uploads {
            get {
                return ResourceManager.GetString("options_uploads", resourceCulture);
            }
        }
        
        public static string options_version {
            get {
                return ResourceManager.GetString("options_version", resourceCulture);
            }
        }
        
        public static string options_viewHiddenFiles {
            get {
                return ResourceManager.GetString("options_viewHiddenFiles", resourceCulture);
            }
        }
        
        public static string properties_azureBlob {
            get {
                return ResourceManager.GetString("properties_azureBlob", resourceCulture);
            }
        }
        
        public static string properties_azureContainer {
            get {
                return ResourceManager.GetString("properties_azureContainer", resourceCulture);
            }
        }
        
        public static string properties_azureNone {
            get {
                return ResourceManager.GetString("properties_azureNone", resourceCulture);
            }
        }
        
        public static string properties_defaultAll {
            get {
                return ResourceManager.GetString("properties_defaultAll", resourceCulture);
            }
        }
        
        public static string properties_defaultGroup {
            get {
                return ResourceManager.GetString("properties_defaultGroup", resourceCulture);
            }
        }
        
        public static string properties_defaultOwner {
            get {
                return ResourceManager.GetString("properties_defaultOwner", resourceCulture);
            }
        }
        
        public static string properties_execute {
            get {
                return ResourceManager.GetString("properties_execute", resourceCulture);
            }
        }
        
        public static string properties_ftpNoPermissions {
            get {
                return ResourceManager.GetString("properties_ftpNoPermissions", resourceCulture);
            }
        }
        
        public static string properties_general {
            get {
                return ResourceManager.GetString("properties_general", resourceCulture);
            }
        }
        
        public static string properties_group {
            get {
                return ResourceManager.GetString("properties_group", resourceCulture);
            }
        }
        
        public static string properties_location {
            get {
                return ResourceManager.GetString("properties_location", resourceCulture);
            }
        }
        
        public static string properties_mode {
            get {
                return ResourceManager.GetString("properties_mode", resourceCulture);
            }
        }
        
        public static string properties_modified {
            get {
                return ResourceManager.GetString("properties_modified", resourceCulture);
            }
        }
        
        public static string properties_noPermissions {
            get {
                return ResourceManager.GetString("properties_noPermissions", resourceCulture);
            }
        }
        
        public static string properties_owner {
            get {
                return ResourceManager.GetString("properties_owner", resourceCulture);
            }
        }
        
        public static string properties_permissions {
            get {
                return ResourceManager.GetString("properties_permissions", resourceCulture);
            }
        }
        
        public static string properties_read {
            get {
                return ResourceManager.GetString("properties_read", resourceCulture);
            }
        }
        
        public static string properties_s3AuthUsers {
            get {
                return ResourceManager.GetString("properties_s3AuthUsers", resourceCulture);
            }
        }
        
        public static string properties_s3Everyone {
            get {
                return ResourceManager.GetString("properties_s3Everyone", resourceCulture);
            }
        }
        
        public static string properties_s3Owner {
            get {
                return ResourceManager.GetString("properties_s3Owner", resourceCulture);
            }
        }
        
        public static string properties_size {
            get {
                return ResourceManager.GetString("properties_size", resourceCulture);
            }
        }
        
        public static string properties_title {
            get {
                return ResourceManager.GetString("properties_title", resourceCulture);
            }
        }
        
        public static string properties_type {
            get {
                return ResourceManager.GetString("properties_type", resourceCulture);
            }
        }
        
        public static string properties_write {
            get {
                return ResourceManager.GetString("properties_write", resourceCulture);
            }
        }
        
        public static string registerApplication_close {
            get {
                return ResourceManager.GetString("registerApplication_close", resourceCulture);
            }
        }
        
        public static string registerApplication_information {
            get {
                return ResourceManager.GetString("registerApplication_information", resourceCulture);
            }
        }
        
        public static string registerApplication_thankYou {
            get {
                return ResourceManager.GetString("registerApplication_thankYou", resourceCulture);
            }
        }
        
        public static string registerApplication_title {
            get {
                return ResourceManager.GetString("registerApplication_title", resourceCulture);
            }
        }
        
        public static string search_connected {
            get {
                return ResourceManager.GetString("search_connected", resourceCulture);
            }
        }
        
        public static string search_default {
            get {
                return ResourceManager.GetString("search_default", resourceCulture);
            }
        }
        
        public static string setupSynchronize_close {
            get {
                return ResourceManager.GetString("setupSynchronize_close", resourceCulture);
            }
        }
        
        public static string setupSynchronize_information {
            get {
                return ResourceManager.GetString("setupSynchronize_information", resourceCulture);
            }
        }
        
        public static string setupSynchronize_title {
            get {
                return ResourceManager.GetString("setupSynchronize_title", resourceCulture);
            }
        }
        
        public static string site_connect {
            get {
                return ResourceManager.GetString("site_connect", resourceCulture);
            }
        }
        
        public static string siteEditor_askEachTime {
            get {
                return ResourceManager.GetString("siteEditor_askEachTime", resourceCulture);
            }
        }
        
        public static string siteEditor_askPrimaryAccessKeyEachTime {
            get {
                return ResourceManager.GetString("siteEditor_askPrimaryAccessKeyEachTime", resourceCulture);
            }
        }
        
        public static string siteEditor_askSecretKeyEachTime {
            get {
                return ResourceManager.GetString("siteEditor_askSecretKeyEachTime", resourceCulture);
            }
        }
        
        public static string siteEditor_browse {
            get {
                return ResourceManager.GetString("siteEditor_browse", resourceCulture);
            }
        }
        
        public static string siteEditor_invalidPrivateKeyInformation {
            get {
                return ResourceManager.GetString("siteEditor_invalidPrivateKeyInformation", resourceCulture);
            }
        }
        
        public static string siteEditor_invalidPrivateKeyTitle {
            get {
                return ResourceManager.GetString("siteEditor_invalidPrivateKeyTitle", resourceCulture);
            }
        }
        
        public static string siteEditor_justPickAName {
            get {
                return ResourceManager.GetString("siteEditor_justPickAName", resourceCulture);
            }
        }
        
        public static string siteEditor_localPath {
            get {
                return ResourceManager.GetString("siteEditor_localPath", resourceCulture);
            }
        }
        
        public static string siteEditor_options {
            get {
                return ResourceManager.GetString("siteEditor_options", resourceCulture);
            }
        }
        
        public static string siteEditor_path {
            get {
                return ResourceManager.GetString("siteEditor_path", resourceCulture);
            }
        }
        
        public static string siteEditor_security {
            get {
                return ResourceManager.GetString("siteEditor_security", resourceCulture);
            }
        }
        
        public static string siteEditor_securityExplicitSSL {
            get {
                return ResourceManager.GetString("siteEditor_securityExplicitSSL", resourceCulture);
            }
        }
        
        public static string siteEditor_securityImplicitSSL {
            get {
                return ResourceManager.GetString("siteEditor_securityImplicitSSL", resourceCulture);
            }
        }
        
        public static string siteEditor_securityNone {
            get {
                return ResourceManager.GetString("siteEditor_securityNone", resourceCulture);
            }
        }
        
        public static string siteEditor_usePassiveMode {
            get {
                return ResourceManager.GetString("siteEditor_usePassiveMode", resourceCulture);
            }
        }
        
        public static string siteManager_clearHistoryGroup {
            get {
                return ResourceManager.GetString("siteManager_clearHistoryGroup", resourceCulture);
            }
        }
        
        public static string siteManager_createFavorites {
            get {
                return ResourceManager.GetString("siteManager_createFavorites", resourceCulture);
            }
        }
        
        public static string siteManager_emptyGroupText {
            get {
                return ResourceManager.GetString("siteManager_emptyGroupText", resourceCulture);
            }
        }
        
        public static string siteManager_emptyText {
            get {
                return ResourceManager.GetString("siteManager_emptyText", resourceCulture);
            }
        }
        
        public static string siteManager_favorites {
            get {
                return ResourceManager.GetString("siteManager_favorites", resourceCulture);
            }
        }
        
        public static string siteManager_history {
            get {
                return ResourceManager.GetString("siteManager_history", resourceCulture);
            }
        }
        
        public static string siteManager_newDirectory {
            get {
                return ResourceManager.GetString("siteManager_newDirectory", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_acceptAndSave {
            get {
                return ResourceManager.GetString("sslCertificateVerification_acceptAndSave", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_acceptOnce {
            get {
                return ResourceManager.GetString("sslCertificateVerification_acceptOnce", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_deny {
            get {
                return ResourceManager.GetString("sslCertificateVerification_deny", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_info {
            get {
                return ResourceManager.GetString("sslCertificateVerification_info", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_title {
            get {
                return ResourceManager.GetString("sslCertificateVerification_title", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_unknown {
            get {
                return ResourceManager.GetString("sslCertificateVerification_unknown", resourceCulture);
            }
        }
        
        public static string sslCertificateVerification_viewCertificate {
            get {
                return ResourceManager.GetString("sslCertificateVerification_viewCertificate", resourceCulture);
            }
        }
        
        public static string startScreen_automaticUpdates {
            get {
                return ResourceManager.GetString("startScreen_automaticUpdates", resourceCulture);
            }
        }
        
        public static string startScreen_bookmarksSynchronization {
            get {
                return ResourceManager.GetString("startScreen_bookmarksSynchronization", resourceCulture);
            }
        }
        
        public static string startScreen_configureSynchronization {
            get {
                return ResourceManager.GetString("startScreen_configureSynchronization", resourceCulture);
            }
        }
        
        public static string startScreen_importBookmarks {
            get {
                return ResourceManager.GetString("startScreen_importBookmarks", resourceCulture);
            }
        }
        
        public static string startScreen_importXBookmarks {
            get {
                return ResourceManager.GetString("startScreen_importXBookmarks", resourceCulture);
            }
        }
        
        public static string startScreen_importYourBookmarks {
            get {
                return ResourceManager.GetString("startScreen_importYourBookmarks", resourceCulture);
            }
        }
        
        public static string startScreen_newsletter {
            get {
                return ResourceManager.GetString("startScreen_newsletter", resourceCulture);
            }
        }
        
        public static string startScreen_sampleEmail {
            get {
                return ResourceManager.GetString("startScreen_sampleEmail", resourceCulture);
            }
        }
        
        public static string startScreen_startUsingSteed {
            get {
                return ResourceManager.GetString("startScreen_startUsingSteed", resourceCulture);
            }
        }
        
        public static string statusBar_logs {
            get {
                return ResourceManager.GetString("statusBar_logs", resourceCulture);
            }
        }
        
        public static string statusBar_moreInfo {
            get {
                return ResourceManager.GetString("statusBar_moreInfo", resourceCulture);
            }
        }
        
        public static string statusMessage_addingTransfers {
            get {
                return ResourceManager.GetString("statusMessage_addingTransfers", resourceCulture);
            }
        }
        
        public static string statusMessage_bookmarksSynchronizationFailed {
            get {
                return ResourceManager.GetString("statusMessage_bookmarksSynchronizationFailed", resourceCulture);
            }
        }
        
        public static string statusMessage_connectedTo {
            get {
                return ResourceManager.GetString("statusMessage_connectedTo", resourceCulture);
            }
        }
        
        public static string statusMessage_connectedToNoName {
            get {
                return ResourceManager.GetString("statusMessage_connectedToNoName", resourceCulture);
            }
        }
        
        public static string statusMessage_connecting {
            get {
                return ResourceManager.GetString("statusMessage_connecting", resourceCulture);
            }
        }
        
        public static string statusMessage_connectingNoName {
            get {
                return ResourceManager.GetString("statusMessage_connectingNoName", resourceCulture);
            }
        }
        
        public static string statusMessage_deletingItem {
            get {
                return ResourceManager.GetString("statusMessage_deletingItem", resourceCulture);
            }
        }
        
        public static string statusMessage_disconnectedFrom {
            get {
                return ResourceManager.GetString("statusMessage_disconnectedFrom", resourceCulture);
            }
        }
        
        public static string statusMessage_disconnectedFromNoName {
            get {
                return ResourceManager.GetString("statusMessage_disconnectedFromNoName", resourceCulture);
            }
        }
        
        public static string statusMessage_endBookmarksSynchronization {
            get {
                return ResourceManager.GetString("statusMessage_endBookmarksSynchronization", resourceCulture);
            }
        }
        
        public static string statusMessage_listingDirectory {
            get {
                return ResourceManager.GetString("statusMessage_listingDirectory", resourceCulture);
            }
        }
        
        public static string statusMessage_moving {
            get {
                return ResourceManager.GetString("statusMessage_moving", resourceCulture);
            }
        }
        
        public static string statusMessage_renamingItem {
            get {
                return ResourceManager.GetString("statusMessage_renamingItem", resourceCulture);
            }
        }
        
        public static string statusMessage_startBookmarksSynchronization {
            get {
                return ResourceManager.GetString("statusMessage_startBookmarksSynchronization", resourceCulture);
            }
        }
        
        public static string statusMessage_transferringFile {
            get {
                return ResourceManager.GetString("statusMessage_transferringFile", resourceCulture);
            }
        }
        
        public static string statusMessage_transferringFiles {
            get {
                return ResourceManager.GetString("statusMessage_transferringFiles", resourceCulture);
            }
        }
        
        public static string tabs_newTab {
            get {
                return ResourceManager.GetString("tabs_newTab", resourceCulture);
            }
        }
        
        public static string toolTip_addHistory {
            get {
                return ResourceManager.GetString("toolTip_addHistory", resourceCulture);
            }
        }
        
        public static string toolTip_addTab {
            get {
                return ResourceManager.GetString("toolTip_addTab", resourceCulture);
            }
        }
        
        public static string toolTip_back {
            get {
                return ResourceManager.GetString("toolTip_back", resourceCulture);
            }
        }
        
        public static string toolTip_backTo {
            get {
                return ResourceManager.GetString("toolTip_backTo", resourceCulture);
            }
        }
        
        public static string toolTip_changeYourView {
            get {
                return ResourceManager.GetString("toolTip_changeYourView", resourceCulture);
            }
        }
        
        public static string toolTip_closeTab {
            get {
                return ResourceManager.GetString("toolTip_closeTab", resourceCulture);
            }
        }
        
        public static string toolTip_connectTo {
            get {
                return ResourceManager.GetString("toolTip_connectTo", resourceCulture);
            }
        }
        
        public static string toolTip_connectToNoName {
            get {
                return ResourceManager.GetString("toolTip_connectToNoName", resourceCulture);
            }
        }
        
        public static string toolTip_dateCreated {
            get {
                return ResourceManager.GetString("toolTip_dateCreated", resourceCulture);
            }
        }
        
        public static string toolTip_deleteFavorite {
            get {
                return ResourceManager.GetString("toolTip_deleteFavorite", resourceCulture);
            }
        }
        
        public static string toolTip_deleteHistory {
            get {
                return ResourceManager.GetString("toolTip_deleteHistory", resourceCulture);
            }
        }
        
        public static string toolTip_disconnect {
            get {
                return ResourceManager.GetString("toolTip_disconnect", resourceCulture);
            }
        }
        
        public static string toolTip_editFavorite {
            get {
                return ResourceManager.GetString("toolTip_editFavorite", resourceCulture);
            }
        }
        
        public static string toolTip_moreViewOptions {
            get {
                return ResourceManager.GetString("toolTip_moreViewOptions", resourceCulture);
            }
        }
        
        public static string toolTip_options {
            get {
                return ResourceManager.GetString("toolTip_options", resourceCulture);
            }
        }
        
        public static string tooltip_selectPrivateKey {
            get {
                return ResourceManager.GetString("tooltip_selectPrivateKey", resourceCulture);
            }
        }
        
        public static string toolTip_showDownloads {
            get {
                return ResourceManager.GetString("toolTip_showDownloads", resourceCulture);
            }
        }
        
        public static string toolTip_size {
            get {
                return ResourceManager.GetString("toolTip_size", resourceCulture);
            }
        }
        
        public static string toolTip_type {
            get {
                return ResourceManager.GetString("toolTip_type", resourceCulture);
            }
        }
        
        public static string trialBar_buySteedNow {
            get {
                return ResourceManager.GetString("trialBar_buySteedNow", resourceCulture);
            }
        }
        
        public static string trialBar_dayLeft {
            get {
                return ResourceManager.GetString("trialBar_dayLeft", resourceCulture);
            }
        }
        
        public static string trialBar_daysLeft {
            get {
                return ResourceManager.GetString("trialBar_daysLeft", resourceCulture);
            }
        }
        
        public static string viewModeButton_details {
            get {
                return ResourceManager.GetString("viewModeButton_details", resourceCulture);
            }
        }
        
        public static string viewModeButton_extraLarge {
            get {
                return ResourceManager.GetString("viewModeButton_extraLarge", resourceCulture);
            }
        }
        
        public static string viewModeButton_large {
            get {
                return ResourceManager.GetString("viewModeButton_large", resourceCulture);
            }
        }
        
        public static string viewModeButton_medium {
            get {
                return ResourceManager.GetString("viewModeButton_medium", resourceCulture);
            }
        }
        
        public static string viewModeButton_small {
            get {
                return ResourceManager.GetString("viewModeButton_small", resourceCulture);
            }
        }
        
        public static string viewModeButton_tiles {
            get {
                return ResourceManager.GetString("viewModeButton_tiles", resourceCulture);
            }
        }
    }
}
