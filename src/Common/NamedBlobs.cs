/*
 * Protobuf contract that stores string names as field 1 and byte arrays as field 2.
 */
using ProtoBuf;

namespace Common
{
	[ProtoContract]
	public class NamedBlobs
	{
		[ProtoMember( 1 )]
		public string[] Names;

		[ProtoMember( 2 )]
		public byte[][] Data;
	}
}
