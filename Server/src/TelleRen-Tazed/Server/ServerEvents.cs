/*
 * Server handlers of the partial ServerMain. Starting this resource copies prophash into
 * prophandle and marks the server synchronized. A spawning player gets StartScript with prophandle
 * and their ACE permission. A client offering the configured DesyncKey gets prophandle back while
 * synchronized, otherwise "none". Desync clears the flag and tells every client.
 */
using CitizenFX.Core;
using static CitizenFX.Core.Native.API;

namespace FenreNia.Server
{
    public partial class ServerMain
    {
        private void ResourceStart(string resourceName)
        {
            // onResourceStart fires for every resource, so only this resource's own start sets the
            // state.
            if (resourceName == GetCurrentResourceName())
            {
                prophandle = prophash;
                synchronized = true;
            }
        }

        private void OnPlayerSpawned([FromSource] Player player)
        {
            // The handle arrives as text; a handle that is not a number throws FormatException
            // here.
            appsync(int.Parse(player.Handle));
        }

        private void appsync(int playerId)
        {
            Player player = Players[playerId];
            player.TriggerEvent("TelleRen-Tazed:StartScript", prophandle, IsPlayerAceAllowed(player.Handle, "TelleRen-Tazed"));
        }

        private void DesyncProtector([FromSource] Player player, string key)
        {
            if (synchronized && key == config.GetStringValue("settings", "DesyncKey", "111111111111"))
            {
                player.TriggerEvent("TelleRen-Tazed:DesyncReturn", prophandle);
            }
            else
            {
                player.TriggerEvent("TelleRen-Tazed:DesyncReturn", "none");
            }
        }

        private void Desync()
        {
            // From here on, DesyncProtector answers "none", even to the right key, until the
            // resource starts again.
            synchronized = false;
            TriggerClientEvent("TelleRen-Tazed:Desync");
        }
    }
}
