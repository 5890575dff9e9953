/*
 * Holds one requested copy: source connector and element, destination connector and element; tree
 * building may replace the destination element with a resolved one.
 */
namespace FTP.Data {
	public class NewTransferData {
		public Connector SourceConnection { get; set; }
		public Connector DestinationConnection { get; set; }
		public FSElement SourceElement { get; set; }
		public FSElement DestinationElement { get; set; }

		public NewTransferData(Connector sourceConn, FSElement sourceElt, Connector destConn, FSElement destElt) {
			this.SourceConnection = sourceConn;
			this.SourceElement = sourceElt;
			this.DestinationConnection = destConn;
			this.DestinationElement = destElt;
		}
	}
}
