/*
 * A List<Sprite> with no added members, so it starts empty like any list.
 */
using System.Collections.Generic;

namespace Nucleon 
{
	public class SpriteCollection : List<Sprite>
	{
		public SpriteCollection()
		{
		}
	}
}
