/*
 * Static helpers that run a whole stream through BZip2 one byte at a time. Decompress reads a
 * BZip2InputStream wrapped around the source and writes plain bytes to the target. Compress writes
 * plain bytes into a BZip2OutputStream wrapped around the target. Decompress disposes the output
 * stream and the BZip2InputStream, and Compress disposes the input stream and the
 * BZip2OutputStream, so callers must not reuse those streams afterwards.
 */
using System;
using System.IO;

using System.Runtime.CompilerServices;
namespace ICSharpCode.SharpZipLib.BZip2
{
	/// <summary>
	/// An example class to demonstrate compression and decompression of BZip2 streams.
	/// </summary>
	public sealed class BZip2
	{
		/// <summary>
		/// Decompress the <paramref name="inStream">input</paramref> writing 
		/// uncompressed data to the <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream containing data to decompress.</param>
		/// <param name="outStream">The output stream to receive the decompressed data.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Decompress(Stream inStream, Stream outStream)
		{
			// Both null checks run before any stream is read or disposed, so a null argument
			// leaves the other stream untouched and open.
			if ( inStream == null ) {
				throw new ArgumentNullException(c.UWFeKZ1pHUIgrbC4DC.q8tOrrTfr(14088));
			}

			if ( outStream == null ) {
				throw new ArgumentNullException(c.UWFeKZ1pHUIgrbC4DC.q8tOrrTfr(14108));
			}
			
			// The inner BZip2InputStream is disposed first, when its block ends. The outer using
			// then disposes outStream, even if decompression throws.
			using ( outStream ) {
				using ( BZip2InputStream bzipInput = new BZip2InputStream(inStream) )
				{
					int nextByte = bzipInput.ReadByte();
					// ReadByte returns -1 only at the end of the data and otherwise a value from 0
					// to 255, so the cast to byte loses nothing.
					while (nextByte != -1) {
						outStream.WriteByte( (byte) nextByte );
						nextByte = bzipInput.ReadByte();
					}
				}
			}
		}
		
		/// <summary>
		/// Compress the <paramref name="inStream">input stream</paramref> sending 
		/// result data to <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream to compress.</param>
		/// <param name="outStream">The output stream to receive the compressed data.</param>
		/// <param name="blockSize">The block size to use.</param>
		/// <remarks>Valid block sizes are in range 1..9, with 1 giving the lowest 
		/// compression and 9 the highest.</remarks>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Compress(Stream inStream, Stream outStream, int blockSize)
		{
			if ( inStream == null ) {
				throw new ArgumentNullException(c.UWFeKZ1pHUIgrbC4DC.q8tOrrTfr(14130));
			}

			if ( outStream == null ) {
				throw new ArgumentNullException(c.UWFeKZ1pHUIgrbC4DC.q8tOrrTfr(14150));
			}

			// Here the caller's input stream is the one disposed. The BZip2OutputStream is
			// disposed before it, as the inner block ends.
			using ( inStream ) {
				using ( BZip2OutputStream bzipOutput = new BZip2OutputStream(outStream, blockSize) )
				{
					int nextByte = inStream.ReadByte();
					while (nextByte != -1) {
						bzipOutput.WriteByte( ( byte ) nextByte );
						nextByte = inStream.ReadByte();
					}
				}
			}
		}

		/// <summary>
		/// The private constructor means the class, which has only static methods, cannot be
		/// instantiated.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private BZip2()
		{
		}
	}
}
