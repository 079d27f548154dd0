using System.Collections;
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Servlet
{
	/// <summary>
	/// Yields dictionary keys; the enumerator is advanced one step ahead, and reading Key past the end throws.
	/// </summary>
	public class HashtableKeyEnumerator : IJEnumerator
	{
		private IDictionaryEnumerator m_attrEnum;
		private bool m_hasMore;

		public HashtableKeyEnumerator(IDictionaryEnumerator attrEnum)
		{
			m_attrEnum = attrEnum;
			Move();
		}

		public bool HasMoreElements()
		{
			return m_hasMore;
		}

		public object NextElement()
		{
			object key = m_attrEnum.Key;
			Move();
			return key;
		}

		private void Move()
		{
			m_hasMore = m_attrEnum.MoveNext();
		}
	}
}
