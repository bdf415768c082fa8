/*
 * Checks AdManager's ad layout and exposure counting. Each test makes slot objects through the
 * Scene base, writes a layout, starts the game and sends the notification that lays the slots out,
 * then checks slot state, logged messages and per-bucket seconds.
 */
using System.IO;
using Ads;
using e;
using ProtoBuf;
using UnityEngine;
using Xunit;

public class AdsTests : Scene
{
    [Fact]
    public void PlayerLaysOutSlotsFromProtobufFallingBackToXml()
    {
        GameObject root = new GameObject("Root");
        AdSlot a = Slot("A", root);
        // With SceneName "T" and no parent, this slot is looked up as "T|B", while the slot under
        // Root is looked up as "Root|S|A".
        AdSlot b = Slot("B");
        b.SceneName = "T";
        AdSlot odd = Slot("Odd");
        // Scene T has only the layout written by Layout, so its protobuf load fails and the XML
        // fallback is expected in the log; scene S gets its protobuf file written directly below.
        Layout("T", Group(2, false, Rect("T|B", 12, 1, 1)));
        XmlAdSlot bad = Rect("S|Odd", 13, 1, 1);
        // One float past a full rectangle, 13 in all, which must leave the slot disabled.
        bad.AdRects.Add(0f);
        Directory.CreateDirectory("Assets/Ads/Tracks");
        using (FileStream file = File.Create("Assets/Ads/Tracks/S.protobuf.bytes"))
            Serializer.Serialize(file, new XmlAdScene { Groups = { Group(1, false, Rect("Root|S|A", 10, 2, 2), Rect("S|Missing", 11, 1, 1), bad) } });
        AdManager ads = Game();

        ControlNode.SendNotification(new bq(), true);
        Assert.True(a.enabled);
        Assert.Equal(10, a.Id);
        Assert.Equal(new Vector3(2, 2, 0), a.AdRects[2]);
        Assert.Equal(1001, a.AdGroup.BannerId);
        Assert.True(b.enabled);
        Assert.Equal("G2", b.AdGroup.Name);
        Assert.Contains("could not load 'Ads/Tracks/T.protobuf.bytes', loading xml instead", Logged);
        Assert.Contains("GameObject at 'S|Missing' not found.", Logged);
        Assert.False(odd.enabled);
        Assert.Equal(13, odd.Id);
        Assert.Contains("XmlAdSlot 'S|Odd' has an invalid AdRect Count of 13", Logged);
        // Only laid-out, enabled slots are registered, in order; the missing object and the bad
        // slot are left out.
        Assert.Equal(new AdSlotBase[] { a, b }, ads.Slots);
    }

    [Fact]
    public void EditorTexturesSlotsForTheRunningEdition()
    {
        Application.isEditor = true;
        AdSlot a = Slot("A");
        AdSlot b = Slot("B");
        Layout("S", Group(1, false, Rect("S|A", 1, 1, 1)), Group(2, false, Rect("S|B", 2, 1, 1)));
        // Only group 1's texture file exists, so group 2's lookup of T/2b.png fails with a log and
        // its slot keeps no texture.
        Write("Assets/T/1b.png", string.Empty);
        AdManager ads = Game();

        ControlNode.SendNotification(new bq(), true);
        Assert.Equal("1b", a.renderer.sharedMaterial.mainTexture.name);
        Assert.Null(b.renderer.sharedMaterial.mainTexture);
        Assert.Contains("Ad Group 'G2' (Id: 2): Could not load 'T/2b.png'", Logged);
        // Disabling the AdManager takes the textures off again.
        ads.enabled = false;
        Assert.Null(a.renderer.sharedMaterial.mainTexture);
    }

    [Fact]
    public void UpdateBucketsEachVisibleSlotsShareOfTheAdArea()
    {
        AdSlot a = Slot("A");
        AdSlot b = Slot("B");
        // Slot A shows 2 by 2 and slot B 2 by 1, 6 units of area in all.
        Layout("S", Group(1, false, Rect("S|A", 4, 2, 2)), Group(2, false, Rect("S|B", 5, 2, 1)));
        Game();
        ControlNode.SendNotification(new bq(), true);

        PlayerLoop.Frame();
        Assert.Equal(4f, a.VisibleArea);
        PlayerLoop.Frame();
        // Only one of the two frames is counted, adding 0.1 s: A, with 4 of the 6 units, lands in
        // bucket 3 and B, with 2, in bucket 1.
        Assert.Equal(new[] { 0f, 0f, 0f, 0.1f, 0f }, a.Exposure);
        Assert.Equal(new[] { 0f, 0.1f, 0f, 0f, 0f }, b.Exposure);
        // With B hidden, A holds the whole area and its seconds go to the last bucket.
        b.renderer.enabled = false;
        PlayerLoop.Frame();
        PlayerLoop.Frame();
        Assert.Equal(0.1f, a.Exposure[4]);
    }

    [Fact]
    public void BannerIndicesMoveDownWhenABannersLastSlotLeaves()
    {
        AdSlot a = Slot("A");
        AdSlot b = Slot("B");
        AdSlot c = Slot("C");
        Layout("S", Group(1, false, Rect("S|A", 1, 1, 1)), Group(2, false, Rect("S|B", 2, 1, 1)), Group(3, false, Rect("S|Elsewhere", 3, 1, 1)));
        Game();
        ControlNode.SendNotification(new bq(), true);
        // Banner 1 loses its only slot and C joins with group 3 and B's rectangle, so B and C each
        // hold half the area and both land in bucket 2.
        a.enabled = false;
        c.AdGroup = ScriptableObject.CreateInstance(typeof(AdGroup)) as AdGroup;
        c.AdGroup.Id = 3;
        c.AdRects = b.AdRects;
        c.enabled = true;

        PlayerLoop.Frame();
        PlayerLoop.Frame();
        Assert.Equal(0.1f, b.Exposure[2]);
        Assert.Equal(0.1f, c.Exposure[2]);
    }

    [Fact]
    public void RegistrationRefusesSharedOrMismatchedGroupsAndUnsoldRemovableOnes()
    {
        AdSlot shared = Slot("Shared");
        // A second AdSlot on the same object, given a rectangle of the same group, must be
        // refused.
        AdSlot shared2 = shared.gameObject.AddComponent<AdSlot>();
        shared2.enabled = false;
        AdSlot mixed = Slot("Mixed");
        AdSlot mixed2 = mixed.gameObject.AddComponent<AdSlot>();
        mixed2.enabled = false;
        AdSlot removable = Slot("Removable");
        AdSlot kept = Slot("Kept");
        XmlAdGroup other = Group(2, false, Rect("S|Mixed", 4, 1, 1));
        // Group 2 differs from group 1 only in its texture, so the two slots sharing Mixed clash.
        other.Textures[0] = "T/x.png";
        Layout("S", Group(1, false, Rect("S|Shared", 1, 1, 1), Rect("S|Shared", 2, 1, 1), Rect("S|Mixed", 3, 1, 1)), other,
               Group(9, true, Rect("S|Removable", 5, 1, 1)), Group(8, false, Rect("S|Kept", 6, 1, 1)));
        AdManager ads = Game();

        ControlNode.SendNotification(new bq(), true);
        Assert.Contains("Identical AdGroup used by multiple slots on 'Shared'.", Logged);
        Assert.Contains("Multiple AdSlots on 'Mixed' use AdGroups with non matching Textures.", Logged);
        Assert.Equal(new AdSlotBase[] { kept }, ads.Slots);
        // Kept is the only registered slot and gets banner 1000, so the refused and removable
        // groups take no banner id.
        Assert.Equal(1000, kept.AdGroup.BannerId);
        Assert.Contains(removable, ads.InactiveSlots);
        Assert.False(removable.renderer.enabled);
        Assert.True(mixed.renderer.enabled);
        Assert.DoesNotContain("no banner found", Logged);
    }
}
