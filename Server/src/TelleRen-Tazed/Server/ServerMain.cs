/*
 * Binds five named events to handler methods in the constructor: four under the resource's own
 * prefix, plus the resource-start event. Fields hold a settings reader, a sync flag and prop
 * identifiers.
 */
using System;

using CitizenFX.Core;
using Newtonsoft.Json;
using static CitizenFX.Core.Native.API;

namespace FenreNia.Server
{
    public partial class ServerMain : BaseScript
    {
        private Config.Reader.iniconfig config = new Config.Reader.iniconfig("TelleRen-Tazed", "settings.ini");
        private bool synchronized = false;
        private string prophash = TelleRen.GenUtil.AlphaNumeric("2ds4bu1s");
        private string prophandle = "none";

        public ServerMain()
        {
            // Each Action's parameter types must match the arguments the event is triggered with,
            // such as one int here or a Player and a string for DesyncProtector.
            EventHandlers["TelleRen-Tazed:appsync"] += new Action<int>(appsync);
            EventHandlers["TelleRen-Tazed:PlayerSpawned"] += new Action<Player>(OnPlayerSpawned);
            EventHandlers["TelleRen-Tazed:DesyncProtector"] += new Action<Player, string>(DesyncProtector);
            EventHandlers["TelleRen-Tazed:Desync"] += new Action(Desync);
            EventHandlers["onResourceStart"] += new Action<string>(ResourceStart);
        }
    }
}
