/*
 * A last-in-first-out stack built on JArrayList. The end of the list is the top, so pushes and
 * pops touch only the last slot.
 */
using System; 

namespace BrileRix.Framework.Util 
{ 
   public class JStack : JArrayList, ICloneable 
   { 
      private const int EMPTY = -1; 

      public JStack() : base() 
      { 
      } 

      protected JStack(int size) : base(size) 
      { 
      } 

      public override Object Clone() 
      { 
         JStack clone = new JStack(this.size); 
         Array.Copy((Array) this.array, (Array) clone.array, this.size); 
         clone.size = this.size; 

         return base.Clone(); 
      } 

      public virtual bool Empty() 
      { 
         if (this.size > 0) 
            return false; 

         return true; 
      } 

      public virtual Object Push(Object item) 
      { 
         this.Add(item); 
         return item; 
      } 

      public virtual Object Pop() 
      { 
         checkIfEmpty(); 
         // Pop and Peek check for an empty stack first, so they throw JEmptyStackException instead
         // of reaching an index of -1.
         return this.Remove(this.size - 1);
      } 

      public virtual Object Peek() 
      { 
         checkIfEmpty(); 
         return this.Get(this.size - 1); 
      } 

      public virtual int Search(Object obj) 
      { 
         // The result is the 1-based distance from the top. With 5 items and the match at index 4
         // it returns 1, and at index 0 it returns 5. A miss returns LastIndexOf's -1, which
         // equals EMPTY.
         int index = this.LastIndexOf(obj); 

         if (index == JStack.EMPTY) 
            return index; 

         return this.size - index; 
      } 
    
      private void checkIfEmpty() 
      { 
         if (this.size <= 0) 
            throw new JEmptyStackException(); 
      } 
   } 

} 
