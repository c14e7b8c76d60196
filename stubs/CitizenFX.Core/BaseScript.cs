// Stand-in for the FiveM runtime (CitizenFX.Core), not FiveM's code: only what TelleRen-Tazed calls, plus the
// host's part. The game and its server run in one process with one player ("1"), on a game clock that moves
// only when the host runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CitizenFX.Core.Native;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        private static readonly List<BaseScript> servers = new List<BaseScript>();
        private static readonly List<BaseScript> clients = new List<BaseScript>();
        private static readonly List<(int due, TaskCompletionSource<bool> done)> delays = new List<(int, TaskCompletionSource<bool>)>();
        private static readonly Dictionary<Delegate, Task> ticking = new Dictionary<Delegate, Task>();

        public EventHandlerDictionary EventHandlers { get; } = new EventHandlerDictionary();

        public PlayerList Players { get; } = new PlayerList();

        public event Func<Task> Tick;

        public static Task Delay(int msecs)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            delays.Add((API.GetGameTimer() + msecs, done));
            return done.Task;
        }

        public static void TriggerServerEvent(string eventName, params object[] args)
        {
            Raise(true, eventName, args);
        }

        public static void TriggerClientEvent(string eventName, params object[] args)
        {
            Raise(false, eventName, args);
        }

        // The host's part: register the scripts, raise events on them, run frames, and clear it all.
        public static void Register(BaseScript script, bool server)
        {
            (server ? servers : clients).Add(script);
        }

        public static void Raise(bool server, string eventName, params object[] args)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            foreach (BaseScript script in (server ? servers : clients).ToList())
            {
                script.EventHandlers[eventName].Invoke(args);
            }
        }

        public static void RunFrames(int msecs)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            for (int end = API.Clock + msecs; API.Clock < end; )
            {
                API.Clock += 10;
                var due = delays.Where(d => d.due <= API.Clock).ToList();
                delays.RemoveAll(d => d.due <= API.Clock);
                foreach (var d in due)
                {
                    d.done.SetResult(true);
                }
                // Only client scripts tick in this stub; FiveM also runs Tick handlers on server
                // scripts.
                foreach (BaseScript script in clients.ToList())
                {
                    foreach (Func<Task> tick in script.Tick?.GetInvocationList() ?? new Delegate[0])
                    {
                        if (!ticking.TryGetValue(tick, out Task last) || last.IsCompleted)
                        {
                            ticking[tick] = tick();
                        }
                    }
                }
            }
        }

        public static void Reset()
        {
            servers.Clear();
            clients.Clear();
            delays.Clear();
            ticking.Clear();
            API.Reset();
        }
    }

    public class EventHandlerDictionary
    {
        private readonly Dictionary<string, EventHandlerEntry> entries = new Dictionary<string, EventHandlerEntry>();

        public EventHandlerEntry this[string eventName]
        {
            get
            {
                if (!entries.ContainsKey(eventName))
                {
                    entries[eventName] = new EventHandlerEntry();
                }
                return entries[eventName];
            }
            set
            {
                entries[eventName] = value;
            }
        }
    }

    public class EventHandlerEntry
    {
        private readonly List<Delegate> handlers = new List<Delegate>();

        public static EventHandlerEntry operator +(EventHandlerEntry entry, Delegate handler)
        {
            entry.handlers.Add(handler);
            return entry;
        }

        // A parameter marked [FromSource] gets the player; the others take the arguments in turn.
        internal void Invoke(object[] args)
        {
            foreach (Delegate handler in handlers.ToList())
            {
                int next = 0;
                // Every [FromSource] parameter gets player "1" in this stub, whereas FiveM passes
                // the player who sent the event.
                object[] values = handler.Method.GetParameters().Select(p => p.IsDefined(typeof(FromSourceAttribute), false) ? new Player("1")
                    : p.ParameterType == typeof(object) ? args[next++] : Convert.ChangeType(args[next++], p.ParameterType)).ToArray();
                handler.DynamicInvoke(values);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromSourceAttribute : Attribute
    {
    }

    public class Player
    {
        public Player(string handle)
        {
            Handle = handle;
        }

        public string Handle { get; }

        public void TriggerEvent(string eventName, params object[] args)
        {
            // Only player "1" receives events in this stub; FiveM sends them to whichever player
            // this object is.
            if (Handle == "1")
            {
                BaseScript.TriggerClientEvent(eventName, args);
            }
        }
    }

    public class PlayerList
    {
        public Player this[int netId] => new Player(netId.ToString());
    }

    public static class Debug
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Game
    {
        public static Ped PlayerPed { get; } = new Ped();
    }

    public class Ped
    {
        public int Handle => API.PlayerPedId();

        /// <summary>
        /// CanRagdoll only stores the value in this stub; in FiveM, setting it calls a native that
        /// changes the ped.
        /// </summary>
        public bool CanRagdoll { get; set; }
    }
}
