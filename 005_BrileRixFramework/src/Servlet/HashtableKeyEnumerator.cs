using System.Collections;
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Servlet
{
	/// <summary>
	/// Yields dictionary keys; NextElement advances first, and reading Key past the end throws.
	/// </summary>
	public class HashtableKeyEnumerator : IJEnumerator
	{
		private IDictionaryEnumerator m_attrEnum;
		private bool m_hasMore;

		public HashtableKeyEnumerator(IDictionaryEnumerator attrEnum)
		{
			m_attrEnum = attrEnum;
		}

		public bool HasMoreElements()
		{
			return m_hasMore;
		}

		public object NextElement()
		{
			Move();
			return m_attrEnum.Key;
		}

		private void Move()
		{
			m_hasMore = m_attrEnum.MoveNext();
		}
	}
}
