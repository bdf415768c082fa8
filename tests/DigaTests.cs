/*
 * Follows the DIGA data from the slots' live seconds into the store, to the server on a later
 * frame, and into and out of the player's profile file. Tests also cover refused sends, dev mode,
 * a change of profile and clearing.
 */
using System.IO;
using Ads;
using E;
using e;
using Magic.Game.Common.Profile;
using Support;
using UnityEngine;
using Xunit;

public class DigaTests : Scene
{
    /// <summary>
    /// Set by Shown, which every test calls first.
    /// </summary>
    private AdSlot a;
    private AdSlot b;

    /// <summary>
    /// Two slots of banners 1001 and 1002, laid out and shown for two frames.
    /// </summary>
    private AdManager Shown(XmlProfile profile)
    {
        a = Slot("A");
        b = Slot("B");
        Layout("S", Group(1, false, Rect("S|A", 1, 1, 1)), Group(2, false, Rect("S|B", 2, 1, 1)));
        AdManager ads = Game(profile);
        ControlNode.SendNotification(new bq(), true);
        PlayerLoop.Frame();
        PlayerLoop.Frame();
        return ads;
    }

    private static XmlProfile Profile(string nickname)
    {
        return new XmlProfile { Player = new XmlPlayer { Nickname = nickname } };
    }

    [Fact]
    public void SendingHandsTheDataToTheServerWhichClearsTheStore()
    {
        // Each of the two slots holds half the area, so the one counted frame puts 0.1 s in bucket
        // 2 of each banner.
        AdManager ads = Shown(Profile("Nick"));
        // The send moves live seconds into the store, two entries for two banners, and resets the
        // slots; the server has nothing before the next frame.
        ads.SendDigaData();
        Assert.Equal(2, ads.GetStore().a().Entries.Count);
        Assert.Equal(0f, a.Exposure[2]);
        Assert.Empty(Server.Exposure);

        PlayerLoop.Frame();
        Assert.Equal(new[] { 0f, 0f, 0.1f, 0f, 0f }, Server.Exposure["Nick"][1001]);
        // Once the server has taken the data the store empties and the profile file is written.
        Assert.Empty(ads.GetStore().a().Entries);
        Assert.True(File.Exists("Profiles/Nick.xml"));

        PlayerLoop.Frame();
        // Two more counted frames give 0.2 s; the notification delivers the send at once, so
        // banner 1002 reaches 0.1 + 0.2 = 0.3 without a frame, and one more frame and send bring
        // it to 0.4.
        ads.SendDigaData();
        ControlNode.SendNotification(new FT(), true);
        Assert.Equal(0.3f, Server.Exposure["Nick"][1002][2], 5);
        PlayerLoop.Frame();
        ads.SendDigaData();
        PlayerLoop.Frame();
        Assert.Equal(0.4f, Server.Exposure["Nick"][1002][2], 5);
    }

    [Fact]
    public void RefusedDataStaysStoredAndDevModeDropsIt()
    {
        // The server refuses a blank nickname, so nothing arrives and both entries stay stored.
        AdManager ads = Shown(Profile(" "));
        ads.SendDigaData();
        PlayerLoop.Frame();
        Assert.Empty(Server.Exposure);
        Assert.Equal(2, ads.GetStore().a().Entries.Count);

        // With the pS argument no command is built and the store is emptied with a log.
        PlatformHelper.Arguments = new[] { "pS" };
        Assert.Null(ads.BuildDigaCommand());
        Assert.Empty(ads.GetStore().a().Entries);
        Assert.Contains("DEV MODE -> not sending DIGA data", Logged);
    }

    [Fact]
    public void StoredDataLastsInTheProfileAndFollowsItsPlayer()
    {
        XmlProfile profile = Profile("Nick");
        AdManager ads = Shown(profile);
        // Disabling a slot moves its live 0.1 s into the store.
        a.enabled = false;
        Assert.Equal(0.1f, ads.GetStore().a().Entries[0].Seconds[2]);
        // A pause writes the store into the profile and its file.
        ads.OnApplicationPause();
        Assert.Equal(1001, profile.Diga[0].BannerId);
        Assert.Contains("BannerId=\"1001\"", File.ReadAllText("Profiles/Nick.xml"));

        // The store outlives a disable and enable of the AdManager.
        ads.enabled = false;
        ads.enabled = true;
        Assert.Equal(0.1f, ads.GetStore().a().Entries[0].Seconds[2]);

        // Switching to a default profile empties the store, and later data is sent under the key
        // PlatformHelper.E() returns.
        State.GetState<Eq>().Profile = new XmlProfile { IsDefaultProfile = true };
        ControlNode.SendNotification(new Eq.ER(), true);
        Assert.Empty(ads.GetStore().a().Entries);
        PlayerLoop.Frame();
        ads.SendDigaData();
        PlayerLoop.Frame();
        Assert.True(Server.Exposure.ContainsKey(PlatformHelper.E()));
    }

    [Fact]
    public void ASavedProfilesDataIsSentWithTheRunsOwn()
    {
        XmlProfile saved = Profile("Nick");
        saved.Diga.Add(new XmlDigaEntry { BannerId = 1001, Seconds = new[] { 1f, 0f, 0f, 0f, 0f } });
        saved.Diga.Add(new XmlDigaEntry { BannerId = 7, Seconds = new[] { 0f, 0f, 0f, 0f, 2f } });
        XmlTools.SaveXml("Profiles/Nick.xml", saved);
        AdManager ads = Shown(null);

        State.GetState<Eq>().A("Nick");
        ads.SendDigaData();
        PlayerLoop.Frame();
        // The saved 1 s and the run's 0.1 s of banner 1001 arrive together, banner 7 is sent
        // though no slot shows it, and the profile file is left with an empty Diga list.
        Assert.Equal(new[] { 1f, 0f, 0.1f, 0f, 0f }, Server.Exposure["Nick"][1001]);
        Assert.Equal(2f, Server.Exposure["Nick"][7][4]);
        Assert.Contains("<Diga />", File.ReadAllText("Profiles/Nick.xml"));
    }

    [Fact]
    public void ClearingEmptiesTheLiveAndTheStoredData()
    {
        AdManager ads = Shown(null);
        // With the live seconds cleared and nothing stored there is nothing to send, so no command
        // is built.
        ads.ClearLiveData();
        Assert.Equal(new float[5], a.Exposure);
        Assert.Null(ads.BuildDigaCommand());

        PlayerLoop.Frame();
        Assert.NotNull(ads.BuildDigaCommand());
        ads.ClearStoredData();
        Assert.Empty(ads.GetStore().a().Entries);
    }
}
