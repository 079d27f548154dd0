/*
 * Writes the markup that embeds a plugin movie: an object element with nested param elements, and
 * an embed element, both pointing at the same movie URL. The URL is the application-relative Src
 * with each child param element's name and value appended as a query parameter. Each value is
 * evaluated as an attribute expression and URL-encoded. Optional settings are written only when
 * set; width, height, quality and menu are always written, and menu defaults to true through the
 * constructor.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Tags {

    /// <summary>
    /// Required for Macromedia Flash.  Creates arguments used by the OBJECT/EMBED tags.
    /// </summary>
    public class AwpxFlashTag:AwpxBaseTag
    {
        // fields the user can set
        private String Id;
        private String Src;
        private String Width;
        private String Height;
        private String Scale;
        private String Salign;
        private String Align;
        private String Wmode;
        private String Bgcolor;
        /// <summary>
        /// Set to true in _AP_Init, so the menu parameter is on unless set false.
        /// </summary>
        private bool Menu;

        /// <summary>
        /// Calls _AP_Init so the defaults are in place before any setter can run.
        /// </summary>
        public AwpxFlashTag()
        {
            _AP_Init();
        }

        public virtual String GetSrc() {
            return this.Src;
        }
        public virtual void SetSrc(String value) {
            this.Src = value;
        }
        public virtual bool GetMenu() {
            return this.Menu;
        }
        public virtual void SetMenu(bool value) {
            this.Menu = value;
        }
        public virtual String GetId() {
            return this.Id;
        }
        public virtual void SetId(String value) {
            this.Id = value;
        }
        public virtual String GetWidth() {
            return this.Width;
        }
        public virtual void SetWidth(String value) {
            this.Width = value;
        }
        public virtual String GetHeight() {
            return this.Height;
        }
        public virtual void SetHeight(String value) {
            this.Height = value;
        }
        public virtual String GetScale() {
            return this.Scale;
        }
        public virtual void SetScale(String value) {
            this.Scale = value;
        }
        public virtual String GetSalign() {
            return this.Salign;
        }
        public virtual void SetSalign(String value) {
            this.Salign = value;
        }
        public virtual String GetAlign() {
            return this.Align;
        }
        public virtual void SetAlign(String value) {
            this.Align = value;
        }
        public virtual String GetWmode() {
            return this.Wmode;
        }
        public virtual void SetWmode(String value) {
            this.Wmode = value;
        }
        public virtual String GetBgcolor() {
            return this.Bgcolor;
        }
        public virtual void SetBgcolor(String value) {
            this.Bgcolor = value;
        }
        public override void Execute()
        {            
            // put a blank line in the HTML
            Out.WriteLine();

            // build the Src URL
            StringBuilder toAppend = new StringBuilder( PageContext.MakeAppRelativeReference( Src ));
            // Only direct children are scanned; text nodes, other elements, and params lacking a
            // name or value attribute are skipped.
            XmlNode crntNode = GetCurrentNode();
            bool firstParam = true ;
            for( crntNode = crntNode.FirstChild ; 
                 crntNode != null;
                 crntNode = crntNode.NextSibling)
            {
                if( crntNode is XmlElement)
                {
                    XmlElement elt = (XmlElement) crntNode ;
                    String localName = elt.LocalName ;
                    if((localName != null) && localName.Equals( "param" ))
                    {
                        XmlAttribute nameAttr = elt.GetAttributeNode( "name" );
                        XmlAttribute valueAttr = elt.GetAttributeNode( "value" );
                        if((nameAttr != null) && (valueAttr != null))
                        {
                            String nameValue = nameAttr.Value ;
                            String value = valueAttr.Value ;
                            if((nameValue != null) && (value != null) )
                            {
                                // The value may hold an expression and is evaluated before
                                // encoding; the name is appended without encoding.
                                value = PageContext.EvaluateAttributeExpression( null, value ) ;

                                // The first parameter picks its separator by looking for an
                                // existing '?'. Example: a reference 'movie.swf' with params a=1
                                // and b=2 gives 'movie.swf?a=1&b=2', while 'movie.swf?lang=en'
                                // gives 'movie.swf?lang=en&a=1&b=2'.
                                if( firstParam )
                                {
                                    firstParam = false ;
                                    bool foundQuestionMark = false ;
                                    // The scan runs backward over the whole reference, so a '?'
                                    // anywhere in it counts.
                                    for( int i = toAppend.Length - 1 ; i >= 0 ; i-- )
                                    {
                                        if( toAppend[ i ] == '?' )
                                        {
                                            foundQuestionMark = true ;
                                            break ;
                                        }
                                    }

                                    if( foundQuestionMark )
                                    {
                                        System_Mappings.StringBuilder.append( toAppend, '&' );
                                    }
                                    else
                                    {
                                        System_Mappings.StringBuilder.append( toAppend, '?' );
                                    }
                                }
                                else
                                {
                                    System_Mappings.StringBuilder.append( toAppend, '&' );
                                }
                                System_Mappings.StringBuilder.append( toAppend, nameValue );
                                System_Mappings.StringBuilder.append( toAppend, '=' );
                                System_Mappings.StringBuilder.append( toAppend, AwpxHtmlUtils.UrlEncode( value ));
                            }
                        }
                    }
                }
            }

            Out.Write("<object classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\" ");
            Out.Write("codebase=\"http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0\" ");
            // Width and Height are written even when unset; a null then leaves an empty attribute
            // value.
            Out.Write("width=\"" + Width + "\" ");
            Out.Write("height=\"" + Height + "\" ");
            // Id goes out as id on the object here and as name on the embed below.
            if (Id != null) {
                Out.Write("id=\"" + Id + "\" ");
            } 
            if (Align != null) {
                Out.Write("align=\"" + Align + "\" ");
            }
            Out.Write(">");
            // The indent level rises for the nested params and embed, and is lowered again before
            // the closing object tag.
            Out.IncrementIndentLevel();
            Out.WriteLine();
    
            // setup parameters for object
            Out.Write("<param name=\"movie\" value=\"" + toAppend.ToString() + "\">");
            Out.WriteLine();
            Out.Write("<param name=\"quality\" value=\"high\">");
            if (Bgcolor != null) {    
                Out.WriteLine();
                Out.Write("<param name=\"bgcolor\" value=\"" + Bgcolor + "\">");
            }
            if (Scale != null) {
                Out.WriteLine();
                Out.Write("<param name=\"scale\" value=\"" + Scale + "\">");
            }
            if (Salign != null) {
                Out.WriteLine();
                Out.Write("<param name=\"salign\" value=\"" + Salign + "\">");
            }
            if (Wmode != null) {                
                Out.WriteLine();
                Out.Write("<param name=\"wmode\" value=\"" + Wmode + "\">");
            }
            Out.WriteLine();
            // Menu is always written, converted to text by Support.ToString.
            Out.Write("<param name=\"menu\" value=\"" + BrileRix.Framework.Support.ToString( Menu ) + "\">");
            
            // setup parameters for embed
            Out.WriteLine();
            // The embed repeats the optional settings written as params above, each only when set.
            Out.Write("<embed ");
            Out.Write("src=\"" + toAppend.ToString() + "\" ");
            Out.Write("quality=\"high\" ");
            if (Bgcolor != null) {
                Out.Write("bgcolor=\"" + Bgcolor + "\" ");
            }
            if (Scale != null) {
                Out.Write("scale=\"" + Scale + "\" ");
            }
            if (Salign != null) {
                Out.Write("salign=\"" + Salign + "\" ");
            }
            if (Wmode != null) {
                Out.Write("wmode=\"" + Wmode + "\" ");
            }
            Out.Write("width=\"" + Width + "\" ");
            Out.Write("height=\"" + Height + "\" ");
            if (Id != null) {
                Out.Write("name=\"" + Id + "\" ");
            }
            if (Align != null) {
                Out.Write("align=\"" + Align + "\" ");
            }
            // type and pluginspage are fixed values.
            Out.Write("type=\"application/x-shockwave-flash\" ");
            Out.Write("pluginspage=\"http://www.macromedia.com/go/getflashplayer\" ");
            Out.Write(">");
            Out.WriteLine();
            Out.Write("</embed>");
            Out.DecrementIndentLevel();
            Out.WriteLine();

            Out.Write("</object>");
        }

        ///<summary>
        /// Provide default values
        ///</summary>
        private void _AP_Init()
        {
            Menu = true;
        }
    }
}
