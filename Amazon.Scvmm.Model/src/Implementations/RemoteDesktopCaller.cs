/*
 * Opens a Remote Desktop session to a given address by starting the system's mstsc.exe with the
 * address and the /admin switch. The address is trimmed and checked first. If the process cannot
 * be started, the failure is logged as fatal, posted to the notification repository as an error
 * and rethrown as an Ec2AddInException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;

namespace Amazon.Scvmm.Model.Implementations
{
    public class RemoteDesktopCaller : IRemoteDesktopCaller
    {
        private Tools.Utilities.Logging.ILogger _log;
        private INotificationRepository _notificationRepository;

        public RemoteDesktopCaller(Tools.Utilities.Logging.ILogger log, INotificationRepository notificationRepository)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (notificationRepository == null)
            {
                throw new ArgumentNullException("notificationRepository");
            }

            _log = log;
            _notificationRepository = notificationRepository;
        }

        /// <summary>
        /// Always throws, so a catch block that calls it never falls through. The log entry and the
        /// notification are written before the throw, so both record the failure whatever the
        /// caller does with the exception.
        /// </summary>
        private void LogFatalAndThrow(string message, Exception e)
        {
            _log.Fatal(message, e);
            _notificationRepository.AddNotification(new ErrorNotification(ErrorMessages.RemoteDesktopCaller_CallRemoteDesktop_Title, message, DateTimeOffset.Now, e));
            throw new Ec2AddInException(message, e);
        }

        /// <inheritdoc/>
        public void CallRemoteDesktop(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
            {
                // A whitespace-only address also ends up here and is reported as an
                // ArgumentNullException, not an ArgumentException.
                throw new ArgumentNullException("ip");
            }

            ip = ip.Trim();
            if (ip.Any(c => char.IsWhiteSpace(c) || c == '"'))
            {
                throw new ArgumentException("The address contains invalid characters.", "ip");
            }

            using (Process p = new Process())
            {
                string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string mstscPath = Path.Combine(systemDir, "mstsc.exe");
                p.StartInfo.FileName = mstscPath;
                p.StartInfo.Arguments = string.Format("/v {0} /admin", ip);
                try
                {
                    p.Start();
                }
                catch (ObjectDisposedException e)
                {
                    LogFatalAndThrow(ErrorMessages.RemoteDesktopCaller_CallRemoteDesktop_ObjectDisposed, e);
                }
                catch (InvalidOperationException e)
                {
                    LogFatalAndThrow(ErrorMessages.RemoteDesktopCaller_CallRemoteDesktop_InvalidOperation, e);
                }
                catch (Win32Exception e)
                {
                    LogFatalAndThrow(ErrorMessages.RemoteDesktopCaller_CallRemoteDesktop_Win32, e);
                }             
            }
        }
    }
}
