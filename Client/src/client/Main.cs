/*
 * Gates a client-side stun effect for the local player behind a key exchange with the server, then
 * plays that effect when the player is hit. The constructor subscribes the event handlers, and a
 * one-shot tick tells the server the player has spawned. StartScript sends the configured key to
 * the server and waits until DesyncReturn stores the reply. Only if the reply matches the start
 * event's value does StartTazed subscribe to game damage events. A qualifying hit, or the
 * TriggerTaze event, runs StartTaserEffect, and the shared stunnedStack counter lets overlapping
 * effects end cleanly.
 */
using TelleRen.Utilities.Client;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Config.Reader;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenreNia.Client
{
    public class ClientMain : BaseScript
    {
        /// <summary>
        /// Maps an attacker entity to the game time of its last accepted hit, so repeat hits from
        /// the same attacker within 2800 ms are ignored.
        /// </summary>
        private Dictionary<int, int> stunnedCache = new Dictionary<int, int>();
        /// <summary>
        /// Number of taser effects currently running; visuals are cleared only when it falls back
        /// to 0, and FadeOut stops early while it is 1 or more.
        /// </summary>
        private int stunnedStack = 0;
        private CommonFunctions utils = new CommonFunctions();
        private iniconfig config = new iniconfig("TelleRen-Tazed", "settings.ini");
        /// <summary>
        /// Empty means no server reply yet, and StartScript polls until it changes.
        /// </summary>
        private string DesyncKey = "";
        /// <summary>
        /// Set after the first StartScript whether or not the key matched, so later start events do
        /// nothing.
        /// </summary>
        private bool isStarted = false;
        private bool desynced = false;

        public ClientMain()
        {
            EventHandlers["TelleRen-Tazed:StartScript"] += new Action<string, bool>(StartScript);
            EventHandlers["TelleRen-Tazed:DesyncReturn"] += new Action<string>(DesyncReturn);
            EventHandlers["TelleRen-Tazed:Desync"] += new Action(Desync);
            Tick += OnPlayerSpawned;
            EventHandlers["TelleRen-Tazed:TriggerTaze"] += new Action(ManualTaze);

        }

        private void DesyncReturn(string s)
        {
            DesyncKey = s;
        }

        /// <summary>
        /// Waits in 1 ms steps for DesyncReturn to store a non-empty reply; if the server never
        /// replies, or replies with an empty string, this loop keeps waiting.
        /// </summary>
        private async void StartScript(string prophandle, bool hasPermissions)
        {
            if (!isStarted)
            {
                DesyncKey = "";
                TriggerServerEvent("TelleRen-Tazed:DesyncProtector", config.GetStringValue("settings", "DesyncKey", "111111111111"));
                while (DesyncKey == "")
                {
                    await Delay(1);
                }
                // A mismatch still marks the script as started, so it is not retried.
                if (prophandle != DesyncKey)
                {
                    isStarted = true;
                    Debug.WriteLine("Not started");
                    return;
                }
                else
                {
                    StartTazed();
                    isStarted = true;
                    Debug.WriteLine("Started");
                }
            }

            
        }

        /// <summary>
        /// Runs once: 1.2 s after the first tick it notifies the server, then removes itself from
        /// Tick.
        /// </summary>
        private async Task OnPlayerSpawned()
        {
            await Delay(1200);
            TriggerServerEvent("TelleRen-Tazed:PlayerSpawned");
            Tick -= OnPlayerSpawned;
        }

        private void Desync()
        {
            desynced = true;
        }

        private void StartTazed()
        {
            Debug.WriteLine("Starting TAZED");
            EventHandlers["gameEventTriggered"] += new Action<string, dynamic>(OnGameEventTriggered);
        }

        /// <summary>
        /// Lowers the timecycle strength by starting/250 every 50 ms over at most about 12.5 s, for
        /// example 0.75 in steps of 0.003. If a new effect starts meanwhile, it returns without
        /// clearing, which leaves the new effect's modifier in place.
        /// </summary>
        private async void FadeOut(float starting)
        {
            float strength = starting;
            float increments = starting / 250;
            for (int i = 1; i <= 250; i++)
            {
                await Delay(50);
                strength -= increments;
                if (stunnedStack >= 1)
                {
                    return;
                }
                // Rounding can bring strength to 0 or below before the 250th step; the loop then
                // breaks and clears the modifier.
                if (strength <= 0)
                {
                    break;
                }
                API.SetTimecycleModifierStrength(strength);
            }
            API.SetTimecycleModifierStrength(0f);
            API.ClearTimecycleModifier();
        }

        /// <summary>
        /// The timeline is shake and tint at once, ragdoll after 4 s, and the end at
        /// TazedEffectLength seconds in total, so the default of 8 gives a further 4000 ms wait.
        /// </summary>
        private async void StartTaserEffect()
        {
            stunnedStack++;
            if (!config.GetBoolValue("settings", "DisableVisualEffects", false))
            {
                API.SetTimecycleModifierStrength(0.75f);
                API.SetTimecycleModifier("dont_tazeme_bro");
            }
            Function.Call(Hash.SHAKE_GAMEPLAY_CAM, "FAMILY5_DRUG_TRIP_SHAKE", 0.25f);
            await Delay(4000);
            Ragdoll();
            await Delay(config.GetIntValue("settings", "TazedEffectLength", 8) * 1000 - 4000);
            stunnedStack--;
            // Only the last of several overlapping effects fades the tint and stops the camera
            // shake.
            if (stunnedStack == 0)
            {
                if (!config.GetBoolValue("settings", "DisableVisualEffects", false))
                {
                    FadeOut(0.75f);
                }
                Function.Call(Hash.STOP_GAMEPLAY_CAM_SHAKING, false);
                
            }
        }

        private async void OnGameEventTriggered(string eventName, dynamic eventData)
        {
            
            if (eventName == "CEventNetworkEntityDamage")
            {
                int playerPed = API.PlayerPedId();
                // As the code uses the event data, index 0 is the damaged entity, 1 the attacker
                // and 6 the weapon hash.
                if (playerPed == eventData[0])
                {
                    int attacker = (int)(eventData[1]);
                    int weaponHash = (int)(eventData[6]);
                    if (attacker != -1 && (weaponHash == 911657153 || weaponHash == -1833087301))
                    {
                        await Delay(50);
                        int gameTimer = API.GetGameTimer();
                        // For example, if a hit was accepted at 10000 ms, a hit at 12000 is
                        // ignored because 12800 > 12000, while a hit at 13000 is accepted.
                        if (stunnedCache.ContainsKey(attacker))
                        {
                            if (stunnedCache[attacker] + 2800 > gameTimer)
                            {
                                return;
                            }
                        }
                        if (API.IsPedBeingStunned(playerPed, 0))
                        {
                            // The cache is only updated once the game reports the ped as stunned.
                            stunnedCache[attacker] = gameTimer;
                            StartTaserEffect();
                        }
                    }
                }
            }
        }

        private async void ManualTaze()
        {
            StartTaserEffect();
        }

        /// <summary>
        /// Reapplies the ragdoll every frame for TazedLengthOnGround seconds (8 by default), and
        /// the setting is read again on each loop pass.
        /// </summary>
        private async void Ragdoll()
        {
            int t = API.GetGameTimer();
            while (API.GetGameTimer() - t < config.GetIntValue("settings", "TazedLengthOnGround", 8) * 1000)
            {
                Game.PlayerPed.CanRagdoll = true;
                API.ResetPedRagdollTimer(Game.PlayerPed.Handle);
                API.SetPedToRagdoll(Game.PlayerPed.Handle, 100, 100, 0, true, true, true);
                await Delay(0);
            }
        }
    }
}
