/*
 * Prints values as text to one of two targets: the writer held by another JWriter, or a
 * StreamWriter built over a JOutputStream's native stream and registered with the base through
 * SetWriter. Every operation checks theTextWriter first and falls back to theStreamWriter, and
 * does nothing when neither is set. Print calls always flush, string printing goes through
 * Write(string, int, int), and the Write overrides flush only with autoFlush. IOExceptions set the
 * inError flag instead of propagating, and CheckError reports it.
 */
using System;
using System.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.Framework.IO
{
    public class JPrintWriter : JWriter
    {
        /// <summary>
        /// Only one of the two writers is set for a given instance, chosen by which constructor
        /// ran.
        /// </summary>
        private TextWriter   theTextWriter;
        private StreamWriter theStreamWriter;
        private bool inError, closed;
        /// <summary>
        /// autoFlush governs only the Write overrides; Print and Println flush regardless.
        /// </summary>
        private bool autoFlush;

        public JPrintWriter(JWriter output) : this(output, false) {}
        public JPrintWriter(JWriter output, bool autoFlush)
        {
            // Passing null for the stream makes initialize take only the JWriter branch; the
            // stream constructor below does the reverse.
            initialize(null, output, autoFlush);
        }

        public JPrintWriter(JOutputStream output) : this(output, false) {}
        public JPrintWriter(JOutputStream output, bool autoFlush)
        {
            initialize(output, null, autoFlush);
        }

        private void initialize(JOutputStream outStream, JWriter outWriter, bool autoFlush)
        {
            theStreamWriter = null;
            theTextWriter = null;

            inError = false;
            closed = false;

            this.autoFlush = autoFlush;

            if (outStream != null)
            {
                // The StreamWriter uses its default encoding and the JSystem.NewLine terminator.
                theStreamWriter = new StreamWriter(outStream.NativeStream);
                theStreamWriter.NewLine = JSystem.NewLine;
                SetWriter(theStreamWriter);
            }

            if (outWriter != null)
            {
                // The JWriter's writer is used as it is, without wrapping and without a SetWriter
                // call, and NewLine is set on the writer taken from it.
                theTextWriter = outWriter.theWriter;
                theTextWriter.NewLine = JSystem.NewLine;
            }            
        }

        /// <summary>
        /// Indicates if any errors have occurred attempting to write to the
        /// stream. If there is an exception, the flag return <c>true</c>, otheriwse <c>false</c>.
        /// </summary>
        public virtual bool CheckError()
        {
            try
            {
                // Nothing is flushed once the writer is closed or has failed; the stored flag is
                // returned.
                if (!closed && !inError)
                {
                    Flush();
                }
            }
            catch (Exception)
            {
                // Flush already turns IOException into the flag, so this catch handles other
                // exception types.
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
            try
            {
                if (!closed)
                {
                    // Marked closed before closing, so a failed close is not retried and later
                    // Close calls do nothing.
                    closed = true;
                    // Text has alrady been flushed.  This will just close
                    // the underlying stream.
                    if (theTextWriter != null)
                    {
                        theTextWriter.Close();
                    }
                    else if (theStreamWriter != null)
                    {
                        theStreamWriter.Close();
                    }
                }
            }
            catch (IOException)
            {
                inError = true;
            }
        }

        /// <summary>
        /// Flushes whichever writer is active; with a JWriter target that is the writer taken from
        /// the JWriter.
        /// </summary>
        public override void Flush()
        {
            try
            {
                if (theTextWriter != null)
                {
                    theTextWriter.Flush();
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Flush();
                }
            }
            catch (IOException)
            {
                inError = true;
            }
        }

        public virtual void Print(bool b)
        {
            // Lower-case "true"/"false" is written, not the "True"/"False" of bool.ToString.
            string s = b ? "true" : "false";

            try
            {
                if (theTextWriter != null)
                {                    
                    theTextWriter.Write(s);                    
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(s);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            // Flush sits outside the try and catches its own IOException, so a failed write
            // followed by a failed flush still only sets the flag.
            Flush();
        }
        public virtual void Print(char c)
        {
            try
            {
                if (theTextWriter != null)
                {                    
                    theTextWriter.Write(c);                    
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(c);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            Flush();
        }
        public virtual void Print(char[] s)
        {
            try
            {
                if (theTextWriter != null)
                {                    
                    theTextWriter.Write(s);
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(s);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            Flush();
        }
        public virtual void Print(double d)
        {
            try
            {
                if (theTextWriter != null)
                {
                    // The number is formatted by TextWriter.Write with the writer's format
                    // provider.
                    theTextWriter.Write(d);                    
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(d);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            Flush();
        }
        public virtual void Print(float f)
        {
            try
            {
                if (theTextWriter != null)
                {
                    theTextWriter.Write(f);
                    
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(f);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            Flush();
        }
        public virtual void Print(int i)
        {
            try
            {
                if (theTextWriter != null)
                {
                    theTextWriter.Write(i);                    
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(i);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            Flush();
        }
        public virtual void Print(long l)
        {
            try
            {
                if (theTextWriter != null)
                {
                    theTextWriter.Write(l);                    
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(l);                    
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            Flush();
        }
        /// <summary>
        /// A null object prints "null"; any other goes through its ToString and then Print(string).
        /// </summary>
        public virtual void Print(Object obj)
        {
            string s = "null";
            if (obj != null)
            {
                s = obj.ToString();
            }
            Print(s);
        }
        public virtual void Print(string s)
        {
            // Null becomes the text "null" before Write, which would otherwise throw on s.Length.
            if (s == null)
            {
                s = "null";
            }
            // Goes through Write(string), so with autoFlush on, the text is flushed there and then
            // flushed again by this method.
            Write(s);
            Flush();         
        }
        public virtual void Println()
        {
            // Writes Environment.NewLine, not the NewLine property set on the writers in
            // initialize.
            Print(Environment.NewLine);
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
        /// Lets subclasses mark the writer failed; inError is never reset after construction, so
        /// CheckError keeps returning true.
        /// </summary>
        protected void SetError()
        {
            inError = true;
        }

        public override void Write(char[] buf)
        {            
            // A null array throws here before any writer is reached, and that exception is not
            // caught.
            Write(buf, 0, buf.Length);
        }
        public override void Write(char[] buf, int off, int len)
        {
            try
            {
                if (theTextWriter != null)
                {
                    // off and len select the slice: Write(buf, 2, 3) with buf holding "abcdef"
                    // writes "cde". Out-of-range values throw argument exceptions, which the
                    // IOException catch does not take.
                    theTextWriter.Write(buf, off, len);
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(buf, off, len);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            // Flush runs even after a failed write when autoFlush is set.
            if (autoFlush)
                Flush();
        }
        public override void Write(int c)
        {
            try
            {
                if (theTextWriter != null)
                {
                    // The int is cast to char, so 65 writes "A"; only the low 16 bits survive the
                    // cast in the default unchecked context.
                    theTextWriter.Write((char)c);
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write((char)c);
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            if (autoFlush)
                Flush();
        }
        public override void Write(string s)
        {
            // A null string throws at s.Length; Print(string) replaces null before calling here.
            Write(s, 0, s.Length);
        }
        public override void Write(string s, int off, int len)
        {
            try
            {
                if (theTextWriter != null)
                {
                    // Substring takes the slice first: Write("hello", 1, 3) writes "ell". A bad
                    // off or len throws ArgumentOutOfRangeException, which is not caught here.
                    theTextWriter.Write(s.Substring(off, len));
                }
                else if (theStreamWriter != null)
                {
                    theStreamWriter.Write(s.Substring(off, len));
                }
            }
            catch (IOException)
            {
                inError = true;
            }
            if (autoFlush)
                Flush();
        }

   }
}
