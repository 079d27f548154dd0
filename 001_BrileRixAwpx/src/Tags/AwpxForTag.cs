using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Tags
{
	/// <summary>
	/// TagLib: awpx.for Implementation
	/// </summary>
    /// 
    /// <seealso cref="AwpxForTag"/>
    public class AwpxForTag : AwpxBaseTag
    {
        /// <summary> 
        /// getIteratorId
        /// </summary>
        /// <returns> Object -- iteratorId
        /// 
        /// </returns>
        public virtual System.Object GetIteratorId()
        {
            return this.IteratorObj;
        }

        /// <summary> 
        /// setIteratorId
        /// </summary>
        /// <params> Object -- value
        /// 
        /// </params>
        public virtual void SetIteratorId(System.Object value)
        {
            this.IteratorObj = value;
        }

        /// <summary> 
        /// getCollectionId
        /// </summary>
        /// <returns> Object -- collectionId
        /// 
        /// </returns>
        public virtual System.Object GetCollectionId()
        {
            return this.CollectionObj;
        }

        /// <summary> 
        /// setCollectionId
        /// </summary>
        /// <params> Object -- value
        /// 
        /// </params>
        public virtual void SetCollectionId(System.Object value)
        {
            this.CollectionObj = value;
        }

        /// <summary> 
        /// getElementId
        /// </summary>
        /// <returns> String -- elementId
        /// 
        /// </returns>
        public virtual System.String GetElementId()
        {
            return this.ElementId;
        }

        /// <summary> 
        /// setElementId
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetElementId(System.String value)
        {
            this.ElementId = value;
        }

        /// <summary> 
        /// getStart
        /// </summary>
        /// <returns> int -- start
        /// 
        /// </returns>
        public virtual int GetStart()
        {
            return this.Start;
        }

        /// <summary> 
        /// setStart
        /// </summary>
        /// <params> int -- value
        /// 
        /// </params>
        public virtual void SetStart(int value)
        {
            this.Start = value;
            this.StartSet = true;
            this.ParmsSet = true;
        }

        /// <summary> 
        /// getEnd
        /// </summary>
        /// <returns> int -- end
        /// 
        /// </returns>
        public virtual int GetEnd()
        {
            return this.End;
        }

        /// <summary> 
        /// setEnd
        /// </summary>
        /// <params> int -- value
        /// 
        /// </params>
        public virtual void SetEnd(int value)
        {
            this.End = value;
            this.EndSet = true;
            this.ParmsSet = true;
        }

        /// <summary> 
        /// getIncrement
        /// </summary>
        /// <returns> int -- increment
        /// 
        /// </returns>
        public virtual int GetIncrement()
        {
            return this.Increment;
        }

        /// <summary> 
        /// setIncrement
        /// </summary>
        /// <params> int -- value
        /// 
        /// </params>
        public virtual void SetIncrement(int value)
        {
            this.Increment = value;
            this.ParmsSet = true;
        }

        /// <summary>
        /// Evaluates the tag and processes nested instances of its body content
        /// and tag classes.
        /// </summary>
        public override void Execute()
        {
            // The collection and iterator attributes are mutually exclusive.
            if (GetCollectionId() != null && GetIteratorId() != null)
                throw new TagEngineException(PageContext.GetTextOrKey("for-collection-iterator-conflict"));

            if (GetIteratorId() != null)
            {
                // The iterator is drained into a list once, so it is consumed and then walked as a
                // plain collection with indexes.
                IJCollection collection = new JLinkedList();
                IJIterator iter  = (IJIterator)IteratorObj;
                while (iter.HasNext())
                {
                    collection.Add(iter.Next());
                }
                CollectionObj = collection;
            }

            // check the collection type
            if (!(this.CollectionObj is IJCollection) &&
                !(this.CollectionObj is IJMap) &&
                !(this.CollectionObj is System.Object[]))
                throw new TagEngineException(PageContext.GetTextOrKey("for-bad-class", new System.Object[]{GetAttributeValue("collectionId"), CollectionObj.GetType().FullName}));

            System.Object obj = PageContext.GetPageObject(ElementId);

            // make sure the variable doesn't already exist
            if (obj != null)
                throw new TagEngineException(PageContext.GetTextOrKey("for-element-already-def", new System.Object[]{obj}));

            // handle List/array iteration
            if (this.CollectionObj is IJList || this.CollectionObj is System.Object[])
            {
                // length of array
                IJList jList = null;
                System.Object[] array = null;
                int length = 0;

                if (this.CollectionObj is IJList)
                {
                    jList = (IJList)this.CollectionObj;
                    length = jList.Size();
                }
                else
                {
                    array = (System.Object[])this.CollectionObj;
                    length = array.Length;
                }

                // An empty list or array renders nothing and skips all range checks, including the
                // zero-increment check.
                if (length > 0)
                {
                    // make sure that the optional parameters were either not set 
                    // or set with valid values
                    if (Increment == 0)
                        throw new TagEngineException(PageContext.GetTextOrKey("for-increment-zero"));

                    // max element offset in array collectionId         
                    int max = length - 1;

                    // calculate value of "Start" attribute if not defined
                    // if "Increment" is negative, this defaults to "max"
                    if (!StartSet)
                    {
                        // Defaults follow the direction: a positive increment walks 0 to max and a
                        // negative one walks max down to 0, e.g. 5 items with increment -2 visit
                        // 4, 2, 0.
                        if (Increment > 0)
                        {
                            Start = 0;
                        }
                        else
                        {
                            Start = max;
                        }
                    }
                    // calculate value of "End" attribute if not defined
                    // if "Increment" is negative, this defaults to 0
                    if (!EndSet)
                    {
                        if (Increment > 0)
                        {
                            End = max;
                        }
                        else
                        {
                            End = 0;
                        }
                    }

                    // validate Start
                    if (Start < 0 || Start > max)
                        throw new TagEngineException(PageContext.GetTextOrKey("for-bad-value", new System.Object[]{"start", new JInteger(Start), new JInteger(max)}));

                    // validate End
                    if (End < 0 || End > max)
                        throw new TagEngineException(PageContext.GetTextOrKey("for-bad-value", new System.Object[]{"end", new JInteger(End), new JInteger(max)}));

                    if (Increment > 0)
                    {
                        // A positive step needs end >= start, otherwise the loop would never run.
                        if (End < Start)
                            throw new TagEngineException(PageContext.GetTextOrKey("for-bad-pos-increment", new System.Object[]{new JInteger(End), new JInteger(Start)}));

                        // interate through list elements
                        for (int i = Start; i <= End; i += Increment)
                        {
                            if (jList != null)
                            {
                                obj = jList.Get(i);
                            }
                            else
                            {
                                obj = array[i];
                            }
                            SetElementAndIndex(ElementId, i, obj);

                            Out.Write("<!-- Iterating: Index=" + i + " Element=" + AwpxHtmlUtils.UrlEncode(Support.ToString(obj)) + " -->");
                            this.PageContext.ProcessContent();
                        }
                    }
                    else
                    {
                        // A negative step needs end <= start.
                        if (End > Start)
                            throw new TagEngineException(PageContext.GetTextOrKey("for-bad-neg-increment", new System.Object[]{new JInteger(End), new JInteger(Start)}));

                        // interate through list elements
                        for (int i = Start; i >= End; i += Increment)
                        {
                            if (jList != null)
                            {
                                obj = jList.Get(i);
                            }
                            else
                            {
                                obj = array[i];
                            }
                            SetElementAndIndex(ElementId, i, obj);

                            Out.Write("<!-- Iterating: Index=" + i + " Element=" + AwpxHtmlUtils.UrlEncode(Support.ToString(obj)) + " -->");
                            this.PageContext.ProcessContent();
                        }
                    }

                    ClearElement(ElementId);
                }
            }
            else // handle Map/Collection iteration
            {
                // check the optional parameters
                if (ParmsSet)
                    throw new TagEngineException(PageContext.GetTextOrKey("for-bad-list-args", new System.Object[]{CollectionObj.GetType().FullName}));

                // handle Map iteration
                if (this.CollectionObj is IJMap)
                {
                    IJMap map = (IJMap)this.CollectionObj;
                    IJIterator it = map.EntrySet().Iterator();
                    while (it.HasNext())
                    {
                        IJMap_Entry entry = (IJMap_Entry)it.Next();
                        obj = entry.GetValue();
                        System.Object key = entry.GetKey();
                        // Only string keys are published, URL-encoded, as elementId_key; for other
                        // keys only the value is set and no key variable is written.
                        if (key is System.String)
                        {
                            System.String keyValue = AwpxHtmlUtils.UrlEncode((System.String)key);
                            SetElementAndKey(ElementId, keyValue, obj);
                        }
                        else
                        {
                            PageContext.SetPageObject(ElementId, obj);
                        }
            
                        Out.Write("<!-- Iterating: Element=" + AwpxHtmlUtils.UrlEncode(Support.ToString(obj)) + " -->");
                        this.PageContext.ProcessContent();
                    }
                    ClearElement(ElementId);
                }
                else // must be handling Collection iteration
                {
                    // interate through Collection elements
                    IJCollection collection = (IJCollection)this.CollectionObj;
                    IJIterator it = collection.Iterator();
                    // Collections have no positions of their own, so the index is a running count
                    // from 0.
                    for (int index = 0; it.HasNext(); ++index)
                    {
                        obj = it.Next();
                        SetElementAndIndex(ElementId, index, obj);

                        Out.Write("<!-- Iterating: Element=" + AwpxHtmlUtils.UrlEncode(Support.ToString(obj)) + " -->");
                        this.PageContext.ProcessContent();
                    }
                    ClearElement(ElementId);
                }
            }
        }

        /// <summary>
        /// Set the iterator element id, the key name, and the previous element name 
        /// in the page context. This saves the previous element id and adds the
        /// key name to the page context in case iteration over maps is nested. 
        /// computeName will resolve the key name when an element is referenced 
        /// using the elementId.
        /// 
        /// </summary>
        /// <param name="elementId">id in page context for the iterator 
        /// </param>
        /// <param name="key">map key associated with the iterator element 
        /// </param>
        /// <param name="value">iterator element value
        /// 
        /// </param>
        private void SetElementAndKey(System.String elementId, System.String key, System.Object value)
        {
            // Whatever elementId held before this step is saved as elementId_previous; on the
            // first step that is null because the name was checked unset.
            System.Object previousValue = PageContext.GetPageObject(elementId);
            PageContext.SetPageObject(elementId, value);
            PageContext.SetPageObject(GetKeyName(elementId), key);
            PageContext.SetPageObject(GetPreviousName(elementId), previousValue);
        }

        /// <summary>
        /// Set the iterator element id, the index name, and the previous element name 
        /// in the page context. This saves the previous element id and adds the
        /// index name to the page context in case iteration over collections is
        /// nested. computeName will resolve the index name when an element is 
        /// referenced using the elementId.
        /// 
        /// </summary>
        /// <param name="elementId">id in page context for the iterator 
        /// </param>
        /// <param name="index">the current iteration count 
        /// </param>
        /// <param name="value">iterator element value
        /// 
        /// </param>
        private void SetElementAndIndex(System.String elementId, int index, System.Object value)
        {
            System.Object previousValue = PageContext.GetPageObject(elementId);
            PageContext.SetPageObject(elementId, value);
            PageContext.SetPageObject(GetIndexName(elementId), new JInteger(index));
            PageContext.SetPageObject(GetPreviousName(elementId), previousValue);
        }

        /// <summary>
        /// The iterator element, the index name, the key name, and the previous 
        /// element name are cleared from the page context.
        /// 
        /// </summary>
        private void ClearElement(System.String elementId)
        {
            // Removes all four names so the element id can be reused by a later loop on the page.
            PageContext.RemovePageObject(elementId);
            PageContext.RemovePageObject(GetIndexName(elementId));
            PageContext.RemovePageObject(GetKeyName(elementId));
            PageContext.RemovePageObject(GetPreviousName(elementId));
        }

        /// <summary>
        /// Converts the element id to an index name for storing index in the page 
        /// context while iterating over collections.
        /// 
        /// </summary>
        /// <param name="elementId">id used by nested tags to reference elements
        /// 
        /// </param>
        private System.String GetIndexName(System.String elementId)
        {
            return Support.ToString(elementId) + "_index";
        }

        /// <summary>
        /// Converts the element id to a previous name for storing the previous
        /// object associated with the element id in the page context while 
        /// iterating over Lists or Collections.
        /// 
        /// </summary>
        /// <param name="elementId">id used by nested tags to reference elements
        /// 
        /// </param>
        private System.String GetPreviousName(System.String elementId)
        {
            return Support.ToString(elementId) + "_previous";
        }

        /// <summary>
        /// Creates a key name for storing keys in the page context while iterating
        /// over Maps.
        /// 
        /// </summary>
        /// <param name="elementId">id used by nested tags to reference elements
        /// 
        /// </param>
        private System.String GetKeyName(System.String elementId)
        {
            return Support.ToString(elementId) + "_key";
        }

        #region Variables
        private System.Object CollectionObj;
        private System.Object IteratorObj;
        private System.String ElementId;
        private bool ParmsSet;
        private bool StartSet;
        private bool EndSet;
        private int Start;
        private int End;
        private int Increment = 1;
        #endregion
	} //-- AwpxForTag
}
