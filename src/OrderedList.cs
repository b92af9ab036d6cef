/*
 * Subclasses List<T> without adding behaviour; the parameterless constructor starts an empty list.
 */
using System.Collections.Generic;

namespace Nucleon 
{
	public class OrderedList<T> : List<T>
	{
		public OrderedList()
		{
		}
	}
}
