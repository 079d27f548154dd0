/*
 * Static helpers that write trace lines through the Logger each caller passes in. Entry lines
 * start with ">>" and exit lines with "<<", with the arguments filled into numbered placeholders,
 * and both are logged at FINEST. Error lines are logged at FINE with an exception attached.
 */
using System;
using BrileRix.Logging;
using BrileRix.Framework.Lang;

namespace BrileRix.DataStore
{
    public class TraceHelper
    {
        public static void Enter(Logger logger, System.String s, System.String name, int index)
		{
			logger.Log(Level.FINEST, ">> {0} {1} {2}", s, name, JInteger.ToString(index));
		}
		
		public static void Enter(Logger logger, System.String s, System.String name, int index, System.Object value)
		{
			// A null value is written as the text "null", since calling ToString on null would
			// throw.
			System.String valueStr = ((value == null) ? "null" : value.ToString());
			logger.Log(Level.FINEST, ">> {0} {1} {2} {3}", s, name, JInteger.ToString(index), valueStr);
		}
		
		public static void  Enter(Logger logger, System.String s, System.String name, System.Object value)
		{
			System.String valueStr = ((value == null) ? "null" : value.ToString());
			logger.Log(Level.FINEST, ">> {0} {1} {2}", s, name, valueStr);
		}
		
		public static void Enter(Logger logger, System.String s, System.String name)
		{
			logger.Log(Level.FINEST, ">> {0} {1}", s, name);
		}
		
		public static void Leave(Logger logger, System.String s, System.Object ret)
		{
			System.String valueStr = ((ret == null) ? "null" : ret.ToString());
			logger.Log(Level.FINEST, "<< {0} {1}", s, valueStr);
		}
		
		public static void Leave(Logger logger, System.String s)
		{
			logger.Log(Level.FINEST, "<< {0}", s);
		}
		
		public static void Error(Logger logger, System.String msg)
		{
			// With only a message, a new exception holding that same message is attached, so this
			// overload logs the same shape of record as the one below.
			logger.Log(Level.FINE, msg, new System.Exception(msg));
		}
		
		public static void Error(Logger logger, System.String msg, System.Exception e)
		{
			logger.Log(Level.FINE, msg, e);
		}
    }
}
