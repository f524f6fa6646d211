/*
 * Provides a table of internal constant strings and an MD4 message digest that plugs into the .NET
 * HashAlgorithm pipeline. DigestAlgorithm.Create asks CryptoConfig for a named algorithm and falls
 * back to a new Md4Digest when that name is not registered. Md4Digest keeps running state between
 * calls. HashCore gathers input into 64-byte blocks and runs MD4Transform on each full block.
 * HashFinal appends the padding and the bit length, writes the 16-byte digest and resets the state
 * through Initialize, so one instance can hash several messages in turn.
 */
using System;
using System.Security.Cryptography;
using aspNetMimeInternal;

namespace aspNetPOP3Internal
{
	/// <summary>
	/// Defines Constants for internal use.
	/// </summary>
	internal class Labels
	{
		internal static readonly string LabelMain = "\x08\x31\x04\x0c\x03\x07\x03\x0b\x05\x0b\x06\x13\x07\x0f\x0f\x07\x07";
		internal static readonly string LabelLong = "\x08\x31\x04\x0c\x03\x07\x03\x0b\x05\x0b\x06\x13\x07\x0f\x0f\x07\x07\x05\x08\x19\x06\x10\x0e\x11\x01\x09\x0c\x03\x18\x04\x0c\x03\x07\x03\x0b\x05\x0b\x06\x13\x07\x0f\x0f\x07\x07\x05\x08\x19\x06\x10\x0e\x11\x01\x09\x0c\x33";
		internal static readonly string x = "\x18\x19\x05\x07\x0e\x19\x05\x08\x15\x16\x11\x10\x05\x08\x08\x0b\x08\x09\x0e\x0a\x0b\x09\x0c\x13\x0d\x18\x0d\x08\x04\x13\x07\x10\x12\x13\x07\x06\x12\x05\x12";
		internal static readonly string LabelE = "\x0b\x08\x0d\x0f\x10\x01\x09\x0f\x0d\x0c\x0e\x12\x06\x10\x12\x0f\x06\x12";
		internal static readonly string LabelF = "\x0b\x0d\x19\x08\x09\x0a\x0d\x10\x12\x13\x11\x12\x09\x07\x0d\x12";
		internal static readonly string LabelG = "\x09\x06\x0d\x10\x09\x0e\x0a\x06\x0c\x05\x13\x12\x11\x10\x06\x07\x12";
		internal static readonly string LabelH = "\x09\x0f\x16\x12\x08\x05\x0f\x0f";
		internal static readonly string LabelI = "\x0a\x0f\x17\x08\x09\x0a\x08\x07\x0f\x08\x0c";
		internal static readonly string LabelJ = "\x08\x05\x09\x0a\x13\x09\x0c\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x09\x0d\x01\x0b\x09\x0c\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x05\x08\x05\x12\x0c\x10\x0b\x08\x08\x09\x0c\x13\x01\x73\x01\x75\x0e\x65\x08\x72\x01\x0d\x12\x13\x07\x08\x09\x0c\x13\x01\x63\x05\x09\x0c\x0a\x08\x08\x09\x0c\x13\x05\x08\x05";
		internal static readonly string LabelK = "\x08\x05\x09\x0a\x13\x09\x0c\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x09\x0d\x01\x0b\x09\x0c\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x09\x0d\x01\x0d\x10\x0d\x06\x13\x0e\x14\x09\x0a\x09\x17\x01\x73\x01\x75\x06\x0a\x15\x13\x0d\x06\x13\x0d\x0a\x13\x0d\x0a\x13\x0d\x06\x13\x0d\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x05\x08\x05\x12\x0c\x10\x0b\x08\x08\x09\x0c\x13\x0d\x10\x0d\x06\x13\x0d\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x09\x0d\x01\x0d\x10\x0d\x06\x13\x0e\x14\x09\x0a\x09\x17\x01\x73\x01\x75\x06\x0a\x15\x13\x0d\x06\x13\x0d\x0a\x13\x0d\x0a\x13\x0d\x06\x13\x0d\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x05\x08\x05\x12\x0c\x10\x0b\x08\x08\x09\x0c\x13\x01\x63\x05\x09\x0c\x0a\x08\x08\x09\x0c\x13\x05\x08\x05";
		internal static readonly string LabelL = "\x08\x05\x09\x0a\x13\x09\x0c\x0a\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x09\x0d\x01\x19\x0f\x18\x0a\x13\x14\x12\x10\x10\x09\x0c\x13\x11\x0f\x13\x0c\x10\x09\x12\x01\x13\x09\x0a\x08\x07\x0b\x0a\x12\x05\x08\x05\x12\x0c\x10\x0b\x08\x08\x09\x0c\x13\x01\x63\x05\x09\x0c\x0a\x08\x08\x09\x0c\x13\x05\x08\x05";
		/// <summary>
		/// Unlike the other labels, this value is built at type initialization by
		/// StringDecoder.Decode rather than stored as a literal.
		/// </summary>
		internal static readonly string LabelM = StringDecoder.Decode("ᒪᓗᒉᓘᓗᓕᓒᓗᓎᒉᓟᓎᓛᓜᓒᓘᓗᒉᓘᓏᒉᓝᓑᓎᒉᓑᓎᓕᓙᒉᓏᓒᓕᓎᒉᓌᓊᓗᒉᓋᓎᒉᓏᓘᓞᓗᓍᒉᓊᓝᒉᓑᓝᓝᓙᒣᒘᒘᓠᓠᓠᒗᓊᓜᓙᒷᓎᓝᒹᒸᒹᒜᒗᓌᓘᓖᒘᓑᓎᓕᓙᒘ");
	}

    /// <summary>
	/// DigestAlgorithm is the base class for the digest algorithms.
	/// </summary>
	internal abstract class DigestAlgorithm : System.Security.Cryptography.HashAlgorithm
	{
		/// <summary>
		/// Constructor for DigestAlgorithm class.
		/// </summary>
		protected DigestAlgorithm()
		{
			// The base class counts the hash size in bits, so 128 here matches the 16-byte _value
			// array that HashFinal fills.
			this.HashSizeValue = 128;
		}

		/// <summary>
		/// Creates the default digest algorithm, MD4.
		/// </summary>
		/// <returns>Returns DigestAlgorithm instance.</returns>
		internal static DigestAlgorithm Create()
		{
			// The name is passed to the overload below, so the result depends on what CryptoConfig
			// maps it to.
			return Create("MD4");
		}

		/// <summary>
		/// <p>Creates specified DigestAlgorithm.</p>
		/// </summary>
		/// <param name="strHashName">Hash algorithm name.</param>
		/// <returns>Returns new DigestAlgorithm instance.</returns>
		internal static DigestAlgorithm Create(string strHashName)
		{
			object H;
			
			// CreateFromName returns null for a name that is not registered, which is the case the
			// next check handles.
			H = System.Security.Cryptography.CryptoConfig.CreateFromName(strHashName);
			// Is Cryptography class registered as crypto provider.
			if(H == null)
			{
				// This is always available.				
				H = new Md4Digest();
			}

			// Whatever CryptoConfig produced is cast to DigestAlgorithm.
			return (DigestAlgorithm)H;
		}
	}

    /// <summary>
	/// MD4 implementation.
	/// </summary>
	internal class Md4Digest : DigestAlgorithm
	{
		/// <summary>
		/// The four 32-bit MD4 chaining words, updated in place by MD4Transform after each 64-byte
		/// block.
		/// </summary>
		private uint[]         _buffer;
		/// <summary>
		/// Holds input bytes that have not yet filled a whole 64-byte block between HashCore calls.
		/// </summary>
		private byte[]         _block;
		/// <summary>
		/// Total message length in bits as a 64-bit value split into two words: index 0 holds the
		/// low word and index 1 the high word.
		/// </summary>
		private uint[]         _count;
		private byte[]         _value;
		/// <summary>
		/// Scratch space for the 16 little-endian words that Decode reads out of each block.
		/// </summary>
		private uint[]         _x;
      
      /// <summary>
      /// Constructor for Md4Digest class.
      /// </summary>
      public Md4Digest() : base()
      {
         _buffer = new uint[4];
         this._count = new uint[2];
         _block = new byte[64];
         _value = new byte[16];
         _x = new uint[16];
         // Sets the initial state so that the new instance can hash data right away.
         this.Initialize();
      }

      /// <summary>
      /// Initializes an MD4.
      /// </summary>
      public override void Initialize()
      {
         this._count[0] = 0;
         this._count[1] = 0;
         // These are the MD4 initial chaining words, and every new message has to start from them.
         this._buffer[0] = 0x67452301;
         this._buffer[1] = 0xefcdab89;
         this._buffer[2] = 0x98badcfe;
         this._buffer[3] = 0x10325476;
         Array.Clear(this._block, 0, 64);
         Array.Clear(this._x, 0, 16);
      }

      /// <summary>
      /// Hashes input to MD4.
      /// </summary>
      /// <param name="array">Input for MD4.</param>
      /// <param name="ibStart">Start hashing from this array index.</param>
      /// <param name="cbSize">Bytes count to hash.</param>
      protected override void HashCore(byte[] array, int ibStart, int cbSize)
      {
         // Converts the stored bit count to bytes and takes it mod 64, giving the number of bytes
         // already waiting in _block.
         int      i = (int)(((this._count[0] >> 3) & 0x3f));
         
         this._count[0] += (uint)(cbSize << 3);

         // A low word that has wrapped ends up smaller than the amount just added. For example,
         // 0xFFFFFFF8 plus 16 wraps to 8, and 8 < 16, so the carry goes into the high word.
         if(this._count[0] < (cbSize << 3))
         {
            this._count[1]++;
         }
         // Adds the part of cbSize * 8 that does not fit in 32 bits to the high word.
         this._count[1] += (uint)(cbSize >> 29);

         // bl is the room left in _block. For example, with 10 bytes buffered and 100 new bytes,
         // bl is 54, so one block is completed and the other 46 bytes stay buffered.
         int      bl = 64 - i, index = 0;

         if(cbSize >= bl)
         {
            System.Buffer.BlockCopy(array, ibStart, this._block, i, bl);
            this.MD4Transform(this._buffer, this._block, 0);
            index = bl;

            // Full 64-byte blocks are hashed straight from the caller's array, without copying
            // them into _block.
            while((index + 63) < cbSize)
            {
               this.MD4Transform(this._buffer, array, ibStart + index);
               index += 64;
            }
            i = 0;
         }
         // The leftover bytes that do not fill a block are stored after any bytes already
         // buffered, for the next call or for HashFinal.
         System.Buffer.BlockCopy(array, ibStart + index, this._block, i, cbSize - index);
      }

      protected override byte[] HashFinal()
      {
         byte[]   bits = new byte[8];
         
         // The bit count is captured before padding because the HashCore calls below keep
         // increasing _count.
         Encode(bits, this._count);

         // Pad out to 56 mod 64.
         uint   s = (uint)((this._count[0] >> 3) & 0x3f);
         // Pads to 56 bytes mod 64 so that the 8-byte length ends a block. For example, 3 buffered
         // bytes give n = 53, and 3 + 53 + 8 = 64; 60 buffered bytes give n = 60, and 60 + 60 + 8
         // = 128. Since s is at most 63, n lies between 1 and 64.
         int    n = (int)(s < 56 ? (56 - s) : (120 - s));      

         // The padding is one 0x80 byte followed by zeros, and the last block then closes with the
         // 8-byte little-endian bit length.
         this.HashCore(this.Padding(n), 0, n);
         this.HashCore(bits, 0, 8);
         // The four chaining words become the 16 output bytes, low byte first.
         Encode(this._value, this._buffer);

         // Resetting here lets the same instance start a new message without a separate Initialize
         // call.
         this.Initialize();
         return this._value;
      }
		
		/// <summary>
		/// Builds the MD4 pad of n bytes: a single 0x80 byte followed by zeros. For n of 0 or less
		/// it returns null.
		/// </summary>
		private byte[] Padding(int n)
		{
			if(n > 0)
			{
				byte[] padding = new byte[checked((uint)n)];
				
				padding[0] = 0x80;

				return padding;
			}
			return null;
		}
		#region MD4 Functions
		/// <summary>
		/// This is a bitwise choice: where a bit of x is set the bit comes from y, otherwise it
		/// comes from z.
		/// </summary>
		private uint F (uint x, uint y, uint z)
		{
			return (x & y)|(~x & z);
		}
		/// <summary>
		/// Each result bit is the majority of the three input bits.
		/// </summary>
		private uint G (uint x, uint y, uint z)
		{
			return (x & z)|(y & z)|(x & y);
		}
		private uint H (uint x, uint y, uint z)
		{
			return x ^ y ^ z;
		}
		/// <summary>
		/// The shifts passed in by MD4Transform run from 3 to 19, so 32 - s is always a valid shift
		/// count.
		/// </summary>
		private uint ROTATE_LEFT(uint word, byte s)
		{
			return (word << s) | (word >> (32-s));
		}
      /// <summary>
      /// The round 1 step adds no constant. GG and HH below add 0x5A827999 and 0x6ED9EBA1. All
      /// additions wrap mod 2^32 in uint arithmetic.
      /// </summary>
      private void FF (ref uint a, uint b, uint c, uint d, uint x, byte s) 
      {
         a = a + (F (b, c, d) + x);
         a = ROTATE_LEFT(a, s);
      }

      private void GG (ref uint a, uint b, uint c, uint d, uint x, byte s) 
      {
         a = a + (G (b, c, d) + x + 0x5A827999);
         a = ROTATE_LEFT (a, s);
      }

      private void HH (ref uint a, uint b, uint c, uint d, uint x, byte s) 
      {
         a = a + (H (b, c, d) + x + 0x6ED9EBA1);
         a = ROTATE_LEFT (a, s);
      }

		// Writes UInt32[] into bytes, low byte first.
		private void Encode(byte[] dest, uint[] input)
		{
			int i = 0;

			// Writes dest.Length / 4 words, so input must hold at least that many. That is 2 words
			// for the 8-byte length and 4 words for the 16-byte digest.
			for(int j = 0; j < dest.Length; j += 4)
			{
				dest[j]     = (byte)(input[i]);
				dest[j + 1] = (byte)(input[i] >> 8);
				dest[j + 2] = (byte)(input[i] >> 16);
				dest[j + 3] = (byte)(input[i] >> 24);
				i++;
			}
		}

		// Reads UInt32[] from bytes, low byte first.
		private void Decode(uint[] dest, byte[] input, int offset)
		{
			int n = 0;
			// Reads dest.Length words, which is 16 for _x, so 64 bytes from offset onward must
			// exist.
			for(int s = offset; n < dest.Length; n ++, s += 4)
			{
				dest[n] =
					(UInt32)(input[s]) |
					(UInt32)(input[s + 1]) << 8 |
					(UInt32)(input[s + 2]) << 16|
					(UInt32)(input[s + 3]) << 24;
			}
		}
      /// <summary>
      /// Runs the three MD4 rounds of 16 steps each on one 64-byte block. Round 1 takes the message
      /// words in order, round 2 takes them by column (0, 4, 8, 12, 1, ...) and round 3 in the
      /// order 0, 8, 4, 12, 2, 10, ...
      /// </summary>
      private void MD4Transform(uint[] state, byte[] block, int offset)
      {
         uint      a = state[0];
         uint      b = state[1];
         uint      c = state[2];
         uint      d = state[3];

         // _x is shared scratch space, and it is overwritten with the current block's words before
         // any step reads them.
         this.Decode(this._x, block, offset);
         /* R 1 */
         this.FF(ref a, b, c, d, this._x[0], 3);
         this.FF(ref d, a, b, c, this._x[1], 7);
         this.FF(ref c, d, a, b, this._x[2], 11);
         this.FF(ref b, c, d, a, this._x[3], 19);

         this.FF(ref a, b, c, d, this._x[4], 3);
         this.FF(ref d, a, b, c, this._x[5], 7);
         this.FF(ref c, d, a, b, this._x[6], 11);
         this.FF(ref b, c, d, a, this._x[7], 19);

         this.FF(ref a, b, c, d, this._x[8], 3);
         this.FF(ref d, a, b, c, this._x[9], 7);
         this.FF(ref c, d, a, b, this._x[10], 11);
         this.FF(ref b, c, d, a, this._x[11], 19);

         this.FF(ref a, b, c, d, this._x[12], 3);
         this.FF(ref d, a, b, c, this._x[13], 7);
         this.FF(ref c, d, a, b, this._x[14], 11);
         this.FF(ref b, c, d, a, this._x[15], 19);
         /* R 2 */
         this.GG(ref a, b, c, d, this._x[0], 3);
         this.GG(ref d, a, b, c, this._x[4], 5);
         this.GG(ref c, d, a, b, this._x[8], 9);
         this.GG(ref b, c, d, a, this._x[12], 13);

         this.GG(ref a, b, c, d, this._x[1], 3);
         this.GG(ref d, a, b, c, this._x[5], 5);
         this.GG(ref c, d, a, b, this._x[9], 9);
         this.GG(ref b, c, d, a, this._x[13], 13);

         this.GG(ref a, b, c, d, this._x[2], 3);
         this.GG(ref d, a, b, c, this._x[6], 5);
         this.GG(ref c, d, a, b, this._x[10], 9);
         this.GG(ref b, c, d, a, this._x[14], 13);

         this.GG(ref a, b, c, d, this._x[3], 3);
         this.GG(ref d, a, b, c, this._x[7], 5);
         this.GG(ref c, d, a, b, this._x[11], 9);
         this.GG(ref b, c, d, a, this._x[15], 13);
         /* R 3 */
         this.HH(ref a, b, c, d, this._x[0], 3);
         this.HH(ref d, a, b, c, this._x[8], 9);
         this.HH(ref c, d, a, b, this._x[4], 11);
         this.HH(ref b, c, d, a, this._x[12], 15);

         this.HH(ref a, b, c, d, this._x[2], 3);
         this.HH(ref d, a, b, c, this._x[10], 9);
         this.HH(ref c, d, a, b, this._x[6], 11);
         this.HH(ref b, c, d, a, this._x[14], 15);

         this.HH(ref a, b, c, d, this._x[1], 3);
         this.HH(ref d, a, b, c, this._x[9], 9);
         this.HH(ref c, d, a, b, this._x[5], 11);
         this.HH(ref b, c, d, a, this._x[13], 15);

         this.HH(ref a, b, c, d, this._x[3], 3);
         this.HH(ref d, a, b, c, this._x[11], 9);
         this.HH(ref c, d, a, b, this._x[7], 11);
         this.HH(ref b, c, d, a, this._x[15], 15);

			// The results are added to the incoming state rather than replacing it, so each block
			// builds on the chaining value left by the previous one.
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;
      }
		#endregion 
	}
}
