/*
 * Lists computers and their shares on the Windows network, and connects to UNC paths, through
 * native Win32 networking calls. ListNetworkComputer enumerates servers and wraps each one as an
 * FSComputer with a "\\name" path. ListSharesOnNetworkComputer passes such a computer to
 * EnumerateShares, which returns FSShare objects rooted at that computer's path. Both enumerations
 * read fixed-size records from a buffer allocated by the native call and release it with
 * NetApiBufferFree. NetAddConnection reports success as a bool and keeps the raw result code in
 * LastError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Permissions;
using FTP.Data.Connectors.Exceptions;

namespace FTP.Data
{
    public class Shares
    {
        // Track whether Dispose has been called.
        private bool disposed = false;

        /// <summary>
        /// Only NetAddConnection sets this field; it holds the native return code or, after an
        /// exception, the last Win32 error.
        /// </summary>
        private int iLastError = 0;

        public IEnumerable<FSComputer> ListNetworkComputer()
        {
            List<FSComputer> list = new List<FSComputer>();
            long lpBuffer = 0;
            int entriesread = 0;
            int totalentries = 0;
            IntPtr resume_handle = IntPtr.Zero;
            // This is the record stride used to step through the native buffer.
            int lMachineInfoSize = Marshal.SizeOf(typeof(NativeMethods.SERVER_INFO_100));
            try
            {
                // Level 100 asks for name and platform records for all server types, and -1 as the
                // preferred length lets the API allocate enough room for the whole list.
                int ret = NativeMethods.NetServerEnum(null, 100, out lpBuffer, -1, out entriesread, out totalentries, NativeMethods.ServerTypes.All, null, resume_handle);
                if (ret == (int)0)
                {
                    for (int i = 0; i < totalentries; i++)
                    {
                        // Record i sits at lpBuffer + i * record size; if the size were 16 bytes,
                        // the third record (i = 2) would start 32 bytes in.
                        NativeMethods.SERVER_INFO_100 svrInfo = (NativeMethods.SERVER_INFO_100)Marshal.PtrToStructure(new IntPtr(lpBuffer + (i * lMachineInfoSize)), typeof(NativeMethods.SERVER_INFO_100));

                        FSComputer computer = new FSComputer(svrInfo.sv100_name, @"\\" + svrInfo.sv100_name);
                        computer.ServerPlatform = svrInfo.sv100_platform_id;
                        list.Add(computer);
                    }        
                }

            }
            catch (Exception)
            {
                // Any failure during enumeration or marshalling yields null rather than a partial
                // list, so callers must check for null as well as for an empty list.
                return null;
            }
            finally
            {
                NativeMethods.NetApiBufferFree(lpBuffer);
            }
            return list;
        }
        public IEnumerable<FSShare> ListSharesOnNetworkComputer(FSComputer computer)
        {
            // An empty or null name yields null rather than an empty list, and a null computer
            // throws when Name is read.
            if(String.IsNullOrEmpty(computer.Name))
                return null;
            return EnumerateShares(computer);
        }
        IEnumerable<FSShare> EnumerateShares(FSComputer computer)
        {

            List<FSShare> list = new List<FSShare>();
            // The level decides which record structure is read from the buffer and how far the
            // offset moves per record.
            int level = 2;
            int entriesread = 0;
            int totalentries = 0;
            int resume_handle = 0;
            long lpBuffer = 0;
            try
            {
                // Result codes 5 and 53, the Win32 access-denied and bad-network-path codes,
                // become PermissionDeniedException and NetworkErrorException; any other non-zero
                // code becomes a ConnectorException.
                int ret = NativeMethods.NetShareEnum(computer.Name, level, out lpBuffer, -1, out entriesread, out totalentries, ref resume_handle);
                if (ret == 5)
                    throw new PermissionDeniedException("Permission enied", computer);
                if (ret == 53)
                    throw new NetworkErrorException(computer);

                if (ret == (int)0)
                {
                    if (entriesread > 0)
                    {
                        Type type = level == 2 ? typeof(NativeMethods.SHARE_INFO_2) : typeof(NativeMethods.SHARE_INFO_1);
                        long offset = lpBuffer;
                        long lSize=Marshal.SizeOf(type);
                        // Only entriesread records are walked, with the offset advancing by one
                        // record size each time.
                        for (int i = 0; i < entriesread; i++)
                        {
                            IntPtr current = new IntPtr(offset);
                            if (level == 1)
                            {
                                NativeMethods.SHARE_INFO_1 svrInfo = (NativeMethods.SHARE_INFO_1)Marshal.PtrToStructure(current, type);
                                FSShare share = new FSShare(svrInfo.NetName, computer.FullPath + @"\" + svrInfo.NetName);
                                share.ShareType = svrInfo.ShareType;
                                list.Add(share);
                            }
                            else
                            {
                                NativeMethods.SHARE_INFO_2 svrInfo = (NativeMethods.SHARE_INFO_2)Marshal.PtrToStructure(current, type);
                                // The share path appends the share name to the computer path, so
                                // "\\srv" and "docs" give "\\srv\docs".
                                FSShare share = new FSShare(svrInfo.NetName, computer.FullPath + @"\" + svrInfo.NetName);
                                share.ShareType = svrInfo.ShareType;
                                list.Add(share);
                            }
                            offset += lSize;
                        }
                    }
                }
                else
                    throw new FTP.Data.Connectors.Exceptions.ConnectorException();
                return list;
            }
            finally
            {
                // The buffer is freed both on return and when an exception is thrown, but only if
                // the call allocated one.
                if (lpBuffer != 0)
                    NativeMethods.NetApiBufferFree(lpBuffer);
            }
        }

        public int LastError
        {
            get
            {
                return iLastError;
            }
        }

        public void Dispose()
        {
            // This only sets the flag; no native buffer is held between calls, because each method
            // frees its own.
            disposed = true;

            // Take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        public bool NetAddConnection(string UNCPath)
        {
            try
            {
                int intRet;
                // The resource has no local name, so the UNC path is connected without mapping a
                // drive letter.
                NativeMethods.NetResource objNetResource = new NativeMethods.NetResource();
                objNetResource.ResourceType = NativeMethods.ResourceType.Any;
                objNetResource.LocalName = null;
                objNetResource.RemoteName = UNCPath;
                objNetResource.Provider = null;
                
                // A null password and user name make the call use the current user's credentials,
                // and CONNECT_INTERACTIVE lets the system prompt the user, with the process main
                // window as owner.
                intRet = NativeMethods.WNetAddConnection3(Process.GetCurrentProcess().MainWindowHandle, objNetResource, null, null, NativeMethods.ResourceConnection.CONNECT_INTERACTIVE);
                iLastError = intRet;
                return (intRet == 0);
            }
            catch
            {
                // If the interop call throws, failure is reported and the last Win32 error is
                // stored in place of a return code.
                iLastError = Marshal.GetLastWin32Error();
                return false;
            }
        }
    }

    
}
