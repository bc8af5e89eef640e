/*
 * A plain List of Effect instances that adds no members of its own.
 */
using System.Collections.Generic;

namespace PelbeTro.Graphics.Imaging
{
	public class EffectCollection : List<Effect>
	{	
    }
}
