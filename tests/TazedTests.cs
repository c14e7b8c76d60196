/*
 * xUnit tests that run server and client together on the stubbed host. Each scenario resets the
 * shared static state, writes settings.ini into a fresh temp folder, registers both scripts,
 * raises onResourceStart and advances the game clock. It then reads what the natives recorded:
 * timecycle, strength, camera shake and ragdoll. Because that state is static, the assembly turns
 * off parallel tests. Other tests feed iniconfig crafted files to check key lookup and fallbacks.
 */
extern alias server;

using System.Collections.Generic;
using System.IO;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Config.Reader;
using FenreNia.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TazedTests
{
    /// <summary>
    /// Each call makes a new temp folder; the folders are left on disk.
    /// </summary>
    private static string Resource(string settings)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "settings.ini"), settings);
        return folder;
    }

    // Server and client as the host joins them; the client reads clientSettings where given.
    private static void Start(string settings = "", string clientSettings = null, bool handshake = true)
    {
        BaseScript.Reset();
        API.ResourceFolder = Resource(settings);
        BaseScript.Register(new server::FenreNia.Server.ServerMain(), true);
        // Switching ResourceFolder between the two constructions is what lets server and client
        // each see their own settings.ini.
        API.ResourceFolder = clientSettings == null ? API.ResourceFolder : Resource(clientSettings);
        BaseScript.Register(new ClientMain(), false);
        BaseScript.Raise(true, "onResourceStart", "TelleRen-Tazed");
        // Without a stunned ped a hit does nothing (see OtherHitsDoNothing with stunned false).
        API.Stunned = true;
        // With handshake false no frames run, so the clock stays at 0 and nothing the client
        // awaits through Delay or Tick has run yet.
        BaseScript.RunFrames(handshake ? 2000 : 0);
    }

    private static void Hit(int victim = 1, int attacker = 7, int weapon = 911657153)
    {
        // Victim 1 matches the stub's PlayerPedId, so the player ped is hit by attacker 7; four
        // zeros sit between the attacker and the weapon hash, which is last.
        BaseScript.Raise(false, "gameEventTriggered", "CEventNetworkEntityDamage", new List<object> { victim, attacker, 0, 0, 0, 0, weapon });
        // 100 ms is ten 10 ms frames for the client's ticks to apply the effects.
        BaseScript.RunFrames(100);
    }

    [Fact]
    public void HandshakeStartsTheClient()
    {
        Start();
        Hit();
        Assert.Equal("dont_tazeme_bro", API.Timecycle);
    }

    [Theory]
    [InlineData("[settings]\nDesyncKey = other", false)]
    [InlineData("", true)]
    public void NoStartWithAnotherKeyOrAfterDesync(string clientSettings, bool desync)
    {
        // Either a mismatched client DesyncKey or a Desync raised before any frame runs keeps the
        // client from starting, so a later hit leaves no timecycle.
        Start(clientSettings: clientSettings, handshake: false);
        if (desync)
        {
            BaseScript.Raise(true, "TelleRen-Tazed:Desync");
        }
        BaseScript.RunFrames(2000);
        Hit();
        Assert.Null(API.Timecycle);
    }

    [Theory]
    [InlineData(911657153)]
    [InlineData(-1833087301)]
    public void TaserHitTintsShakesAndFells(int weapon)
    {
        // Traced from the hit: at 0.1 s there is tint at 0.75 and shake, but the ped is still
        // standing; by 4.1 s it is on the ground; by 6.1 s the shake has stopped; by 7.3 s it is
        // up again with the tint kept; by 19.8 s the tint is cleared and strength is back to 0.
        Start("[settings]\nTazedEffectLength = 6\nTazedLengthOnGround = 3");
        Hit(weapon: weapon);
        Assert.Equal(("dont_tazeme_bro", 0.75f, "FAMILY5_DRUG_TRIP_SHAKE", false), (API.Timecycle, API.Strength, API.Shake, API.OnGround));
        BaseScript.RunFrames(4000);
        Assert.True(API.OnGround);
        BaseScript.RunFrames(2000);
        Assert.Null(API.Shake);
        BaseScript.RunFrames(1200);
        Assert.False(API.OnGround);
        Assert.Equal("dont_tazeme_bro", API.Timecycle);
        BaseScript.RunFrames(12500);
        Assert.Equal((null, 0f), (API.Timecycle, API.Strength));
    }

    [Fact]
    public void ManualTazeNeedsNoHandshake()
    {
        Start(handshake: false);
        // No frames run before the assert, so TriggerTaze sets tint and shake at once, with no
        // handshake.
        BaseScript.Raise(false, "TelleRen-Tazed:TriggerTaze");
        Assert.Equal(("dont_tazeme_bro", "FAMILY5_DRUG_TRIP_SHAKE"), (API.Timecycle, API.Shake));
        BaseScript.RunFrames(4100);
        Assert.True(API.OnGround);
    }

    [Theory]
    [InlineData(1, 7, 453432689, true)]
    [InlineData(2, 7, 911657153, true)]
    [InlineData(1, -1, 911657153, true)]
    [InlineData(1, 7, 911657153, false)]
    public void OtherHitsDoNothing(int victim, int attacker, int weapon, bool stunned)
    {
        Start();
        API.Stunned = stunned;
        Hit(victim, attacker, weapon);
        Assert.Equal((null, null), (API.Timecycle, API.Shake));
    }

    [Theory]
    [InlineData(7, null)]
    [InlineData(8, "FAMILY5_DRUG_TRIP_SHAKE")]
    public void SecondHitStacksOnlyFromAnotherAttacker(int secondAttacker, string shakeAfterFirst)
    {
        Start();
        Hit();
        BaseScript.RunFrames(1000);
        Hit(attacker: secondAttacker);
        BaseScript.RunFrames(7000);
        Assert.Equal(shakeAfterFirst, API.Shake);
    }

    [Fact]
    public void DisabledVisualEffectsKeepOnlyTheShake()
    {
        Start("[settings]\nDisableVisualEffects = true");
        Hit();
        Assert.Equal((null, "FAMILY5_DRUG_TRIP_SHAKE"), (API.Timecycle, API.Shake));
    }

    [Fact]
    public void SettingsMatchAnyCaseSkipCommentsAndKeepRepeats()
    {
        // Section and key names match in any case. A repeated key is read as "name-2", and a line
        // starting with ";" is skipped, so no key "; Flag" exists and the fallback is returned.
        API.ResourceFolder = Resource("; Flag = false\n[Settings]\nNAME = first\nname = second\nCount = 5\nRatio = 2.5\nFlag = true");
        iniconfig config = new iniconfig("TelleRen-Tazed", "settings.ini");
        Assert.Equal(("first", "second"), (config.GetStringValue("settings", "Name", ""), config.GetStringValue("SETTINGS", "name-2", "")));
        Assert.Equal((5, 2.5, 2.5f), (config.GetIntValue("settings", "count", 0), config.GetDoubleValue("settings", "ratio", 0), config.GetFloatValue("settings", "ratio", 0)));
        Assert.True(config.GetBoolValue("settings", "flag", false));
        Assert.Equal("fallback", config.GetStringValue("", "; Flag", "fallback"));
    }

    [Theory]
    [InlineData("[settings]\nvalue = wrong")]
    [InlineData("[settings]")]
    [InlineData(null)]
    public void SettingsFallBackWhenMissingOrWrong(string settings)
    {
        // Null leaves the folder without settings.ini, so every value must come from its fallback.
        API.ResourceFolder = settings == null ? Directory.CreateTempSubdirectory().FullName : Resource(settings);
        iniconfig config = new iniconfig("TelleRen-Tazed", "settings.ini");
        Assert.Equal((1, 2.0, 3f, true), (config.GetIntValue("settings", "value", 1), config.GetDoubleValue("settings", "value", 2), config.GetFloatValue("settings", "value", 3), config.GetBoolValue("settings", "value", true)));
    }
}
