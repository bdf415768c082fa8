/*
 * Describes one scene's ad layout: a scene holds groups, each with editions, texture names, an ad
 * rectangle and its slots, and each slot names its scene object and lists rectangle corners. The
 * same classes serve XmlSerializer and protobuf-net, so every field carries an XML mapping and a
 * fixed ProtoMember number.
 */
namespace Ads
{
    using ProtoBuf;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A scene's ad layout, read from XML or from protobuf.
    /// </summary>
    [XmlType("AdScene"), ProtoContract]
    public class XmlAdScene
    {
        /// <summary>
        /// ProtoMember numbers identify the fields on the wire, so renumbering any of them breaks
        /// reading existing .protobuf.bytes layouts.
        /// </summary>
        [XmlArray, XmlArrayItem("Group"), ProtoMember(1)]
        public List<XmlAdGroup> Groups = new List<XmlAdGroup>();
    }

    [XmlType("AdGroup"), ProtoContract]
    public class XmlAdGroup
    {
        [XmlAttribute, ProtoMember(1)]
        public float AdrectU0;
        [XmlAttribute, ProtoMember(2)]
        public float AdrectV0;
        [XmlAttribute, ProtoMember(3)]
        public float AdrectU1;
        [XmlAttribute, ProtoMember(4)]
        public float AdrectV1;
        [XmlArray, XmlArrayItem("Edition"), ProtoMember(5)]
        public List<string> Editions = new List<string>();
        [XmlArray, XmlArrayItem("Texture"), ProtoMember(6)]
        public List<string> Textures = new List<string>();
        [XmlAttribute, ProtoMember(7)]
        public int Id;
        [XmlAttribute, ProtoMember(8)]
        public string Name;
        /// <summary>
        /// AdsTests show that a group with this set has its slots held inactive with their
        /// renderers off.
        /// </summary>
        [XmlAttribute, ProtoMember(9)]
        public bool Removeable;
        [XmlArray, XmlArrayItem("Slot"), ProtoMember(10)]
        public List<XmlAdSlot> Slots = new List<XmlAdSlot>();
    }

    [XmlType("AdSlot"), ProtoContract]
    public class XmlAdSlot
    {
        /// <summary>
        /// "parent|...|scene|name", as AdManager.LoadSceneAds keys the scene's objects.
        /// </summary>
        [XmlAttribute, ProtoMember(1)]
        public string ObjectName;
        [XmlAttribute, ProtoMember(2)]
        public int Id;
        [XmlAttribute, ProtoMember(3)]
        public bool DebugDrawAdRects;
        /// <summary>
        /// x, y, z of each corner, four corners per ad rectangle.
        /// </summary>
        [XmlArray, XmlArrayItem("F"), ProtoMember(4)]
        public List<float> AdRects = new List<float>();
    }
}
