using System;

namespace BrileRix.Util
{
    #region package brilerix.framework.util

    /// <summary>
    /// A resizable sequence of bytes
    /// </summary>
    public class ByteBuffer
    {

        // Initial size (in bytes) of a ByteBuffer
        private const int DEFAULT_INIT_SIZE = 8;

        /// <summary>
        /// Line separator used only by ToString.
        /// </summary>
        private static readonly String NL = BrileRix.Framework.Lang.JSystem.GetProperty("line.separator");


        private byte [] Buf;
        private int CurSize;
        public ByteBuffer()
        {
            Buf = new byte[DEFAULT_INIT_SIZE];
            CurSize = 0;
        }

        /// <summary>
        /// The buffer starts sized exactly to the given bytes.
        /// </summary>
        public ByteBuffer(byte [] bytes)
        {
            Buf = new byte[bytes.Length];
            CurSize = 0;
            Append(bytes);
        }

        public ByteBuffer(int startSize)
        {
            Buf = new byte[startSize];
            CurSize = 0;
        }

        public virtual int Size()
        {
            return CurSize;
        }

        public virtual int Capacity()
        {
            return Buf.Length;
        }

        public virtual ByteBuffer Append(byte [] newBytes)
        {
            // min is the new size. For example, size 6 plus 5 new bytes gives 11, which grows an
            // 8-byte buffer to 22.
            int min = CurSize + newBytes.Length;
            if (min > Buf.Length)
            {
                ExpandBuf(min);
            }
            CopyBytes(newBytes, Buf, CurSize);
            CurSize = min;
            return this;
        }

        public virtual ByteBuffer Append(byte newByte)
        {
            int min = CurSize + 1;
            if (min > Buf.Length)
            {
                ExpandBuf(min);
            }
            Buf[CurSize] = newByte;
            CurSize = min;
            return this;
        }

        public virtual byte GetByte(int index)
        {
            // Only indexes below Size() are valid, even though capacity may be larger.
            if (index < 0 || index > CurSize - 1)
            {
                throw new IndexOutOfRangeException();
            }
            return Buf[index];
        }

        public virtual byte [] GetBytes()
        {
            return GetBytes(0, CurSize);
        }

        public virtual byte [] GetBytes(int start)
        {
            return GetBytes(start, CurSize);
        }

        //  Get all the bytes up to (but not including) the end position
        public virtual byte [] GetBytes(int start, int end)
        {
            // end may equal Size(). When start is greater than end, ArgumentException is thrown
            // instead.
            if (start < 0 || end > CurSize)
            {
                throw new IndexOutOfRangeException();
            }
            int len = end - start;
            if (len < 0)
            {
                throw new System.ArgumentException();
            }
            byte [] result = new byte[len];
            CopyBytes(Buf, start, len, result, 0);
            return result;
        }

        /*
         *  Remove bytes
         */
        public virtual ByteBuffer RemoveBytes(int start, int nBytes)
        {
            // No check for a negative count. A negative nBytes would grow CurSize.
            if (start < 0 || start + nBytes > CurSize)
            {
                throw new IndexOutOfRangeException();
            }
            int pos = start + nBytes;
            int newSize = CurSize - nBytes;
            // Moves the tail left over the removed bytes. Capacity is never reduced.
            for (int i = start; i < newSize; i++)
            {
                Buf[i] = Buf[pos++];
            }
            CurSize = newSize;
            return this;
        }

        public virtual ByteBuffer RemoveFront(int nBytes)
        {
            return RemoveBytes(0, nBytes);
        }

        public virtual ByteBuffer RemoveRear(int nBytes)
        {
            return RemoveBytes(CurSize - nBytes, nBytes);
        }

        public virtual ByteBuffer Clear()
        {
            // Only resets the size. Capacity and the old bytes stay.
            CurSize = 0;
            return this;
        }

        /*
         *  Double the capacity of the buffer
         */
        private void ExpandBuf(int minSize)
        {
            // The growth is based on the requested size, not the current capacity. For example, a
            // request for 9 allocates 18.
            if (minSize <= CurSize)
            {
                return;
            }
            byte [] newBuf = new byte[minSize*2];
            CopyBytes(Buf, 0, CurSize, newBuf, 0);
            Buf = newBuf;
        }

        /*
         *  Copy all of the bytes from one array to another
         */
        public static void CopyBytes(byte [] from, byte [] to)
        {
            CopyBytes(from, 0, from.Length, to, 0);
        }

        /*
         *  Copy all the bytes from one array to another starting
         *  at a certain position in the second array
         */
        public static void CopyBytes(byte [] from, byte [] to, int offset)
        {
            CopyBytes(from, 0, from.Length, to, offset);
        }

        /*
         *  Copy bytes from specified starting position in first array to
         *  another array
         */
        public static void CopyBytes(byte [] from, int start, byte [] to, int offset)
        {
            CopyBytes(from, start, from.Length - start, to, offset);
        }

        /// <summary>
        /// No bounds checks here. An out-of-range index throws from the array access.
        /// </summary>
        public static void CopyBytes(byte [] from, int start, int nBytes, byte [] to, 
                                     int offset)
        {
            int pos1 = offset;
            int pos2 = start;
            int end = start + nBytes;
            while (pos2 < end)
            {
                to[pos1++] = from[pos2++];
            }
        }

        public override String ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();

            s.Append("ByteBuffer [size=").Append(CurSize).Append(", capacity=");
            s.Append((Buf.Length)).Append("]").Append(NL);

            s.Append("    bytes={").Append(NL);
            for (int i = 0; i < CurSize; i++)
            {
                // Five entries are printed per line.
                if (i%5 == 0)
                {
                    s.Append(NL).Append("           ");
                }
                byte b = Buf[i];
                char left = BrileRix.Framework.Lang.JCharacter.ForDigit(
                    (b >> 4) & 0xF, 16);
                char right = BrileRix.Framework.Lang.JCharacter.ForDigit(
                    b & 0xF, 16);
                String h = " 0x" + left + right;
                // Only printable ASCII from 33 to 125 is shown as a character. Other bytes print
                // blanks.
                String c = (b > 32 && b < 126) ? "'" + (char) b + "'" : "   ";
                s.Append("  [");
                if (i < 10)
                {
                    s.Append(' ');
                } // pad single-digit indexes

                s.Append(i).Append("]=").Append(c).Append(h);
            }

            // close up bracket braces
            s.Append(NL).Append("          }");
            return s.ToString();
        }
    }

    /// <summary>
    /// This stream performs no buffering (each write goes to the underlying
    /// memory buffer). It is safe to call write or writeTo (from another
    /// stream) on this object from multiple threads concurrently.
    /// </summary>
    public class ByteOutputStream:BrileRix.Framework.IO.JByteArrayOutputStream
    {
        public ByteOutputStream()
        {
        }

        /// <summary>
        ///  Creates a ByteArrayOutputStream with the specified starting size
        /// </summary>
        /// <param name="size">The starting size of the buffer
        /// (dynamically grows if necessary)</param>
        public ByteOutputStream(int size)
            : base(size)
        {
        }

        /// <summary>
        /// Copies the contents of this stream to an OutputStream
        /// </summary>
        /// <param name="out">The stream to write to</param>
        public virtual void CopyToStream(BrileRix.Framework.IO.JOutputStream @out)
        {
            // This writes the stream's live buffer. Later writes to this stream are not seen, but
            // a Reset that reuses memory could change the bytes.
            if (Count > 0)
            {
                @out.Write(this.Buffer, 0, Count);
            }
        }

        /// <summary>
        /// Copies the contents of one stream to another. This method lets the
        /// streams copy themselves as optimally as possible using native code.
        /// </summary>
        /// <param name="in">Source stream</param>
        /// <param name="out">Target stream</param>
        public static void CopyToStream(BrileRix.Framework.IO.JInputStream @in, BrileRix.Framework.IO.JOutputStream @out)
        {
            // A stream that can copy itself does so directly, without going through a read buffer.
            if (@in is CopyingInputStream)
            {
                CopyingInputStream cin = (CopyingInputStream) @in;
                cin.CopyToStream(@out);
            }
            else
            {
                int BUFFER_SIZE = 4096;
                byte[] buf = new byte[BUFFER_SIZE];
                while (true)
                {
                    int len = @in.Read(buf);
                    // Copying ends on a negative read count, which signals end of stream.
                    if (len < 0)
                    {
                        break;
                    }
                    @out.Write(buf, 0, len);
                }
            }
        }

        /// <summary>
        /// Gets an InputStream for the contents of this stream. Subsequent
        /// modification of this stream will not affect bytes read from the
        /// returned InputStream (except if the underlying memory is reused
        /// - see reset). It is safe to read the returned stream concurrently
        /// with modification to this stream.
        /// </summary>
        /// <returns>A new InputStream of shared memory</returns>
        public virtual BrileRix.Framework.IO.JInputStream GetInputStream()
        {
            // The input stream shares Buffer and is limited to the current Count.
            return new ByteInputStream(this, Buffer, Count);
        }

        internal class ByteInputStream:BrileRix.Framework.IO.JByteArrayInputStream, CopyingInputStream
        {
            private readonly ByteOutputStream parent;
            internal ByteInputStream(ByteOutputStream parent, byte[] buffer, int size)
                : base(buffer, 0, size)
            {
                this.parent = parent;
            }

            public virtual void CopyToStream(BrileRix.Framework.IO.JOutputStream @out)
            {
                // This copies the bytes of this stream's snapshot that have not yet been read.
                byte[] buf = new byte[4096];
                int len;
                while ((len = Read(buf)) >= 0)
                {
                    @out.Write(buf, 0, len);
                }
            }
        }
    }

    #endregion
}
