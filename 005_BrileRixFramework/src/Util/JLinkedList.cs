/*
 * A circular doubly linked list built around one sentinel Link, head, whose val is null: head.next
 * is the first element, head.previous is the last, and an empty list has head linked to itself.
 * Positional work inherited from BaseSequentialList goes through the LinkListIter that
 * ListIterator(int) creates. Only the iterator's Add and Remove splice links and change size and
 * modCount. Each iterator copies modCount when it is built and again after each of its own edits,
 * and calls checkModCount before it moves or edits.
 */
namespace BrileRix.Framework.Util

{
using System;

[Serializable()] public class JLinkedList : BaseSequentialList
{
	[Serializable()] internal class Link {
		internal Link  previous,next;
		internal Object val;
		
		public Link(Object val) {
			this.val = val;
		}
		
		public Link(Object val,Link previous,Link next) {
			this.val = val;
			this.previous = previous;  
			this.next = next;
		}
		
	} // internal class Link


	// internal cursor class
	internal class LinkListIter: BaseList.IterBase, IJListIterator 
	{
		/// <summary>
		/// This is the link most recently returned by Next or Previous. Add and Remove set it to
		/// null, so Set and Remove need a fresh move before they can be used again.
		/// </summary>
		private Link current;
		private Link next;
		private Link previous;
		private int nextIndex;
		private int previousIndex;
		private JLinkedList linkedList;

		internal LinkListIter(JLinkedList list, int index) : base(list)
		{
			linkedList = list;
			modCount = linkedList.modCount;
			// Find returns the link that Next would return first. For index == size this is head,
			// which puts the cursor past the end.
			next = Find(index);
			previous = next.previous;
			nextIndex=index;
			previousIndex=index-1;
		}


		public virtual void Add(Object o)
		{
			checkModCount();
			// The new link goes between next.previous and next, so a following Next still returns
			// the same element. With cursor indices 2/1, the new element takes index 2 and the
			// indices become 3/2.
			Link newLink = new Link(o,next.previous,next);
			next.previous.next=newLink;
			next.previous=newLink;
			previous=newLink;
			previousIndex++;
			nextIndex++;
			current = null;
			modCount = ++linkedList.modCount;
			linkedList.size++;
		}
		
		public virtual bool HasNext()
		{
			checkModCount();
			// Reaching the sentinel means no elements remain in this direction.
			return next!=linkedList.head;			
		}

		public virtual bool HasPrevious()
		{
			checkModCount();
			return previous!=linkedList.head;
		}

		// never returns a link
		public virtual Object Next()
		{
			checkModCount();
			if(next == linkedList.head)
			{
				current = null;
				throw new InvalidOperationException("Iterator past end");
			}			
			current = next;
			next = next.next;
			previous = current;
			nextIndex++;
			previousIndex++;
			return current.val;
		}

		public virtual int NextIndex()
		{
			return nextIndex;
		}

		public virtual Object Previous()
		{
			checkModCount();
			if(previous == linkedList.head)
			{
				current = null;
				throw new InvalidOperationException("Iterator before beginning");
			}
			current = previous;
			previous = previous.previous;
			next = current;
			nextIndex--;
			previousIndex--;
			return current.val;
		}

		public virtual int PreviousIndex()
		{
			return previousIndex;
		}

		public virtual void Remove()
		{
			checkModCount();
			checkCurrent();
			// After Next, previous is the removed link, so the cursor slides back and both indices
			// drop by one. After Previous, next is the removed link, so next steps past it and the
			// indices stay the same.
			if(previous == current)
			{
				previous = previous.previous;
				previousIndex--;
				nextIndex--;
			}
			else
			{
				next = next.next;
			}
			previous.next=next;
			next.previous=previous;
			current = null;
			modCount = ++linkedList.modCount;
			linkedList.size--;
		}
	
		public void Set(Object o)
		{
			checkModCount();
			checkCurrent();
			current.val = o;
		}
		
		protected void checkCurrent()
		{
			if(current == null)
			{
				throw new InvalidOperationException("Iterator hs no current object");
			}
		}
		
		private Link Find(int index)
		{
			if(index < 0 || index > linkedList.size)
			{
				throw new IndexOutOfRangeException("invalid index " + index);
			}
			Link pos;
			int c;
			// Find walks from whichever end is nearer. With size 5 and index 4 it takes one
			// backward step from head and lands on the last link. With index 5 it takes no steps
			// and returns head.
			if(index<linkedList.size/2)
			{
				pos = linkedList.head.next;
				// The loop body runs index times, starting from the first element.
				for(c=0;c++<index;pos=pos.next);
			}
			else
			{
				pos = linkedList.head;
				int i = linkedList.size - index;
				for(c=0;c++<i;pos=pos.previous);
			}
			return pos;
		}
		
	} // end class LinkListIter
	
	
	
  // end of inner class
  private Link head;
  private int size;

  public JLinkedList()
  {
  	head = new Link(null);
  	// The sentinel links to itself, so even an empty list has non-null neighbours for the iterator
  	// to splice between.
  	head.next=head.previous=head;
  }

  public JLinkedList(IJCollection c) : this() 
  {
  	// The list starts empty, so this cursor sits on head, and each Add inserts before head, which
  	// keeps c's iteration order.
  	IJListIterator it = ListIterator();
  	IJIterator iter = c.Iterator();
  	while(iter.HasNext())
  	{
  		it.Add(iter.Next());
  	}
  }

  public virtual void  AddFirst(Object o)
  {
  	Add(0,o);
  }
  
  public virtual void  AddLast(Object o)
  {
  	Add(o);
  }
  
  public virtual Object  GetFirst()
  {
  	return Get(0);
  }
  
  public virtual Object  GetLast()
  {
  	return Get(size - 1);
  }
  
  public override IJListIterator ListIterator(int i)
  {
  	return new LinkListIter(this, i);
  }
  
  public virtual Object  Clone()
  {
	JLinkedList clone = new JLinkedList((IJCollection) this);
	return clone;
	}
  
  public virtual Object  RemoveFirst()
  {
	return Remove(0);
	}
  
  public virtual Object  RemoveLast()
  {
  	return Remove(size-1);
  }

  public override int  Size()
  {
	return size;
  }

} // end class jLinkedList 

} // end namespace BrileRix.framework.util
