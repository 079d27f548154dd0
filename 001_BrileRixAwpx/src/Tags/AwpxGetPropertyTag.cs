using System;

using BrileRix.Framework;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Tags
{
	/// <summary>
	/// TagLib: awpx.getProperty Implementation
	/// </summary>
    /// 
    /// <seealso cref="AwpxGetPropertyTag"/>
    public class AwpxGetPropertyTag : AwpxBaseTag
    {
        /// <summary> 
        /// getId
        /// </summary>
        /// <returns> String -- id
        /// 
        /// </returns>
        public virtual System.String GetId()
        {
            return this.Id;
        }

        /// <summary> 
        /// setId
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetId(System.String value)
        {
            this.Id = value;
        }

        /// <summary> 
        /// getProperty
        /// </summary>
        /// <returns> String -- property
        /// 
        /// </returns>
        public virtual System.String GetProperty()
        {
            return this.Property;
        }

        /// <summary> 
        /// setProperty
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetProperty(System.String value)
        {
            this.Property = value;
        }

        /// <summary> 
        /// getFormatter
        /// </summary>
        /// <returns> String -- formatter
        /// 
        /// </returns>
        public virtual System.String GetFormatter()
        {
            return this.Formatter;
        }

        /// <summary> 
        /// setFormatter
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetFormatter(System.String value)
        {
            this.Formatter = value;
        }
 
        /// <summary> 
        /// Create the formatter object if the formatter exists.
        /// 
        /// </summary>
        /// <returns> AwpxFormatter -- encapsulates the formatter dll class
        /// 
        /// </returns>
        private AwpxFormatter CreateFormatter()
        {
            AwpxModule controller = GetModule();
            return AwpxFormatterFactory.Create(controller, Formatter, GetUncheckedAttributesAsMap());
        }
        
        /// <summary>
        /// Evaluates the tag and processes nested instances of its body content
        /// and tag classes.
        /// </summary>
        public override void Execute()
        {
            // get the target object
            System.Object obj = PageContext.GetScopeObject(Id);

            if (obj == null)
            {
                Lgr.Warning("Object '" + Support.ToString(Id) + "' is not defined");
            }
            else
            {
                try
                {
                    // get the property value
                    System.Object propertyValue = AwpxReflectionUtil.Get(obj, Property);

                    //get the formatted print string
                    System.String printStr = null;
                    // When a formatter is named but the factory returns null, printStr stays null
                    // and that null is written.
                    if (Formatter != null)
                    {
                        AwpxFormatter formatterObj = CreateFormatter();
                        if (formatterObj != null)
                        {
                            printStr = formatterObj.Format(PageContext.GetRequestContext(), propertyValue);
                        }
                    }
                    else
                    {
                        // With no formatter a null property value throws here and ends up wrapped
                        // by the catch below.
                        printStr = propertyValue.ToString();
                    }

                    // write the output for the value
                    Out.WriteLiteralText(printStr);
                }
                catch (System.Exception e)
                {
                    TagEngineException te = new TagEngineException(e);
                    // If the constructor hands back the same exception it was given, it is
                    // rethrown with its stack trace intact instead of being wrapped again.
                    if ((System.Object)te == (System.Object)e)
                        throw;

                    throw te;
                }
            }
        }
        
        #region Variables
        private System.String Id;
        private System.String Property;
        private System.String Formatter;
        #endregion
	} //-- AwpxGetPropertyTag
}
