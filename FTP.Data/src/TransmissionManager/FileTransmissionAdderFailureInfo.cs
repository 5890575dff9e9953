/*
 * Carries the error message and the full request list when building the transfer trees fails.
 */
#region Using directives

using System;
using System.Collections.Generic;
using FTP.Data;

#endregion
namespace FTP.Data.TransmissionManager{
	public class FileTransmissionAdderFailureInfo {
		public String ErrorMessage { get; set; }
		public List<NewTransferData> TransferList { get; set; }
	}
}
