using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Utils;

namespace BrileRix.Awpx.Tags
{ 
    /// <summary>
	/// TagLib: awpx.forTable Implementation
	/// </summary>
    /// 
    /// <seealso cref="AwpxForTableTag"/>
    public class AwpxForTableTag : AwpxBaseTag
    {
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
        /// getRowId
        /// </summary>
        /// <returns> String -- rowId
        /// 
        /// </returns>
        public virtual System.String GetRowId()
        {
            return this.RowId;
        }

        /// <summary> 
        /// setRowId
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetRowId(System.String value)
        {
            this.RowId = value;
        }

        /// <summary> 
        /// getColumns
        /// </summary>
        /// <returns> int -- columns
        /// 
        /// </returns>
        public virtual int GetColumns()
        {
            return this.Columns;
        }

        /// <summary> 
        /// setColumns
        /// </summary>
        /// <params> int -- value
        /// 
        /// </params>
        public virtual void SetColumns(int value)
        {
            this.Columns = value;
        }

        /// <summary> 
        /// getWrap
        /// </summary>
        /// <returns> String -- wrap
        /// 
        /// </returns>
        public virtual System.String GetWrap()
        {
            return this.Wrap;
        }

        /// <summary> 
        /// setWrap
        /// </summary>
        /// <params> String -- value
        /// 
        /// </params>
        public virtual void SetWrap(System.String value)
        {
            this.Wrap = value;
        }

        /// <summary>
        /// Evaluates the tag and processes nested instances of its body content
        /// and tag classes.
        /// </summary>
        public override void Execute()
        {
            // check the collection type
            if (!(this.CollectionObj is IJCollection) && !(this.CollectionObj is System.Object[]))
                throw new TagEngineException(PageContext.GetTextOrKey("forTable-bad-class", new System.Object[]{GetAttributeValue("collectionId"), CollectionObj.GetType().FullName}));

            // Read before any validation, but only acted on after the columns and wrap checks, so
            // a bad attribute is reported ahead of a name clash.
            System.Object obj = PageContext.GetPageObject(ElementId);

            int rows = 0;

            // check the number of columns
            if (Columns < 1)
                throw new TagEngineException(PageContext.GetTextOrKey("forTable-bad-columns", new System.Object[]{new JInteger(Columns)}));

            // check the "wrap" attribute
            bool wrapAcross;
            if (Wrap.Equals("across"))
                wrapAcross = true;
            else if (Wrap.Equals("down"))
                wrapAcross = false;
            else
                throw new TagEngineException(PageContext.GetTextOrKey("forTable-bad-wrap", new System.Object[]{Wrap}));

            // make sure the variable doesn't already exist
            if (obj != null)
                throw new TagEngineException(PageContext.GetTextOrKey("forTable-element-already-def", new System.Object[]{obj}));

            IJList list = null;
            bool needCleanup = false;

            if (CollectionObj is IJList)
            {
                list = (IJList)CollectionObj;
                // Only lists and arrays publish a _index variable for each cell; items copied from
                // a plain collection get none.
                needCleanup = true;
            }
            else if (CollectionObj is System.Object[])
            {
                // create a List instance from the CollectionObj array
                System.Object[] array = (System.Object[])CollectionObj;

                list = new JArrayList();
                needCleanup = true;

                for (int i = 0; i < array.Length; ++i)
                    list.Add(array[i]);
            }
            else // CollectionObj is not a List so must be a Collection
            {
                // create a List instance from the CollectionObj collection
                IJCollection collection = (IJCollection)CollectionObj;

                list = new JArrayList();

                IJIterator it = collection.Iterator();
                while (it.HasNext())
                {
                    list.Add(it.Next());
                }
            }

            // calculate number of rows
            rows = (list.Size() + Columns - 1) / Columns;

            if (wrapAcross)
            {
                for (int row = 1; row <= rows; ++row)
                {
                    IJList colList = new JArrayList(Columns);

                    for (int col = 1; col <= Columns; ++col)
                    {
                        // Across fills row by row: with 3 columns, row 2 col 1 is offset 3.
                        int offset = ((row - 1) * Columns) + (col - 1);
                        if (offset < list.Size())
                        {
                            obj = list.Get(offset);
                            colList.Add(obj);
                            // Each cell is exposed as elementId_col1, elementId_col2 and so on,
                            // numbered from 1.
                            PageContext.SetPageObject(Support.ToString(ElementId) + "_col" + col, obj);

                            if (needCleanup)
                                PageContext.SetPageObject(Support.ToString(ElementId) + "_col" + col + "_index", new JInteger(offset));
                        }
                        else // fill in so each row has the same number of columns
                        {
                            // Padding cells are set to null so a value from the previous row does
                            // not carry into a short last row.
                            colList.Add(null);
                            PageContext.SetPageObject(Support.ToString(ElementId) + "_col" + col, null);
                        }
                    }

                    if (GetRowId() != null)
                        PageContext.SetPageObject(RowId, colList);

                    Out.Write("<!-- Iterating: Row=" + row + " -->");
                    // The body runs once per row, after all column variables for that row are set.
                    this.PageContext.ProcessContent();
                }
            }
            else
            {
                for (int row = 1; row <= rows; ++row)
                {
                    IJList colList = new JArrayList(Columns);

                    for (int col = 1; col <= Columns; ++col)
                    {
                        // Down fills column by column: with 3 rows, row 1 col 2 is offset 3, so
                        // each column holds a run of consecutive items.
                        int offset = ((col - 1) * rows) + (row - 1);
                        if (offset < list.Size())
                        {
                            obj = list.Get(offset);
                            colList.Add(obj);
                            PageContext.SetPageObject(Support.ToString(ElementId) + "_col" + col, obj);

                            if (needCleanup)
                                PageContext.SetPageObject(Support.ToString(ElementId) + "_col" + col + "_index", new JInteger(offset));
                        }
                        else // fill in so each row has the same number of columns
                        {
                            colList.Add(null);
                            PageContext.SetPageObject(Support.ToString(ElementId) + "_col" + col, null);
                        }
                    }

                    if (GetRowId() != null)
                        PageContext.SetPageObject(RowId, colList);

                    Out.Write("<!-- Iterating: Row=" + row + " -->");
                    this.PageContext.ProcessContent();
                }
            }

            // clear row
            if (GetRowId() != null)
                PageContext.RemovePageObject(RowId);

            // clear columns
            for (int col = 1; col <= Columns; ++col)
            {
                // Only the _colN variables are removed; any _index variables set above stay in the
                // page context after the tag ends.
                PageContext.RemovePageObject(Support.ToString(ElementId) + "_col" + col);
            }
        } //-- execute

        #region Variables
        private System.Object CollectionObj;
        private System.String ElementId;
        private System.String RowId;
        private int Columns;
        private System.String Wrap;
        #endregion
    } //-- AwpxForTableTag
}
