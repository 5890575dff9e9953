using System;
using System.IO;
using System.Security.Cryptography;

namespace SybeTra.License
{
  public class RSAKey
  {
      /// <summary>
      /// Expected fixed bytes following the outer sequence header of a public key; the key is
      /// rejected unless they match exactly.
      /// </summary>
      static byte[] SeqOID = new byte[] { 
			  0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 
			  0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 }; 

		static bool CompareByteArrays(byte[] a, byte[] b) 
		{ 
			if (a.Length != b.Length) 
				return false; 
			int i = 0; 
			foreach (byte c in a) 
			{ 
				if (c != b[i]) 
					return false; 
				i++; 
			} 
			return true; 
		}

        /// <summary>
        /// Parses a PEM public key by hand; on any layout mismatch it returns early with empty
        /// parameters instead of throwing.
        /// </summary>
        public void LoadPublicKey(string publicKey, out RSAParameters rsaParameters)
		{ 
			publicKey = publicKey.Replace("-----BEGIN PUBLIC KEY-----", "");
            publicKey = publicKey.Replace("-----END PUBLIC KEY-----", "");

			byte[] x509key; 
			byte[] seq = new byte[15]; 
			int x509size; 

            // The CR/LF left after removing the markers are ignored by FromBase64String.
            x509key = Convert.FromBase64String(publicKey.ToString());
			x509size = x509key.Length; 

			// ASN.1 structure 
			MemoryStream mem = new MemoryStream(x509key); 
			BinaryReader binr = new BinaryReader(mem); 
			ushort twobytes = 0; 

            rsaParameters = new RSAParameters();
            
			try 
			{ 
				twobytes = binr.ReadUInt16(); 
				// Only the long length forms 0x81 (one byte) and 0x82 (two bytes) are accepted;
				// their length bytes are skipped, not checked.
				if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81) 
					binr.ReadByte(); 
				else if (twobytes == 0x8230) 
					binr.ReadInt16(); 
				else 
					return; 

				seq = binr.ReadBytes(15); 
				if (!CompareByteArrays(seq, SeqOID)) //make sure Sequence for OID is correct 
					return; 

				twobytes = binr.ReadUInt16(); 
				if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81) 
					binr.ReadByte(); 
				else if (twobytes == 0x8203) 
					binr.ReadInt16(); 
				else 
					return; 

				byte bt = binr.ReadByte(); 
				if (bt != 0x00) //expect null byte next 
					return; 

				twobytes = binr.ReadUInt16(); 
				if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81) 
					binr.ReadByte(); 
				else if (twobytes == 0x8230) 
					binr.ReadInt16(); 
				else 
					return; 

				twobytes = binr.ReadUInt16(); 
				byte lowbyte = 0x00; 
				byte highbyte = 0x00; 

				if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81) 
					lowbyte = binr.ReadByte(); // read next bytes which is bytes in modulus 
				else if (twobytes == 0x8202) 
				{ 
					highbyte = binr.ReadByte(); //advance 2 bytes 
					lowbyte = binr.ReadByte(); 
				} 
				else 
					return; 
				// The length is read big endian and rebuilt little endian, e.g. 0x01 0x01 gives
				// 257.
				byte[] modint = {lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order 
				int modsize = BitConverter.ToInt32(modint, 0); 

				// A leading zero only keeps the integer positive; dropping it gives 256 bytes for
				// a 2048-bit key.
				if (binr.PeekChar() == 0x00) //if first byte (highest order) of modulus is zero, don't include it 
				{ 
					binr.ReadByte(); //skip this null byte 
					modsize -= 1;   //reduce modulus buffer size by 1 
				} 

				byte[] modulus = binr.ReadBytes(modsize); //read the modulus bytes 

				if (binr.ReadByte() != 0x02) //expect an Integer for the exponent data 
					return; 
				// A single length byte is assumed, enough for common exponents such as 65537,
				// which takes three bytes.
				int expbytes = (int)binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values) 
				byte[] exponent = binr.ReadBytes(expbytes); 

                rsaParameters.Modulus = modulus;
                rsaParameters.Exponent = exponent;
			} 
			finally 
			{ 
				binr.Close();
			} 
		} 
  }
}
