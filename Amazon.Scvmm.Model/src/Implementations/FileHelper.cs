using System;
using System.IO;
using System.Text;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Provides exception handling for IO operations
    /// </summary>
    public class FileHelper : IFileHelper
    {
        #region Private Fields
        /// <summary>Object to log messages to</summary>
        private ILogger _log;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="FileHelper"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <exception cref="System.ArgumentNullException">log</exception>
        public FileHelper(ILogger log)
        {
            // The logger is required because every read failure is logged before it is rethrown.
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            _log = log;
        }
        #endregion

        #region IFileHelper Members
        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        /// <exception cref="Amazon.Scvmm.Tools.Utilities.Exceptions.Ec2AddInException">
        /// Some error had occured during reading the file
        /// </exception>
        public string ReadFile(string path, Encoding encoding)
        {
            // Each handled failure is logged and rethrown as Ec2AddInException, so callers catch
            // one exception type with a readable message.
            try
            {
                // The encoding argument is used to decode the text; without one the default
                // detection applies.
                return encoding == null ? File.ReadAllText(path) : File.ReadAllText(path, encoding);
            }
            catch (PathTooLongException tloEx)
            {
                LogErrorAndThrow(string.Format("File path is too long '{0}'", path), tloEx);
            }
            catch (DirectoryNotFoundException dnfEx)
            {
                LogErrorAndThrow(string.Format("Path to file '{0}' is unavailable", path), dnfEx);
            }
            catch (IOException ioEx)
            {
                LogErrorAndThrow(string.Format("Could not access file '{0}' due to IO error", path), ioEx);
            }
            catch (UnauthorizedAccessException uaEx)
            {
                LogErrorAndThrow(string.Format("User does not have permissions to access file '{0}' ", path), uaEx);
            }
            catch (NotSupportedException nsEx)
            {
                LogErrorAndThrow(string.Format("Invalid path for file '{0}'", path), nsEx);
            }
            catch (System.Security.SecurityException secEx)
            {
                LogErrorAndThrow(string.Format("User does not have permissions to access file '{0}' ", path), secEx);
            }

            // The compiler cannot see that LogErrorAndThrow always throws, so this return is
            // needed for the method to compile.
            return null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Helper method to log the occurred exceptions and throw exceptions with friendly messages for the caller
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="e">The exception.</param>
        /// <exception cref="Amazon.Scvmm.Tools.Utilities.Exceptions.Ec2AddInException"></exception>
        private void LogErrorAndThrow(string message, Exception e)
        {
            // The error is logged before the throw so the original exception is recorded even if
            // the caller swallows the wrapped one.
            _log.Error(message, e);
            throw new Ec2AddInException(message, e);
        }
        #endregion
    }
}
