using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Util.Text;

namespace BrileRix.Util
{
    /// <summary>
    /// This stream can wrap another stream.
    /// If it's closed, it closes the wrapped stream - unless setIgnoreClose(true).
    /// </summary>
    public class RewindableStream : JInputStream
    {
        public RewindableStream(JInputStream strm, bool needsRewind)
        {
            _AP_Init();
            M_closed = false;
            M_strm = strm;
            M_bufferedBytes = null;
            // Read bytes are copied into M_byteBuffer only when rewinding was asked for.
            if (needsRewind)
            {
                M_byteBuffer = new JByteArrayOutputStream();
            }
        }

        public virtual void SetIgnoreClose(bool ignore)
        {
            M_ignoreClose = ignore;
        }

        /// <summary> Decent available.  First looks at any left over bytes, and then
        /// adds that with the available from the inner stream.
        /// 
        /// </summary>
        /// <returns> A count of the number of bytes available.
        /// </returns>
        public override int Available()
        {
            int avail = 0;
            if (M_bufferedBytes != null)
            {
                avail = M_bufferedBytes.Available();
            }
            // M_strm is null after Close, so only the replayed bytes are counted then.
            if (M_strm == null)
            {
                return avail;
            }
            // Avoid NullPointerException because of side effect of close()
            return avail + M_strm.Available();
        }

        public override void Close()
        {
            // With ignore-close set, Close leaves the stream and its buffers fully usable.
            if (!M_ignoreClose)
            {
                if (M_strm != null)
                {
                    M_strm.Close();

                    //not using.. so stop owning a reference
                    M_strm = null;
                }
                M_closed = true;
                M_bufferedBytes = null;
                M_byteBuffer = null;
            }
        }

        public override int Read()
        {
            int read = - 1;
            if (M_closed)
            {
                throw new System.IO.IOException("Stream closed");
            }
            // Replayed bytes are served first; once they run out, reads go to the wrapped stream.
            if (M_bufferedBytes != null)
            {
                read = M_bufferedBytes.Read();
                if (read == - 1)
                {
                    M_bufferedBytes = null;
                }
            }
            if (read == - 1 && M_strm != null)
            {
                read = M_strm.Read();
                // New bytes from the wrapped stream are recorded so a later Rewind can replay them
                // too.
                if (read != - 1 && M_byteBuffer != null)
                {
                    M_byteBuffer.Write(read);
                }
            }
            return read;
        }

        public override int Read(byte[] b)
        {
            return Read(b, 0, b.Length);
        }

        public override int Read(byte[] b, int off, int len)
        {
            int read = - 1;
            if (M_closed)
            {
                throw new System.IO.IOException("Stream closed");
            }
            if (M_bufferedBytes != null)
            {
                // A single call returns replayed bytes or fresh bytes, never both, so it may
                // return fewer than len.
                read = M_bufferedBytes.Read(b, off, len);
                if (read == - 1)
                {
                    M_bufferedBytes = null;
                }
            }
            if (read == - 1 && M_strm != null)
            {
                read = M_strm.Read(b, off, len);
                if (read != - 1 && M_byteBuffer != null)
                {
                    M_byteBuffer.Write(b, off, read);
                }
            }
            return read;
        }

        public override long Skip(long n)
        {
            throw new System.IO.IOException("skip is not implemented on a rewindable stream");
        }

        public override void Mark(int readlimit)
        {
            // Not supported
        }

        public override void Reset()
        {
            throw new System.IO.IOException("reset is not supported on a RewindableStream.");
        }

        public override bool MarkSupported()
        {
            return false;
        }

        /// <summary> Allows the RewindableInputStrem to discard all the canned bytes after the last read(...) call.
        /// If you intend to make several read(...) calls before calling rewind(...) then just pass in true once before
        /// the reads and then false for each rewind(...) call. Then on the last call pass in true again.
        /// If you start reading again after this point then the bytes you read after than won't ever be stored.
        /// Rewinding again after that will throw an IOException.
        /// 
        /// </summary>
        /// <param name="needsRewind">true means the RewindableInputStream will track any read(...) calls until another rewind(...) call is
        /// made.
        /// 
        /// </param>
        /// <exception cref="System.IO.IOException"> Thrown if you did not set rewind to true at some point, or if you try to rewind
        /// after calling rewind(false)
        /// </exception>
        public virtual void Rewind(bool needsRewind)
        {
            // Rewinding requires the recording buffer, which exists only if needsRewind was set
            // and not later cleared.
            if (M_byteBuffer == null)
                throw new System.IO.IOException("rewind called on RewindableStream after the stream was told rewinding is no longer needed.");

            // Replays everything recorded since construction, not only bytes read since the last
            // rewind.
            M_bufferedBytes = new JByteArrayInputStream(M_byteBuffer.ToByteArray());
            if (!needsRewind)
                M_byteBuffer = null;
        }

        private void _AP_Init()
        {
            this.M_ignoreClose = false;
            this.M_bufferedBytes = null;
            this.M_byteBuffer = null;
        }

        private bool M_ignoreClose;
        internal JInputStream M_strm;
        internal JByteArrayInputStream M_bufferedBytes;
        internal JByteArrayOutputStream M_byteBuffer;
        internal bool M_closed;
    }
}
