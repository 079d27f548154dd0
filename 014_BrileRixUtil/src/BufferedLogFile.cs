using System;
using System.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;

namespace BrileRix.Util
{
    #region package brilerix.framework.util

    /// <summary>
    /// Buffer-based file that appends writes and can read at any position
    /// within the file.
    /// </summary>
    /// <seealso cref="JRandomAccessFile"/>
    public class BufferedLogFile: JOutputStream
    {
        /// <summary>
        /// Default size of the write buffer and also the chunk size SegmentInputStream reads with.
        /// With the default, a write of 10000 bytes reaches disk as two 4096-byte flushes and
        /// leaves 1808 bytes buffered.
        /// </summary>
        private const int BUFFER_SIZE = 4096;

        // Whether writing is allowed
        private bool ReadOnly;

        // The buffer
        private byte[] Buffer;

        // The random access file used to read/write from disk.
        private JRandomAccessFile Fp;

        // The amount of data actually in the buffer (i.e. it's
        // capacity). Data in the buffer is from 0..BufOffset-1
        private int BufOffset;

        // Serializes all reads and writes.
        private object Lock = new object();

        // Indicates that this file is being appended to some
        // other file. This file forwards the flush on to that
        // file when the buffer is filled.
        private BufferedLogFile Master;

        /// <summary>
        /// Constructs a new buffered file with the specified filename and
        /// access mode.
        /// Data is buffered in a default buffer of 4096 bytes.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="access">Same as RandomAccessFile</param>
        public BufferedLogFile(String filename, String access)
            : this(filename, access, BUFFER_SIZE, null)
        {
        }

        /// <summary>
        /// Constructs a new buffered file with the specified filename and
        /// access mode.
        /// Data is buffered in a default buffer of BufferSize bytes.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="access">Same as RandomAccessFile</param>
        public BufferedLogFile(String filename, String access, BufferedLogFile master)
            : this(filename, access, BUFFER_SIZE, master)
        {
        }

        /// <summary>
        /// Constructs a new buffered file with the specified filename
        /// and access mode. Data is buffered in an internal buffer of the
        /// specified size. </summary>
        /// <exception cref="FileNotFoundException">File could not be opened.</exception>
        /// <exception cref="IOException">Unable to create/write the file.</exception>
        /// <param name="filename"> Name of the file. </param>
        /// <param name="access"> Same as RandomAccessFile </param>
        /// <param name="bufferSize"> The size of the internal buffer used for reads and writes. </param>
        public BufferedLogFile(String filename, String access, int bufferSize, BufferedLogFile master)
        {
            // The file is opened before anything else, so a failed open throws before any buffer
            // is allocated.
            this.Fp = new JRandomAccessFile(filename, access);
            // Only the exact mode "r" counts as read-only. Any other mode string gets a write
            // buffer.
            ReadOnly = access.Equals("r");
            // A read-only file never allocates Buffer and BufOffset stays 0, so reads past the
            // disk length copy nothing from memory.
            if (!ReadOnly)
            {
                Buffer = new byte[bufferSize];
                BufOffset = 0;
            }
            // When a master is set, every flush of this file first flushes the master's buffer.
            this.Master = master;
        }

        // from the specification of java.io.stream
        /// <summary>
        /// Closes the stream and releases any resources associated with it.
        /// The underlying file is closed in the case of file streams.
        /// A closed stream cannot perform output operations and cannot be
        /// reopened.
        /// </summary>
        public override void Close()
        {
            lock(Lock)
            {
                // Closing twice is allowed. The second call finds Fp null and returns.
                if (Fp == null)
                {
                    return;
                }

                // sync the file before closing it.
                try
                {
                    // Buffered bytes must reach the file before it is closed, or they are dropped
                    // together with Buffer.
                    if (!ReadOnly)
                    {
                        Flush();
                    }
                }
                finally
                {
                    // The nested finally blocks close the file and clear the fields even when the
                    // flush throws. The flush exception still propagates.
                    try
                    {
                        Fp.Close();
                    }
                    finally
                    {
                        // Nulling Fp makes every later CheckOpen throw. Nulling Buffer also makes
                        // ReadBytes stop copying buffered data.
                        Buffer = null;
                        Fp = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the number of bytes from the FileStream at the given offset
        /// into the given  buffer at the given start position.
        ///
        /// This attempts to read all of the requested data, but doesn't
        /// guarantee it unless the start
        /// location is past the end of the file (i.e. you will get at least
        /// length bytes if the start is past the end of the file).
        /// </summary>
        /// <param name="offset">The start position the file pointer is moved to </param>
        /// <param name="buf"> The destination of the data read </param>
        /// <param name="bufStart"> The start position in the destination buf </param>
        /// <param name="length"> The maximum number of bytes that should be
        ///                    read. </param>
        /// <returns> The number of bytes that were actually read. If start was past
        ///         the end of the file, 0 will be returned.</returns>
        public virtual int Read(long offset, byte[] buf, int bufStart, int length)
        {
            // Reading does not check the open state or the access mode. It reads the disk portion
            // and then the unflushed buffer.
            return ReadBytes(offset, buf, bufStart, length);
        }

        /// <summary>
        /// Writes the specified byte to this file. The write starts at
        /// the current file pointer.
        /// </summary>
        /// <param name="b"> The <code>byte</code> to be written. </param>
        public override void Write(int b)
        {
            lock(Lock)
            {
                CheckOpen(true);

                // The buffer is flushed lazily, only when a new byte needs room, so a full buffer
                // can sit unflushed until the next write.
                if (BufOffset >= Buffer.Length)
                {
                    FlushBuffer(); // Buffer is full
                }
                // Only the low 8 bits of b are stored.
                Buffer[BufOffset++] = unchecked ((byte)b);
            }
        }

        /// <summary>
        /// Writes all the bytes in the array to this file. The write starts at
        /// the current file pointer.
        /// </summary>
        /// <param name="arr"> The array containing bytes to write. </param>
        public override void Write(byte[] arr)
        {
            Write(arr, 0, arr.Length);
        }

        /// <summary>
        /// Writes up to <code>count</code> bytes of data from the given
        /// byte array to this file from location
        /// <code>offset</code> to <code>offset + count -1</code>,
        /// inclusive. The write starts at the current file pointer.
        /// </summary>
        /// <param name="arr"> The array containing bytes to write. </param>
        /// <param name="offset"> The start position in the source buffer. </param>
        /// <param name="count"> The number of bytes to write. </param>
        public override void Write(byte[] arr, int offset, int count)
        {
            lock (Lock)
            {
                CheckOpen(true);

                // Each pass copies at most the free space left in the buffer. An empty or negative
                // count writes nothing.
                int remainingBytes = count;
                int curDataOffset = offset;
                while (remainingBytes > 0)
                {
                    int bufAvail = Math.Min(remainingBytes, Buffer.Length - BufOffset);
                    // put data in the buffer
                    JSystem.Arraycopy(arr, curDataOffset, Buffer, BufOffset, bufAvail);

                    // This check runs before BufOffset is advanced for the chunk just copied, so
                    // it only fires when the buffer was already full on entry to the pass.
                    if (BufOffset >= Buffer.Length)
                    {
                        FlushBuffer(); // Buffer is full
                    }

                    remainingBytes -= bufAvail;
                    curDataOffset += bufAvail;
                    BufOffset += bufAvail;
                }
            }
        }

        /// <summary>
        /// Flushes this output stream and forces any buffered output
        /// bytes to be written out.
        /// </summary>
        public override void Flush()
        {
            lock (Lock)
            {
                CheckOpen(true);
                FlushBuffer();
            }
        }

        /// <summary>
        /// Writes all buffered data and forces the data to be physically
        /// saved on the underlying storage device.
        /// This is not the same
        /// as flush(), which simply writes the buffer to the OS.</summary>
        /// <exception cref="SyncFailedException">
        /// If the buffers cannot be flushed, or if the system cannot
        /// guarantee that all the buffers have been synchronized with
        /// physical media. </exception>
        /// <exception cref="IOException">
        /// If the file is closed or a write error occurs. </exception>
        public virtual void Sync()
        {
            lock (Lock)
            {
                CheckOpen(true);
                FlushBuffer();
                // Flushing only hands the bytes to the file. The descriptor sync then asks the
                // device to persist them.
                Fp.GetFD().Sync();
            }
        }


        /// <summary>
        /// Pass checkWriteable as false to test only that the file is open.
        /// </summary>
        private void CheckOpen(bool checkWriteable)
        {
            if (Fp == null)
            {
                throw new IOException("The stream is not open.");
            }
            else if (checkWriteable && ReadOnly)
            {
                throw new IOException("Writing to the stream is not allowed.");
            }
        }

        /// <summary>
        /// Returns the offset from the beginning of the file, in bytes,
        /// at which the next read or write occurs.
        /// </summary>
        public virtual long GetFilePointer()
        {
            lock (Lock)
            {
                // Disk position plus the buffered byte count. This is the logical end where the
                // next append lands, assuming the file pointer sits at the end of what was
                // written.
                return Fp.GetFilePointer() + BufOffset;
            }
        }

        /// <summary>
        /// Returns the length of this file. This is the number of bytes
        /// this file can hold, given as a long integer.
        /// </summary>
        /// <exception cref="IOException"> if an I/O error occurs.</exception>
        public virtual long Size()
        {
            lock (Lock)
            {
                // Size includes bytes still held in the buffer, so readers see data that has not
                // been flushed yet.
                return Fp.Length() + BufOffset;
            }
        }


        // PRE: Must be called under lock.
        // Resets the buffer.
        private void FlushBuffer()
        {
            // The lock is re-entrant, so taking it again under a caller's lock is harmless.
            // Callers other than Flush and Sync do not check the open state.
            lock (Lock)
            {
                if (Master != null)
                {
                    // The master is flushed first so that its data reaches disk before this file's
                    // data.
                    Master.FlushBuffer();
                }
                // This does nothing when the buffer is empty or the file is closed. Buffer is null
                // for read-only files, so the check also covers that case.
                if (BufOffset > 0 && Fp != null && Buffer != null)
                {
                    // We've turned on buffering, flush the current buffer.
                    Fp.Write(Buffer, 0, BufOffset);
                    BufOffset = 0;
                }
            }
        }

        /// <summary>
        /// Returns a seekable stream that reads the file from the given offset.
        /// </summary>
        /// <param name="offset">The start position in the file.</param>
        public virtual SeekableInputStream GetInputStream(long offset)
        {
            // Each stream keeps its own position and reads through ReadBytes, so many readers can
            // share one file.
            return new SeekableFileStream(this, offset);
        }

        /// <summary>
        /// Returns a seekable stream that reads the file from its beginning.
        /// </summary>
        public virtual SeekableInputStream GetInputStream()
        {
            return new SeekableFileStream(this, 0L);
        }

        /// <summary>
        /// Returns a stream over <code>count</code> bytes of the file starting
        /// at the given offset.
        /// </summary>
        /// <param name="offset">The start position in the file.</param>
        /// <param name="count">The number of bytes in the segment.</param>
        public virtual JInputStream GetFileSegment(long offset, long count)
        {
            // Throws ArgumentException when offset and count do not fit within Size() at the
            // moment of the call.
            return new SegmentInputStream(this, offset, count);
        }

        /// <summary>
        /// Stream that iterates over the file at the given offset. </summary>
        public class SeekableFileStream:SeekableInputStream
        {
            /// <summary>
            /// The parent file. Every read and size query goes through it.
            /// </summary>
            private readonly BufferedLogFile OuterInstance;

            // Holds the current file pointer
            private long FileOffset;

            // A byte array to hold the buffered read element when one element is read
            internal byte[] Buffer = new byte[1];

            // Constructs a SeekableFileStream starting at the given offset.
            internal SeekableFileStream(BufferedLogFile parent, long offset)
            {
                OuterInstance = parent;
                FileOffset = offset;
            }

            // Seeks to the specified position of the stream.
            public override void Seek(long offset)
            {
                // No bounds check. Reading past the end simply returns -1 or 0.
                FileOffset = offset;
            }

            public override long GetFilePointer()
            {
                return FileOffset;
            }

            // Returns the number of bytes that can be read before a blocking will occur
            public override int Available()
            {
                CheckOpen();
                // Counts the parent's buffered bytes as available. The result is negative if the
                // position is past the end.
                long numAvail = OuterInstance.Size() - FileOffset;
                // Trim the number of available bytes down to int range.
                if (numAvail > int.MaxValue)
                {
                    return int.MaxValue;
                }
                else
                {
                    return (int)numAvail;
                }
            }

            // Closes the stream
            public override void Close()
            {
                // Closing only marks this stream closed. The parent file stays open.
                Buffer = null;
            }

            // Returns the next byte, or -1 if the end of the file is reached.
            public override int Read()
            {
                CheckOpen();
                // Attempt to read a byte
                if (OuterInstance.ReadBytes(FileOffset, Buffer, 0, 1) == 1)
                {
                    // Move the file offset since a byte was read.
                    FileOffset++;
                    // Wipe out sign bit
                    return Buffer[0] & 0xFF;
                }
                // 0 bytes were returned.  We are at the EOF
                else
                {
                    return -1;
                }
            }

            // Returns the number of bytes read.
            public override int Read(byte[] arr, int offset, int count)
            {
                CheckOpen();
                // Attempt to read objects
                int numRead = OuterInstance.ReadBytes(FileOffset, arr, offset, count);
                // The position advances only by the bytes actually read, so a short read near the
                // end leaves it exactly at the end.
                FileOffset += numRead;
                return numRead;
            }

            private void CheckOpen()
            {
                if (Buffer == null)
                {
                    throw new IOException("The Stream is not open.");
                }
            }
        }

        /// <summary>
        /// A file segment that can be read as a normal input stream.  The underlying
        /// file should not be written to while the segment is in use.
        /// </summary>
        internal class SegmentInputStream:JInputStream
        {
            private readonly BufferedLogFile OuterInstance;

            /// <summary>
            /// Both bounds are fixed at construction. Growth of the file afterwards is not visible
            /// to the segment.
            /// </summary>
            private readonly long Start; // absolute start position
            private readonly long End; // end position (exclusive)

            // Buffering
            private readonly int BUFFER_SIZE = BufferedLogFile.BUFFER_SIZE;
            /// <summary>
            /// Buffer doubles as the open flag. Close nulls it.
            /// </summary>
            private byte[] Buffer;
            private int BufLength; // length of the buffer
            private int BufOffset; // current pointer in the buffer
            /// <summary>
            /// BufStart plus BufOffset is the absolute file position of the next byte.
            /// </summary>
            private long BufStart; // start of buffer (file offset)

            internal SegmentInputStream(BufferedLogFile outerInstance, long offset, long length)
            {
                this.OuterInstance = outerInstance;
                // offset + length is compared to Size(), which includes unflushed bytes, so a
                // segment may cover data still in the write buffer.
                if (!(offset >= 0 && length >= 0 && offset + length <= outerInstance.Size()))
                {
                    throw new System.ArgumentException("Invalid offset or length");
                }
                this.Start = offset;
                this.End = offset + length;
                this.Buffer = new byte[BUFFER_SIZE];
                // The first chunk is read eagerly, so the constructor already hits the file.
                FillBuffer(this.Start); // load the initial buffer
            }

            public override int Read()
            {
                CheckOpen();
                if (BufOffset >= BufLength)
                {
                    // Refill from the end of the chunk just used. Once that reaches End,
                    // FillBuffer leaves the buffer empty and the read returns -1.
                    FillBuffer(BufStart + BufLength);
                }
                return (BufOffset < BufLength) ? (Buffer[BufOffset++] & 0xFF) : -1;
            }

            public override int Read(byte[] arr, int offset, int count)
            {
                CheckOpen();
                if (BufOffset >= BufLength)
                {
                    FillBuffer(BufStart + BufLength);
                }
                if (BufOffset >= BufLength)
                {
                    return -1;
                }
                // A call returns at most the rest of the current chunk. For example, with 100
                // bytes left in the chunk and count 500, 100 is returned.
                int n = Math.Min(count, BufLength - BufOffset);
                JSystem.Arraycopy(Buffer, BufOffset, arr, offset, n);
                BufOffset += n;
                return n;
            }

            public override int Available()
            {
                CheckOpen();
                // Bytes left in the segment. For example, with End 10000, BufStart 8192 and
                // BufOffset 100, 1708 are available.
                long calc = End - BufStart - BufOffset;
                // Trim the size of the available bytes down to int range.
                return (int)Math.Min(calc, int.MaxValue);
            }

            public override void Close()
            {
                Buffer = null; // So reads and writes will both fail
            }

            // Tests if the stream is open and throws an exception if not.
            private void CheckOpen()
            {
                if (Buffer == null)
                {
                    throw new IOException("The Stream is not open.");
                }
            }

            // Fills the input buffer with a new segment of data. Start should be
            // the first new location to be read.
            private void FillBuffer(long offset)
            {
                // At or past End the buffer becomes empty and BufStart is pinned to End, so
                // Available returns 0.
                if (offset >= End)
                {
                    // We're done.
                    BufOffset = 0;
                    BufStart = End;
                    BufLength = 0;
                    return;
                }

                // Otherwise, fill the buffer with a new segment
                int n = (int) Math.Min(End - offset, BUFFER_SIZE);
                // The returned count is ignored. The chunk length is taken to be n even if fewer
                // bytes were read.
                OuterInstance.ReadBytes(offset, Buffer, 0, n);
                this.BufOffset = 0;
                this.BufLength = n;
                this.BufStart = offset;
            }
        }

        // Reads count bytes from the given offset into the given array
        // at the specified array offset, first from the file and then
        // from the buffered data.
        //
        // Returns the number of bytes actually read.
        private int ReadBytes(long fileOffset, byte[] arr, int arrOffset, int count)
        {
            lock (Lock)
            {
                int remCount = count;

                // The disk length is taken once under the lock. It splits the request into a disk
                // part and a buffer part.
                long len = Fp.Length();
                if (fileOffset < len)
                {
                    // Read from the file first.
                    long savedfp = Fp.GetFilePointer();
                    // For example, with 1000 bytes on disk, an offset of 990 and a count of 50, 10
                    // bytes come from disk and 40 from the buffer.
                    int n = (int) Math.Min((long) remCount, len - fileOffset);
                    Fp.Seek(fileOffset);
                    Fp.ReadFully(arr, arrOffset, n);
                    // The file pointer is restored so that appends continue at the end after a
                    // read.
                    Fp.Seek(savedfp);
                    arrOffset += n;
                    remCount -= n;
                    // From here on, fileOffset marks where the buffer part starts, at buffer
                    // position 0.
                    fileOffset = len;
                }

                // Ignore if EOF.
                if (remCount > 0)
                {
                    try
                    {
                        // Read from the buffered data
                        int bufPos = (int)(fileOffset - len);
                        // A start beyond the buffered data yields 0 bytes, not an error.
                        int n = Math.Max(0, Math.Min(remCount, BufOffset - bufPos));
                        if (n > 0)
                        {
                            JSystem.Arraycopy(Buffer, bufPos, arr, arrOffset, n);
                        }
                        remCount -= n;
                    }
                    catch (Exception t)
                    {
                        // Any failure while copying, for example a null Buffer after close, is
                        // reported as an IOException.
                        IOException io = new IOException("Offset past EOF");
                        if (io.Equals(t))
                        {
                            throw;
                        }
                        throw io;
                    }
                }
                // Return the number of bytes read.
                return count - remCount;
            }
        }
    }

    public abstract class SeekableInputStream:JInputStream
    {
        /// <summary>
        /// Positions this stream at the given offset (in bytes) from the
        /// beginning of the stream.
        /// </summary>
        /// <exception cref="IOException">if this stream does not support seeking or the seek method</exception>
        /// <param name="offset">the desired seek location.</param>
        public abstract void Seek(long offset);

        /// <summary>
        /// Returns the offset into this stream
        /// </summary>
        /// <exception cref="IOException">if the seekable stream is not open</exception>
        /// <returns>the offset into the stream</returns>
        public abstract long GetFilePointer();
    }

    #endregion
}
