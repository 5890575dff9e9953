/*
 * Turns exceptions from the connectors and the file system into error task dialogs with localized
 * wording from Strings. The exception overload runs a chain of type tests and passes the matched
 * exception to a private handler. That handler fills the instruction and text fields from
 * resources and from the exception's site, element, parameter name or message. One dialog is then
 * shown from those fields, and an exception that matches no test is rethrown.
 * HandleOpenErrorException fills and shows the fields the same way for shell open failures. The
 * string overload formats and shows its own arguments without reading or writing the fields.
 */
using System;
using System.ComponentModel;
using FTP.Data.Connectors.Exceptions;
using FTP.Resources.Local;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace FTP.Shared
{
    /// <summary>
    /// Maps connector and storage exceptions to an error task dialog. The instruction and text are
    /// kept in fields between calls, so a handler that sets only one of them shows whatever the
    /// other held from an earlier error.
    /// </summary>
    public class ErrorService
    {
        /// <summary>
        /// Starts empty, so if the first error handled is a ConnectorException whose Method has no
        /// branch, its dialog has an empty instruction.
        /// </summary>
        private string _instruction = string.Empty;
        /// <summary>
        /// Each handler either assigns this field or builds it up with +=, so a handler that
        /// appends must reset it first, as the authentication and unreachable-host handlers do.
        /// </summary>
        private string _text = string.Empty;

        /// <summary>
        ///     When a known exception occures, this function allow to show more
        ///     friendly messages to user
        /// </summary>
        /// <param name="instruction"></param>
        /// <param name="text"></param>
        public void UserFriendlyException(string instruction, string text)
        {
            // This overload neither reads nor writes the stored fields, so it cannot pick up or
            // leave behind any instruction or text from the exception overload.
            var dialog = new DialogService();
            // The text goes through the same messageBox_error format the handlers use for
            // exception messages, so callers pass the raw detail and not an already formatted
            // string.
            dialog.ShowTaskDialog(
                instruction,
                Strings.messageBox_errorTitle,
                string.Format(Strings.messageBox_error,
                    text),
                TaskDialogStandardButtons.Ok,
                TaskDialogStandardIcon.Error,
                null,
                null);
        }

        /// <summary>
        /// The checks run from most specific to most general. ConnectorException comes last, so its
        /// subclasses must be tested above it or they would get only the generic wording.
        /// </summary>
        public void UserFriendlyException(Exception ex)
        {
            // Stays true for every recognised type. Only the final else clears it, and it alone
            // decides between showing the dialog and rethrowing.
            var occurred = true;

            // An UnauthorizedAccessException is shown as a file that cannot be reached, with
            // access-denied wording.
            if (ex is UnauthorizedAccessException)
            {
                // UnauthorizedAccessException is a framework type outside the connector hierarchy,
                // so its position in the chain does not affect which connector branch is taken.
                _instruction = Strings.messageBox_fileUnavailableInstruction;
                _text = Strings.messageBox_accessDeniedText;
            }
            else
            {
                // Uses the same file-unavailable instruction as the branch above, but with the
                // file-unavailable text instead of the access-denied text.
                if (ex is PermissionDeniedException)
                {
                    _instruction = Strings.messageBox_fileUnavailableInstruction;
                    _text = Strings.messageBox_fileUnavailableText;
                }
                else
                {
                    if (ex is AuthenticationException)
                    {
                        // The as cast cannot give null here because the is test just above
                        // matched, and the same holds for every cast in this chain.
                        HandleAuthenticationException(ex as AuthenticationException);
                    }
                    else
                    {
                        if (ex is BucketAlreadyExistsException)
                        {
                            HandleBucketAlreadyExistsException(ex as BucketAlreadyExistsException);
                        }
                        else
                        {
                            if (ex is InvalidBucketNameException)
                            {
                                HandleInvalidBucketNameException(ex as InvalidBucketNameException);
                            }
                            else
                            {
                                if (ex is InvalidContainerNameException)
                                {
                                    HandleInvalidContainerNameException(ex as InvalidContainerNameException);
                                }
                                else
                                {
                                    if (ex is InvalidFolderNameException)
                                    {
                                        HandleInvalidFolderNameException(ex as InvalidFolderNameException);
                                    }
                                    else
                                    {
                                        if (ex is FileAlreadyExistsException)
                                        {
                                            HandleFileAlreadyExistsException(ex as FileAlreadyExistsException);
                                        }
                                        else
                                        {
                                            if (ex is NotSignedUpException)
                                            {
                                                HandleNotSignedUpException(ex as NotSignedUpException);
                                            }
                                            else
                                            {
                                                if (ex is NetworkUnavailableException)
                                                {
                                                    HandleNetworkUnavailableException(ex as NetworkUnavailableException);
                                                }
                                                else
                                                {
                                                    if (ex is UnreachableHostException)
                                                    {
                                                        HandleUnreachableHostException(ex as UnreachableHostException);
                                                    }
                                                    else
                                                    {
                                                        if (ex is WrongParameterException)
                                                        {
                                                            HandleWrongParameterException(ex as WrongParameterException);
                                                        }
                                                        else
                                                        {
                                                            // NetworkErrorException is tested just before
                                                            // ConnectorException, so it gets its own
                                                            // local-network wording built from the element's
                                                            // path.
                                                            if (ex is NetworkErrorException)
                                                            {
                                                                HandleNetworkErrorException(ex as NetworkErrorException);
                                                            }
                                                            else
                                                            {
                                                                if (ex is ConnectorException)
                                                                {
                                                                    // Reached by a ConnectorException, or any type
                                                                    // derived from it, that matched none of the more
                                                                    // specific tests above.
                                                                    HandleConnectorException(ex as ConnectorException);
                                                                }
                                                                else
                                                                {
                                                                    // No friendly message exists for this type, so the
                                                                    // exception is passed back to the caller.
                                                                    occurred = false;

                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only a recognised exception shows a dialog. Any other exception is rethrown, and no
            // dialog appears for it.
            if (occurred)
            {
                // Called once, after the whole chain, so handlers only fill the fields and never
                // show a dialog themselves.
                ShowFriendlyMessage();
            }
            else
            {
                // preserve exception callstack
                typeof(Exception).GetMethod("InternalPreserveStackTrace",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(
                        ex, null);
                // Calling InternalPreserveStackTrace first keeps the original stack trace, which
                // "throw ex" would otherwise reset to this method.
                throw ex;
            }
        }

        /// <summary>
        /// Used when the shell cannot open a file. The system message is shown as it stands.
        /// </summary>
        public void HandleOpenErrorException(Win32Exception ex)
        {
            // Both fields are set, so nothing from an earlier error carries into this dialog.
            _instruction = Strings.messageBox_cannotOpenFile;
            // The Win32 message is used as it stands, without the messageBox_error wrapper that
            // connector messages get.
            _text = ex.Message;

            ShowFriendlyMessage();
        }

        /// <summary>
        /// Shows _text exactly as stored. Any messageBox_error formatting has to be applied by the
        /// handler before this runs.
        /// </summary>
        private void ShowFriendlyMessage()
        {
            // A new DialogService is created on each call, so this class holds no dialog state
            // between errors.
            var dialog = new DialogService();
            dialog.ShowTaskDialog(
                _instruction,
                Strings.messageBox_errorTitle,
                _text,
                TaskDialogStandardButtons.Ok,
                TaskDialogStandardIcon.Error,
                null,
                null);
        }

        #region Exception treatments

        /// <summary>
        /// Builds the text first and sets the instruction last. Example: an S3 site with login
        /// "user1" and message "Login failed" gives messageBox_error formatted with "Login failed",
        /// followed by the S3 hint, and an instruction that names user1.
        /// </summary>
        private void HandleAuthenticationException(AuthenticationException ex)
        {
            // When the message is empty, the protocol hint below stands alone.
            _text = string.Empty;
            // The protocol hint is later appended straight after this formatted message, with no
            // separator added here.
            if (!string.IsNullOrEmpty(ex.Message))
            {
                _text = string.Format(Strings.messageBox_error, ex.Message);
            }
            // A site with no login gets the anonymous-user instruction and returns early, without
            // any protocol-specific text.
            if (string.IsNullOrEmpty(ex.Site.Login))
            {
                // On this path _text holds only the formatted message, or stays empty when the
                // exception had none.
                _instruction = Strings.messageBox_cannotAuthenticateAnonymousUserInstruction;
                return;
            }

            // Azure and S3 sites get hints specific to their protocol. Every other protocol gets
            // the generic credentials hint.
            if (ex.Site.Protocol.Equals(Data.Protocol.Azure.Identifier))
            {
                // Azure is tested before S3, and only one of the three hints is ever appended.
                _text += Strings.messageBox_cannotAuthenticateUserAzureText;
            }
            else
            {
                if (ex.Site.Protocol.Equals(Data.Protocol.S3.Identifier))
                {
                    _text += Strings.messageBox_cannotAuthenticateUserS3Text;
                }
                else
                {
                    _text += Strings.messageBox_cannotAuthenticateUserText;

                }
            }
            // Only this path names the login in the instruction. It is reached after exactly one
            // hint has been appended to _text.
            _instruction = string.Format(Strings.messageBox_cannotAuthenticateUserInstruction, ex.Site.Login);
        }

        /// <summary>
        /// Both fields are set here, so no earlier text carries over.
        /// </summary>
        private void HandleBucketAlreadyExistsException(BucketAlreadyExistsException ex)
        {
            _instruction = string.Format(Strings.messageBox_bucketNameAlreadyExistsInstruction, ex.Element.Name);
            // An empty message falls back to the generic message instead of producing an empty
            // messageBox_error line.
            _text = string.IsNullOrEmpty(ex.Message) ? Strings.messageBox_genericMessage : string.Format(Strings.messageBox_error, ex.Message);
        }

        private void HandleInvalidBucketNameException(InvalidBucketNameException ex)
        {
            // The bucket name goes into the instruction, while the text is a fixed explanation
            // that does not use the exception message.
            _instruction = string.Format(Strings.messageBox_bucketNameInvalidInstruction, ex.Element.Name);
            _text = Strings.messageBox_bucketNameInvalidText;
        }

        private void HandleInvalidContainerNameException(InvalidContainerNameException ex)
        {
            // Same pattern as the bucket handler: the container name goes into the instruction,
            // followed by fixed text.
            _instruction = string.Format(Strings.messageBox_containerNameInvalidInstruction, ex.Element.Name);
            _text = Strings.messageBox_containerNameInvalidText;
        }

        private void HandleInvalidFolderNameException(InvalidFolderNameException ex)
        {
            // Reads InvalidName, not Element.Name as the bucket and container handlers do.
            _instruction = string.Format(Strings.messageBox_invalideFileNameInstruction, ex.InvalidName);
            _text = Strings.messageBox_invalideFileNameText;
        }

        private void HandleFileAlreadyExistsException(FileAlreadyExistsException ex)
        {
            // The element's Name fills the instruction, and the text follows the same
            // empty-message fallback as the bucket handler.
            _instruction = string.Format(Strings.messageBox_fileAlreadyExistsInstruction, ex.Element.Name);
            _text = string.IsNullOrEmpty(ex.Message) ? Strings.messageBox_genericMessage : string.Format(Strings.messageBox_error, ex.Message);
        }

        private void HandleNotSignedUpException(NotSignedUpException ex)
        {
            // Both fields are fixed strings, and nothing from the exception reaches the dialog.
            _instruction = Strings.messageBox_awsNotSignedUpInstruction;
            _text = Strings.messageBox_awsNotSignedUpText;
        }

        private void HandleNetworkUnavailableException(NetworkUnavailableException ex)
        {
            // Both fields are fixed strings, so every NetworkUnavailableException produces the
            // same dialog.
            _instruction = Strings.messageBox_connectionUnavailableInstruction;
            _text = Strings.messageBox_connectionUnavailableText;
        }

        private void HandleUnreachableHostException(UnreachableHostException ex)
        {
            // For S3 and Azure the exception message is not shown, so the shared text stands
            // alone.
            _text = string.Empty;
            // Example: an S3 site gives the S3 instruction and a text that is only
            // messageBox_unableToReachHostText. An FTP site with message "timed out" gets the
            // formatted message followed by that same closing text.
            if (ex.Site.Protocol.Equals(Data.Protocol.S3.Identifier))
            {
                _instruction = Strings.messageBox_unableToReachS3Instruction;
            }
            else
            {
                if (ex.Site.Protocol.Equals(Data.Protocol.Azure.Identifier))
                {
                    // As in the S3 branch, the exception message is dropped and _text stays empty
                    // until the shared text is appended.
                    _instruction = Strings.messageBox_unableToReachAzureInstruction;
                }
                else
                {
                    if (!string.IsNullOrEmpty(ex.Message))
                    {
                        // Only the non-cloud branch shows the exception message, and only when it
                        // is not empty.
                        _text = string.Format(Strings.messageBox_error, ex.Message);
                    }
                    // Only this branch puts the site's Url into the instruction. The cloud
                    // instructions are fixed strings.
                    _instruction = string.Format(Strings.messageBox_unableToReachHostInstruction, ex.Site.Url);
                }
            }
            // Every branch appends the same closing text, so it sits outside the branches.
            _text += Strings.messageBox_unableToReachHostText;
        }

        private void HandleWrongParameterException(WrongParameterException ex)
        {
            // The names "port" and "host" are compared case-sensitively. Any other parameter name
            // gets the generic wording.
            if (ex.ParameterName == "port")
            {
                // Both fields come from the port resources, and nothing from the exception is
                // shown.
                _instruction = Strings.messageBox_wrongParameterPortInstruction;
                _text = Strings.messageBox_wrongParameterPortText;
            }
            else
            {
                if (ex.ParameterName == "host")
                {
                    // Both fields come from the host resources, and the exception message is not
                    // used.
                    _instruction = Strings.messageBox_wrongParameterHostInstruction;
                    _text = Strings.messageBox_wrongParameterHostText;
                }
                else
                {
                    // Example: a parameter named "Port" fails the case-sensitive test for "port"
                    // and lands here, where it is shown through the generic instruction with
                    // "Port" filled in.
                    _instruction = string.Format(Strings.messageBox_wrongParameterInstruction, ex.ParameterName);
                    _text = Strings.messageBox_wrongParameterText;
                }
            }
        }

        private void HandleNetworkErrorException(NetworkErrorException ex)
        {
            // Uses the element's FullPath rather than its Name, so the instruction shows the whole
            // path.
            _instruction = string.Format(Strings.messageBox_localNetworkErrorInstruction, ex.Element.FullPath);
            _text = Strings.messageBox_localNetworkErrorText;
        }

        private void HandleConnectorException(ConnectorException ex)
        {
            // A message starting with "Exception of type" is the framework's default text when
            // none was supplied, so the generic message is shown instead.
            if (string.IsNullOrEmpty(ex.Message) || (!string.IsNullOrEmpty(ex.Message) && ex.Message.StartsWith("Exception of type")))
            {
                // Example: an exception created without a message carries the framework's
                // "Exception of type '…' was thrown." text. It matches the prefix, so the user
                // sees the generic message instead.
                _text = Strings.messageBox_genericMessage;
            }
            else
            {
                // Any other non-empty message is wrapped in messageBox_error, as other handlers
                // do.
                _text = string.Format(Strings.messageBox_error, ex.Message);
            }

            // The failed operation chooses the instruction. When the site or element has no usable
            // name, a generic wording is used. A method not listed here leaves the earlier
            // instruction in place.
            if (ex.Method == ExceptionMethod.Connect)
            {
                // The Connect case is the only one keyed on the site and its Url. Every case below
                // is keyed on the element and its Name.
                if (ex.Site == null || (ex.Site != null && string.IsNullOrEmpty(ex.Site.Url)))
                {
                    _instruction = Strings.messageBox_cannotConnectGeneric;
                }
                else
                {
                    // Example: a site with Url "ftp.example.org" gives messageBox_cannotConnect
                    // with that Url filled in.
                    _instruction = string.Format(Strings.messageBox_cannotConnect, ex.Site.Url);
                }
                // Each case returns after setting the instruction, so at most one of these
                // separate if blocks runs for a given Method.
                return;
            }
            if (ex.Method == ExceptionMethod.List)
            {
                // Example: a List failure on an element named "docs" gives messageBox_cannotList
                // with "docs", while a null element or an empty name gives the generic listing
                // instruction.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotListGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotList, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.CreateDirectory)
            {
                // The same null-or-empty-name test picks between the generic and the named wording
                // in each element case that follows.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotCreateDirectoryGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotCreateDirectory, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.CreateFile)
            {
                // CreateFile and CreateDirectory are separate Method values, each with its own
                // pair of resources.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotCreateFileGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotCreateFile, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.DeleteDirectory)
            {
                // Directory and file deletions are told apart only by Method, not by looking at
                // the element.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotDeleteDirectoryGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotDeleteDirectory, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.DeleteFile)
            {
                // File deletion follows the same null-or-empty-name rule with its own pair of
                // resources.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotDeleteFileGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotDeleteFile, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.RenameDirectory)
            {
                // Only the element's Name is shown. The name it was being renamed to does not
                // appear in the dialog.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotRenameDirectoryGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotRenameDirectory, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.RenameFile)
            {
                // Same pattern for files: a named instruction when the element has a name,
                // otherwise the generic one.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotRenameFileGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotRenameFile, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.MoveDirectory)
            {
                // Only the element's Name appears in the dialog, not the path it was being moved
                // to.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotMoveDirectoryGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotMoveDirectory, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.MoveFile)
            {
                // File moves use their own generic and named resources, chosen by the same
                // null-or-empty-name test.
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    _instruction = Strings.messageBox_cannotMoveFileGeneric;
                }
                else
                {
                    _instruction = string.Format(Strings.messageBox_cannotMoveFile, ex.Element.Name);
                }
                return;
            }
            if (ex.Method == ExceptionMethod.SetPermissions)
            {
                if (ex.Element == null || (ex.Element != null && string.IsNullOrEmpty(ex.Element.Name)))
                {
                    // SetPermissions maps to the change-permissions wording, and the requested
                    // permissions are not shown.
                    _instruction = Strings.messageBox_cannotChangePermissionsGeneric;
                }
                else
                {
                    // The element's Name fills the single placeholder, as in the other named
                    // cases.
                    _instruction = string.Format(Strings.messageBox_cannotChangePermissions,
                        ex.Element.Name);
                }
                // This is the last Method case, and the method ends here for every Method value.
                return;
            }
        }

        #endregion
    }
}
