/*
 * Attribute that keeps the platform values passed to its constructor, or an empty array when none
 * are given.
 */
using System;

namespace Common
{
	public class PlatformsAttribute:Attribute 
	{
		public MagicPlatform[] Platforms;

		public PlatformsAttribute(params MagicPlatform[] platforms)
		{
			Platforms = platforms;
		}
	}
}
