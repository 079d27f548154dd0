using System;
using System.Collections;
using System.Text;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using StringBuilderMapping = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Awpx.Handlers
{
    /// <seealso cref="AwpxTestContainerHandler">
    /// </seealso>
   public class AwpxSelectableListHandler : AwpxPageHandler
   {
      /// <summary>
      /// An entry's Index is a position in the ordered possible list, not in the unsorted
      /// collection.
      /// </summary>
      public class Entry
      {
         public int Index;
         public string Label;
      }
      
      /// <summary>
      /// Sort the possible values based on the objects being compared using this comparator.
      /// </summary>
      internal class PossibleComparator : IComparer
	  {
		  private AwpxSelectableListHandler _AP_this;
		  string LabelProperty;
          
         IComparer LabelComparator;

		  public PossibleComparator(AwpxSelectableListHandler _AP_this, string labelProperty, IComparer labelComparator)
		  {
			  this._AP_this = _AP_this;
			  // _AP_Init nulls both fields, so it must run before the constructor arguments are
			  // assigned or they would be lost.
			  this._AP_Init();
			  this.LabelComparator = labelComparator;
			  this.LabelProperty = labelProperty;
		  }

		  public virtual int Compare(Object o1, Object o2)
         {
            try
            {
               // Labels are taken through the handler, so the comparator orders by label rather
               // than by the objects themselves.
               string s1 = _AP_this.GetLabel( o1 );
               string s2 = _AP_this.GetLabel( o2 );
               return LabelComparator.Compare( s1, s2 );
            }
            catch( AwpxException ae )
            {
               // Compare cannot throw the handler's checked-style exception, so it is rewrapped
               // with only its message.
               throw new SystemException( ae.Message );
            }
         }

		  public override bool Equals(System.Object obj)
		  {
            if( obj == this )
            {
               return true;
            }
			
            if( obj is PossibleComparator )
            {
               PossibleComparator other = ( PossibleComparator ) obj;
               // Equality uses reference comparison of the label comparators and string equality
               // of the property, matching the summed hash below.
               return LabelProperty == other.LabelProperty 
                  && LabelComparator == other.LabelComparator;
            }
            return false;
		  }
		  
		  public override System.Int32 GetHashCode()
		  {
             int hashCode = 0;
             
             if( LabelProperty != null ) 
             {
                hashCode += LabelProperty.GetHashCode();
             }
             
             if( LabelComparator != null )
             {
                hashCode += LabelComparator.GetHashCode();
             }
             
             return hashCode;
	  	   }

		  private void _AP_Init()
		  {
			  LabelProperty = null;
			  LabelComparator = null;
		  }
	  }

      //The name of the style sheet class in the current JSP context.
      private System.String StyleClass;

      //the collection of possible objects to choose from.
      private IJCollection Possible;

      //the indicies to SelectedIndices into the Possible collection for the currently selected objects.
      private int[] SelectedIndices;
      //the method to call for the value of selected entries.
      private System.String KeyProperty;
      //the method to call for the label of the selected entries.
      private System.String LabelProperty;
      //used to order the entries.
      private System.Collections.IComparer Comparator;
      //provided or null.
      private System.String IdPrefix;
      //the size of the selection box
      private int Rows;
      
      private System.String PossibleLabel;
      //the labels to use for the select lists.
      private System.String SelectedLabel;

      public AwpxSelectableListHandler() : base()
      {
    	  _AP_Init();
      }

      public override void Init()
      {
         base.Init();
         //Set the idPrefix to be the handler name.
         SetIdPrefix(GetHandlerName());
    	  
         if (GetParent() is AwpxTestContainerHandler)
         {
            // Sample data for the test container: four values plus one selected index, for
            // exercising the picker.
            Possible.Add("DVALUE");
            Possible.Add("CVALUE");
            Possible.Add("BVALUE");
            Possible.Add("AVALUE");
            // Index 2 refers to the sorted list when a comparator is set, otherwise to insertion
            // order, so here it is BVALUE.
            SelectedIndices = new int[]{2};
            SetPossibleLabel("Choices");
            SetSelectedLabel("Selected");
         }
      }
      
      public override AwpxForward DefaultHandler()
      {
         if( GetRequestContext().ConsumeAction( "doit" ))
         {
            return null;
         }

         return null;
      }

      /// <summary>
      /// Set the label to display above the list of possible entries.
      /// </summary>
      /// <param name=”label”>
      /// label to display above the possible entries.
      /// </param>
      public virtual void SetPossibleLabel(System.String possibleLabel)
      {
         this.PossibleLabel = possibleLabel;
      }
      
      /// <summary>
      /// Return the label used above the list of possible entries. 
      /// </summary>
      /// <returns>
      /// the label to display above the possible entries.
      /// </returns>
      public virtual System.String GetPossibleLabel()
      {
         return PossibleLabel;
      }
      
      /// <summary>
      /// Set the label to display above the list of selected entries.
      /// </summary>
      /// <param name=”label”>
      /// label to display above the selected entries.
      /// </param>
      public virtual void SetSelectedLabel(System.String selectedLabel)
      {
         this.SelectedLabel = selectedLabel;
      }

      /// <summary>
      /// Return the label used above the list of selected entries.
      /// </summary>
      /// <returns>       
      /// the label to display above the selected entries.
      /// </returns>
      public virtual System.String GetSelectedLabel()
      {
         return SelectedLabel;
      }

      /// <summary>
      /// Set the size of the selection box.
      /// </summary>
      /// <param name=”rows”>
      /// rows to size select list by.
      /// </param>
      public virtual void SetRows(int rows)
      {
         this.Rows = rows;
      }
      
      /// <summary>
      /// Return the size of the selection box.
      /// </summary>
      /// <returns>       
      /// rows to size the select list by.
      /// </returns>
      public virtual int GetRows()
      {
         return Rows;
      }

      /// <summary>
      /// Set the DIV element's id prefix.  The idPrefix is the prefix to all files that will identify the
      /// div elements.  The rules for DIV element ids are also the rules for idPrefixes.
      /// </summary>
      /// <param name=”idPrefix”>
      /// idPrefix the prefix for DIV element ids.
      /// </param>
      public virtual void SetIdPrefix(System.String idPrefix)
      {
         this.IdPrefix = idPrefix;
      }
      
      /// <summary>
      /// Return the DIV element id prefix.
      /// </summary>
      /// <returns>       
      /// the idPrefix: the prefix for DIV element ids.
      /// </returns>
      public virtual System.String GetIdPrefix()
      {
         return IdPrefix;
      }

      /// <summary>
      /// Set the sytle class to use on the HTML.
      /// </summary>
      /// <param name=”styleClass”>
      /// the name of the CSS style to use. [class=”...”].
      /// </param>
      public virtual void SetStyleClass(System.String styleClass)
      {
         this.StyleClass = styleClass;
      }
      
      /// <summary>
      /// Return the style class to use on the HTML.
      /// </summary>
      /// <returns>       
      /// the name of the CSS style to use [class=”...”].
      /// </returns>
      public virtual System.String GetStyleClass()
      {
         return StyleClass;
      }
      
      /// <summary>
      /// Replace the entire collection of possible values with the values from the
      /// provided collection.
      /// </summary>
      /// <param name=”possible”>
      /// the collection of possible objects.
      /// </param>
      public virtual void SetPossible(IJCollection possible)
      {
         // The collection is copied, so later changes to the caller's collection do not affect the
         // handler; selected indices are not adjusted and may now point elsewhere.
         Possible.Clear();
         Possible.AddAll(possible);
      }

      /// <summary>
      /// Return a collection of the possible entries to select form.
      /// </summary>
      /// <returns>       
      /// a collection of the possible, allowed entries.
      /// </returns>
      public virtual IJCollection GetPossible()
      {
         // Returns a copy so callers cannot change the possible values directly.
         return new JLinkedList(Possible);
      }

      /// <summary>
      /// Set the method to invoke on Possible values to get their label.
      /// </summary>
      /// <param name=”labelProperty”>
      /// the JavaBean method to get the label of the Possible object.
      /// </param>
      public virtual void SetLabelProperty(System.String labelProperty)
      {
         this.LabelProperty = labelProperty;
      }
      
      /// <summary>
      /// Return the method to invoke on Possible values to get their label.
      /// </summary>
      /// <returns>       
      /// the JavaBean method to get the label of the Possible object.
      /// </returns>
      public virtual System.String GetLabelProperty()
      {
         return LabelProperty;
      }

      /// <summary>
      /// Set the Comparator to use when ordering the possible values.
      /// </summary>
      /// <param name=”comparator”>       
      /// the comparator to use when ordering the Possible value.
      /// </param>
      public virtual void SetComparator(System.Collections.IComparer comparator)
      {
         this.Comparator = comparator;
      }
      
      /// <summary>
      /// Return the comparator used when ordering the Possible value.
      /// </summary>
      /// <returns>       
      /// the Comparator for comparing two possible objects.
      /// </returns>
      public virtual IComparer GetComparator()
      {
         return Comparator;
      }
      
      public virtual IJList GetOrderedPossible()
      {
         // Sorting happens on a copy each call; without a comparator the order is the insertion
         // order. All index lookups go through this list, so changing the comparator changes which
         // items the selected indices denote.
         IJList possible = new JArrayList( Possible );
         if (GetComparator() != null )
         {
             JCollections.Sort( possible, new PossibleComparator( this, GetLabelProperty(), GetComparator()));
         }
         return possible;
      }
      
      private bool IsSelected(int index)
      {
         // Linear scan; the selection lists are expected to be short.
         for (int i = 0; i < SelectedIndices.Length; i++)
         {
            if (index == SelectedIndices[i])
            {
               return true;
            }
         }
         return false;
      }

      public virtual IJList GetPossibleEntries()
      {
         //The possible options are all indices except those specified in the SelectedIndices list.
         IJList orderedPossible = GetOrderedPossible();
         IJList result = new JLinkedList();
         IJIterator it = orderedPossible.Iterator();
         int index = 0;
         while (it.HasNext())
         {
            Object option = it.Next();
            // The index counts every ordered item, selected or not, so it stays a valid position
            // in the ordered list.
            if (!IsSelected(index))
            {
               Entry entry = new Entry();
               entry.Index = index;
               entry.Label = GetLabel( option );
               result.Add( entry );
            }
            index ++;
         }
         return result;
      }

      public virtual IJList GetSelectedEntries()
      {
         IJList orderedPossible = GetOrderedPossible();
         IJList result = new JArrayList( SelectedIndices.Length );
         for (int i = 0; i < SelectedIndices.Length; i ++)
         {
            Entry entry = new Entry();
            entry.Index = SelectedIndices[i];
            // An index beyond the ordered list makes Get fail; indices are not checked against the
            // list size.
            entry.Label = GetLabel( orderedPossible.Get( entry.Index) );
            result.Add( entry );
         }
         return result;
      }

      protected internal virtual System.String GetLabel(System.Object entry)
      {
    	  if (GetLabelProperty() != null)
    	  {
        System.Object label;
    		  label = AwpxReflectionUtil.Get(entry, GetLabelProperty());
    		  if (label == null)
    		  {
    			  return null;
    		  }
    		  else if (label is System.String)
    		  {
    			  return (System.String) label;
    		  }
    		  else
    		  {
    			  return label.ToString();
    		  }
    	  }
    	  else
    	  {
    		  return entry.ToString();
    	  }
      }

      /// <summary>
      /// Convert the collection of selected indicies into a comma-ssparated list. 
      /// This is useful for retaining entries that are selected from one JSP call 
      /// to the next.
      /// </summary>
      /// <returns>      
      /// the indices of the currently selected entries in the Possible values.
      /// </returns>
      public virtual System.String GetSelectedIndices()
      {
         System.Text.StringBuilder sb = new System.Text.StringBuilder();
         for (int i = 0; i < SelectedIndices.Length; i ++)
         {
             if (i > 0) {
                 StringBuilderMapping.append(sb, ',');
             }
             StringBuilderMapping.append(sb, SelectedIndices[i]);
         }
         return sb.ToString();
      }

      /// <summary>
      /// Set the selected indices from a comma-separated representation.  This is useful
      /// for retaining entries that are selected from one JSP call to the next.
      /// </summary>
      /// <param name=”selectedIndices”>
      /// the indices of the currently selected entries in the Possible values
      /// </param>
      public virtual void SetSelectedIndices(System.String commaSeparatedIndices)
      {
         // Null or empty input clears the selection; a single value without a comma is parsed
         // directly.
         if (commaSeparatedIndices == null || commaSeparatedIndices.Length == 0)
         {
            SelectedIndices = new int[0];
         }
         else if (commaSeparatedIndices.IndexOf( "," ) == - 1)
         {
            SelectedIndices = new int[]{JInteger.ParseInt(commaSeparatedIndices.Trim())};
         }
         else
         {
            IJList l = new JArrayList();
            JStringTokenizer tokenizer = new JStringTokenizer( commaSeparatedIndices, "," );
            while( tokenizer.HasMoreTokens() )
            {
               // Each token is trimmed before parsing, so "1, 3" gives {1, 3}; a non-numeric token
               // makes parsing throw and leaves the old selection.
               l.Add(JInteger.ValueOf(tokenizer.NextToken().Trim()));
            }
            SelectedIndices = new int[l.Size()];
            for (int i = 0; i < l.Size(); i ++)
            {
               SelectedIndices[i] = ((JInteger) l.Get(i)).IntValue();
            }
         }
      }

      /// <summary>
      /// Convenience method to convert the collection of selected indicies into a list 
      /// of the corresponding selected possible values. 
      /// </summary>
      /// <returns>    
      /// the currently selected possible values.
      /// </returns>
      public virtual IJList GetSelected()
      {
         IJList orderedPossible = GetOrderedPossible();
         IJList result = new JArrayList(SelectedIndices.Length);
         for (int i = 0; i < SelectedIndices.Length; i ++)
         {
            result.Add(orderedPossible.Get(SelectedIndices[i]));
         }
         return result;
      }
      
      /// <summary>
      /// Convenience method to set the currently selected items from the provided 
      /// IJList preset with the actual possible values.
      /// </summary>
      /// <param name=”selected”>
      /// the currently selected values.
      /// </param>
      public virtual void SetSelected(IJList selected)
      {
         if( selected == null )
         {
            SelectedIndices = new int[0];
         }
         else
         {
            IJList o = GetOrderedPossible();
            // The array is sized to the whole input list and cut to the values found.
            SelectedIndices = new int[ selected.Size() ];
            IJIterator it = selected.Iterator();
            int dest = 0;
            while( it.HasNext() )
            {
               System.Object s = it.Next();
               // Matching relies on the list's IndexOf equality; when labels are passed from
               // SetSelectedLabelsCommaSeparated, only possible values that equal their label
               // string match.
               int index = o.IndexOf(s);
               if (index != -1)
               {
                  SelectedIndices[dest] = index;
                  dest ++;
               }
            }
            Array.Resize(ref SelectedIndices, dest);
         }
      }

      /// <summary>
      /// Convert the collection of selected indicies into a comma-ssparated list of labels.
      /// This is useful for retaining entries that are selected from one JSP call to the next
      /// in a way that cannot be changed when options are reloaded for a manual page refresh.
      /// </summary>
      /// <returns>       
      /// a comma-separated string of imports
      /// </returns>
      public virtual System.String GetSelectedLabelsCommaSeparated()
      {
         System.Text.StringBuilder sb = new System.Text.StringBuilder();
         IJList selectedValues = GetSelectedEntries();
         for( int i = 0, count = selectedValues.Size(); i < count; i ++)
         {
            if (i > 0)
            {
                StringBuilderMapping.append(sb, ",");
            }
            System.String label = ((Entry) selectedValues.Get( i)).Label;
            // Labels containing commas are not escaped, so they split into several values when
            // parsed back.
            StringBuilderMapping.append(sb, label);
         }
         return sb.ToString();
      }

      /// <summary>
      /// Set the selected entries from a comma-sepqrated list of labels.
      /// This is useful for retaining entries that are selected from one JSP call to the next
      /// in a way that cannot be changed when options are reloaded for a manual page refresh.
      /// </summary>
      /// <param name=”selectedLabels”>
      /// a comma-separated string of imports
      /// </param>
      public virtual void SetSelectedLabelsCommaSeparated(System.String labels)
      {
         IJList labelList = ParseCommaSeparatedString( labels );
        
         SetSelected( labelList );
      }
      
      /// <summary>
      /// Parse the comma-delimited String into an IJList of its parts.
      /// </summary>
      /// <param name=”separatedString”>
      /// a comma-delimited string
      /// </param>
      /// <returns>       
      /// An IJList of the labels (but not and null Strings)
      /// </returns>
      public static IJList ParseCommaSeparatedString(System.String separatedString)
      {
         IJList strings = new JArrayList();
         if (separatedString != null && separatedString.Length != 0) 
         {
            // A string without commas yields one trimmed item; empty tokens between commas may be
            // skipped by the tokenizer.
            if (separatedString.IndexOf( "," ) == - 1)
            {
               strings.Add(separatedString.Trim());
            }
            else 
            {
               JStringTokenizer tokenizer = new JStringTokenizer( separatedString, "," );
               while( tokenizer.HasMoreTokens() )
               {
                  strings.Add(tokenizer.NextToken().Trim());
               }
            }
         }
         return strings;
      }
      private void _AP_Init()
      {
    	  this.SelectedIndices = new int[0];
    	  // The selection box shows 8 rows unless SetRows changes it.
    	  this.Rows = 8;
    	  this.PossibleLabel = "";
    	  this.SelectedLabel = "";
    	  // Called from the constructor, so an override of GetDefaultStyleClass runs before
    	  // subclass fields are initialised.
    	  StyleClass = GetDefaultStyleClass();
    	  Possible = new JLinkedList();
    	  KeyProperty = null;
    	  LabelProperty = null;
    	  Comparator = null;
    	  IdPrefix = null;
      }
   }
}
