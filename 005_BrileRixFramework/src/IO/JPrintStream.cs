/*
 * Turns values into text and writes it through a StreamWriter over a wrapped stream, while raw
 * bytes go through the base filter stream to the same stream. Each Print call flushes at once,
 * Println adds the line terminator after it, and byte writes flush only when autoFlush is set. No
 * IOException from writing or flushing reaches the caller: each sets the inError flag, which
 * CheckError reports and SetError lets subclasses raise. Once Close has run, CheckError stops
 * flushing and Close does nothing more.
 */
using System;
using System.Text;
using System.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.Framework.IO
{
    public class JPrintStream : JFilterOutputStream
    {
        private StreamWriter theStreamWriter;
        /// <summary>
        /// inError stays true once set; only CreateStream, during construction, clears it.
        /// autoFlush only affects the byte Write overrides.
        /// </summary>
        private bool inError, closed, autoFlush;

        /// <summary>
        /// Wrapping a bare Stream leaves autoFlush at its default of false and uses the
        /// StreamWriter's default encoding.
        /// </summary>
        public JPrintStream(Stream stream) : base(stream) 
        {
            CreateStream(stream, null);
        }
        public JPrintStream(JOutputStream stream) : this(stream, false) {}
        public JPrintStream(JOutputStream stream, bool autoFlush) : this(stream, autoFlush, null) {}
        /// <summary>
        /// The encoding name is looked up with Encoding.GetEncoding, so an unknown name throws from
        /// the constructor instead of setting the error flag.
        /// </summary>
        public JPrintStream(JOutputStream stream, bool autoFlush, string encoding) : base(stream.NativeStream)
        {
            CreateStream(stream.NativeStream, encoding);
            this.autoFlush = autoFlush;
        }

        private void CreateStream(Stream stream, string enc)
        {
            theStreamWriter = null;
            inError = false;
            closed = false;

            if (enc != null)
            {
                Encoding encoding = Encoding.GetEncoding(enc);
                theStreamWriter = new StreamWriter(stream, encoding);
            }
            else
            {
                theStreamWriter = new StreamWriter(stream);
            }
            // Println writes whatever NewLine holds, so this starting value applies until the
            // NewLine property is set.
            theStreamWriter.NewLine = JSystem.NewLine;
        }

        /// <summary>
        /// Indicates if any errors have occurred attempting to write to the
        ///  stream. If there is an exception, the flag return true, otheriwse false
        /// if no errors.
        /// </summary>
        public virtual bool CheckError()
        {
            try
            {
                // A closed or already failed stream is not flushed again; the stored flag is
                // returned as is.
                if (!closed && !inError)
                {
                    Flush();
                }
            }catch (Exception)
            {
                // Flush catches IOException itself, so this catch takes other exception types.
                inError = true;
            }
            return inError;
        }

        /// <summary>
        /// Closes the stream. Flushes the stream before it is closed. 
        /// After the stream has been closed any subsequent operations on that stream will throw an exception.
        /// </summary>
        public override void Close()
        {
            if (!closed)
            {
                // The flag is set before closing, so a second Close does nothing even if the first
                // one threw.
                closed = true;
                // Text has alrady been flushed.  This will just close
                // the underlying stream.
                theStreamWriter.Close();
            }
        }

        /// <summary>
        /// Flushes the data to the stream.
        /// </summary>
        public override void Flush()
        {
            try
            {                
                theStreamWriter.Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }

        public virtual void Print(bool b)
        {
            try
            {
                // Booleans print in lower case, so true prints as "true" and not the "True" that
                // bool.ToString gives.
                theStreamWriter.Write(b ? "true" : "false");
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(char c)
        {
            try
            {
                theStreamWriter.Write(c);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(char[] s)
        {
            try
            {                
                theStreamWriter.Write(s);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(double d)
        {
            try
            {
                // The number is formatted by StreamWriter.Write, which uses the writer's format
                // provider.
                theStreamWriter.Write(d);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(float f)
        {
            try
            {
                theStreamWriter.Write(f);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(int i)
        {
            try
            {
                theStreamWriter.Write(i);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(long l)
        {
            try
            {
                theStreamWriter.Write(l);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        public virtual void Print(Object obj)
        {
            // A null object prints the four letters "null"; otherwise its ToString result goes
            // through Print(string), which also prints "null" if that result is null.
            string s = "null";
            if (obj != null)
            {
                s = obj.ToString();
            }
            Print(s);
        }
        public virtual void Print(string s)
        {
            string strOut = "null";
            if (s != null)
            {
                strOut = s;
            }
            try
            {
                theStreamWriter.Write(strOut);
                Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }
        
        public string NewLine
        {
            get
            {
                return theStreamWriter.NewLine;
            }
            set
            {
                theStreamWriter.NewLine = value;
            }
        }

        public virtual void Println()
        {
            // Writes the current NewLine value as text; Print has already flushed, so the second
            // Flush only matters for a subclass that overrides Print.
            Print(theStreamWriter.NewLine);
            Flush();
        }
        public virtual void Println(bool x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(char x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(char[] x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(double x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(float x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(int x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(long x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(Object x)
        {
            Print(x);
            Println();
        }
        public virtual void Println(string x)
        {
            Print(x);
            Println();
        }

        /// <summary>
        /// Byte writes go straight to the base filter stream and are flushed only when autoFlush
        /// was given to the constructor.
        /// </summary>
        public override void Write(int b)
        {
            try
            {
                base.Write(b);
                if (autoFlush) Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }

        public override void Write(byte[] b, int off, int len)
        {
            try
            {
                base.Write(b, off, len);
                if (autoFlush) Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }

        public override void Write(byte[] b)
        {
            try
            {
                base.Write(b);
                if (autoFlush) Flush();
            }
            catch (IOException)
            {
                inError = true;
            }
        }

        /// <summary>
        /// Lets subclasses mark the stream failed so CheckError returns true from then on.
        /// </summary>
        protected void SetError()
        {
            inError = true;
        }
    }
}
