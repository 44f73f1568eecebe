/*
 * A DeflaterOutputStream subclass that wraps deflate output in the GZIP container of RFC 1952. The
 * 10-byte header is written by whichever comes first, the first Write or Finish. Every Write
 * passes the uncompressed bytes to a CRC-32 before the deflater sees them. Finish completes the
 * deflate data and appends an 8-byte footer holding the CRC and the input length. Close calls
 * Finish and then closes the underlying stream if this stream owns it.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ICSharpCode.SharpZipLib.GZip
{
    /// <summary>
    /// This filter stream is used to compress a stream into a "GZIP" stream. 
    /// The "GZIP" format is described in RFC 1952.
    /// </summary>
    /// <example> This sample shows how to gzip a file
    /// <code>
    /// using System;
    /// using System.IO;
    /// 
    /// using ICSharpCode.SharpZipLib.Core;
    /// using ICSharpCode.SharpZipLib.GZip;
    /// 
    /// class MainClass
    /// {
    ///		public static void Main(string[] args)
    ///		{
    ///			using (Stream s = new GZipOutputStream(File.Create(args[0] + ".gz"))) {
    ///				byte[] writeData = new byte[4096];
    ///				Stream readStream = File.OpenRead(args[0]);
    ///				
    ///				StreamUtils.Copy(readStream, s, writeData);
    ///			}
    ///		}
    /// }	
    /// </code>
    /// </example>
    public partial class GZipOutputStream : ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream
    {
        #region Constructors
        /// <summary>
        /// Creates a GzipOutputStream with the default buffer size
        /// </summary>
        /// <param name="baseOutputStream">
		/// The stream to read data (to be compressed) from
		/// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GZipOutputStream(Stream baseOutputStream) :
            this(baseOutputStream, 4096)
        {
        }

        /// <summary>
        /// Creates a GzipOutputStream with the given buffer size, deflating with no zlib wrapper
        /// </summary>
        /// <param name="baseOutputStream">The stream to write the gzip data to</param>
        /// <param name="size">Size of the buffer to use</param>
        public GZipOutputStream(Stream baseOutputStream, int size) :
            base(baseOutputStream, new Deflater(Deflater.DEFAULT_COMPRESSION, true), size)
        {
        }
        #endregion

        /// <summary>
        /// Sets the active compression level (1-9).  The new level will be activated
        /// immediately.
        /// </summary>
        /// <param name="level">The compression level to set.</param>
        /// <exception cref="ArgumentOutOfRangeException">
		/// Level specified is not supported.
		/// </exception>
        /// <see cref="ICSharpCode.SharpZipLib.Zip.Compression.Deflater"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLevel(int level)
        {
            // Only the lower bound, Deflater.BEST_SPEED, is checked here, and any upper limit is
            // left to deflater_.SetLevel.
            if (level < Deflater.BEST_SPEED)
            {
                throw new ArgumentOutOfRangeException("level");
            }

            deflater_.SetLevel(level);
        }

        /// <summary>
        /// Get the current compression level.
        /// </summary>
        /// <returns>The current compression level.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetLevel()
		{
			return deflater_.GetLevel();
		}

        #region Stream overrides
        /// <summary>
        /// Write given buffer to output updating crc
        /// </summary>
        /// <param name="buffer">Buffer to write</param>
        /// <param name="offset">Offset of first byte in buffer</param>
        /// <param name="count">Number of bytes to write</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(byte[] buffer, int offset, int count)
        {
            // The header must come before the first compressed byte on the base stream, so it is
            // written before the data reaches the base class.
            if ( !headerWritten_ )
            {
                WriteHeader();
            }
            // The CRC covers the uncompressed input, as the GZIP footer requires, and is updated
            // before base.Write receives the same bytes.
            crc.Update(new ArraySegment<byte>(buffer, offset, count));
            base.Write(buffer, offset, count);
        }

        /// <summary>
        /// Writes remaining compressed output data to the output stream 
        /// and closes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Close()
        {
            // The finally block closes the base stream when IsStreamOwner is set, even if Finish
            // throws. Otherwise the caller keeps the base stream and must close it.
            try {
                Finish();
            } finally {
				if ( IsStreamOwner ) {
					 baseOutputStream_.Close();
				}
            }
        }

        /// <summary>
        /// Finish compression and write any footer information required to stream
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Finish()
        {
            // Close calls Finish again after an explicit Finish; the footer is written only once.
            if ( footerWritten_ )
            {
                return;
            }
            footerWritten_ = true;
            // Writing the header here covers a stream that never had a Write call, so an empty
            // input still gets a header before its footer.
            if ( !headerWritten_ )
            {
                WriteHeader();
            }

            // base.Finish runs first so the last deflate output comes before the footer on the
            // base stream.
            base.Finish();
            // TotalIn counts the uncompressed bytes given to the deflater and fills the footer's
            // size field.
            int totalin = (int)deflater_.TotalIn;
            // Masking with 0xffffffff and casting to int keeps the 32 CRC bits. The unchecked
            // block below lets the shifts and byte casts drop higher bits without overflow checks.
            int crcValue = ( int )( crc.Value & 0xffffffff );

            byte[] gzipFooter;
            unchecked {
                // Both fields are stored least significant byte first, so a CRC of 0x12345678 is
                // written as 78 56 34 12, followed by the four size bytes.
                gzipFooter = new byte[] {
                                            (byte) crcValue, (byte) (crcValue >> 8),
                                            (byte) (crcValue >> 16), (byte) (crcValue >> 24),
                                            (byte) totalin, (byte) (totalin >> 8),
                                            (byte) (totalin >> 16), (byte) (totalin >> 24)
                                        };
            }

            baseOutputStream_.Write(gzipFooter, 0, gzipFooter.Length);
        }
        #endregion

        #region Support Routines
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteHeader()
        {
            // The flag is set before anything is written, and Write and Finish test it too, so the
            // header is written at most once.
            if ( !headerWritten_ )
            {
                headerWritten_ = true;
                // The magic value is written high byte first, 0x1f and then 0x8b, which is the
                // byte order GZIP readers expect.
                const short GZIP_MAGIC = 0x1f8b;

                // Write the header to the output -- pretty dumb, but it works
                int now = unchecked(( int )(( DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks ) / 10000000L ));
                byte[] gzipHeader = {
                                    (byte) (GZIP_MAGIC >> 8), // Magic number (short)
                                    (byte) (GZIP_MAGIC & 0xff), // Magic number (short)
                                    Deflater.DEFLATED, // Compression method (CM)
                                    0, // Flags (FLG)
                                    0, // Modification time MTIME (int)
                                    0, // Modification time MTIME (int)
                                    0, // Modification time MTIME (int)
                                    0, // Modification time MTIME (int)
                                    0, // Extra flags (XFLG)
                                    255 // Operating system (OS)
                                };
				
                // MTIME holds whole seconds since the Unix epoch, derived from DateTime ticks at
                // 10,000,000 per second. It is truncated to 32 bits and stored least significant
                // byte first in bytes 4 to 7.
                gzipHeader[4] = (byte)now;
                gzipHeader[5] = (byte)(now >> 8);
                gzipHeader[6] = (byte)(now >> 16);
                gzipHeader[7] = (byte)(now >> 24);
			
                baseOutputStream_.Write(gzipHeader, 0, gzipHeader.Length);
            }
        }
        #endregion

        #region Instance Fields

        /// <summary>
        /// CRC-32 value for uncompressed data
        /// </summary>
        protected ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

        /// <summary>
        /// Shared by Write, Finish and WriteHeader and never reset, so a stream writes only one
        /// header in its lifetime.
        /// </summary>
        private bool headerWritten_ = false;

        /// <summary>
        /// Set by the first Finish, so a stream writes only one footer.
        /// </summary>
        private bool footerWritten_ = false;
        #endregion
    }
}
