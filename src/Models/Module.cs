/*
 * Models a switch module and the named paths it can be set to. The constructor fills Paths from
 * the ModuleType. MTS and SPDT get Port 1 and Port 2. SP4T, SP6T, SP8T and SP12T get Disconnected
 * followed by Port 1 through Port N. Any other type gets no paths. GetPathFromAlias finds a path
 * by its display name, and Path pairs that name with a State.
 */
using System.Collections.Generic;

namespace RcmxGui.Models
{
    public class Module
    {
        public List<int> CycleCounts { get; set; }
        /// <summary>
        /// The private setter fixes Type at construction, and Paths is built from it only once,
        /// there.
        /// </summary>
        public ModuleType Type { get; private set; }
        public string Alias { get; set; }
        public int Address { get; set; }
        public int Counter { get; set; }
        /// <summary>
        /// Initialized inline so the list already exists when the constructor body adds to it.
        /// </summary>
        public List<Path> Paths { get; set; } = new();
        /// <summary>
        /// Not set by the constructor, so it stays null until something assigns it.
        /// </summary>
        public Path CurrentPath { get; set; }
        public Module(ModuleType type, int address, string alias)
        {
            Type = type;
            Alias = alias;
            Address = address;
            CycleCounts = new List<int>();
            // The order of the Adds fixes each path's index. For SP4T, Disconnected is at index 0,
            // so Port 3 sits at index 3. For MTS and SPDT, Port 1 is at index 0.
            switch (type)
            {
                case ModuleType.MTS:
                    Paths.Add(new Path("Port 1", State.Port_1));
                    Paths.Add(new Path("Port 2", State.Port_2));
                    break;
                case ModuleType.SPDT:
                    Paths.Add(new Path("Port 1", State.Port_1));
                    Paths.Add(new Path("Port 2", State.Port_2));
                    break;
                case ModuleType.SP4T:
                    Paths.Add(new Path("Disconnected", State.Disconnected));
                    Paths.Add(new Path("Port 1", State.Port_1));
                    Paths.Add(new Path("Port 2", State.Port_2));
                    Paths.Add(new Path("Port 3", State.Port_3));
                    Paths.Add(new Path("Port 4", State.Port_4));
                    break;
                case ModuleType.SP6T:
                    Paths.Add(new Path("Disconnected", State.Disconnected));
                    Paths.Add(new Path("Port 1", State.Port_1));
                    Paths.Add(new Path("Port 2", State.Port_2));
                    Paths.Add(new Path("Port 3", State.Port_3));
                    Paths.Add(new Path("Port 4", State.Port_4));
                    Paths.Add(new Path("Port 5", State.Port_5));
                    Paths.Add(new Path("Port 6", State.Port_6));
                    break;
                case ModuleType.SP8T:
                    Paths.Add(new Path("Disconnected", State.Disconnected));
                    Paths.Add(new Path("Port 1", State.Port_1));
                    Paths.Add(new Path("Port 2", State.Port_2));
                    Paths.Add(new Path("Port 3", State.Port_3));
                    Paths.Add(new Path("Port 4", State.Port_4));
                    Paths.Add(new Path("Port 5", State.Port_5));
                    Paths.Add(new Path("Port 6", State.Port_6));
                    Paths.Add(new Path("Port 7", State.Port_7));
                    Paths.Add(new Path("Port 8", State.Port_8));
                    break;
                case ModuleType.SP12T:
                    Paths.Add(new Path("Disconnected", State.Disconnected));
                    Paths.Add(new Path("Port 1", State.Port_1));
                    Paths.Add(new Path("Port 2", State.Port_2));
                    Paths.Add(new Path("Port 3", State.Port_3));
                    Paths.Add(new Path("Port 4", State.Port_4));
                    Paths.Add(new Path("Port 5", State.Port_5));
                    Paths.Add(new Path("Port 6", State.Port_6));
                    Paths.Add(new Path("Port 7", State.Port_7));
                    Paths.Add(new Path("Port 8", State.Port_8));
                    Paths.Add(new Path("Port 9", State.Port_9));
                    Paths.Add(new Path("Port 10", State.Port_10));
                    Paths.Add(new Path("Port 11", State.Port_11));
                    Paths.Add(new Path("Port 12", State.Port_12));
                    break;
                // Leaves Paths empty, so GetPathFromAlias can only return its fallback for such a
                // module.
                default:
                    break;
            }
        }
        public Path GetPathFromAlias(string alias)
        {
            // Fallback for no match: a fresh Disconnected path with an empty alias, not a member
            // of Paths, so the method never returns null.
            Path result = new Path("", State.Disconnected);
            foreach (var path in Paths)
            {
                // Ordinal, case-sensitive comparison. On an SP4T, "Port 2" returns the list entry,
                // while "port 2" falls through to the fallback.
                if (path.Alias == alias)
                {
                    result = path;
                    break;
                }
            }
            return result;
        }
    }

    public class Path
    {
        public string Alias { get; set; }
        public State State;

        /// <summary>
        /// The defaults let new Path() produce the same empty, Disconnected value used as the
        /// lookup fallback.
        /// </summary>
        public Path(string alias = "", State state = RcmxGui.Models.State.Disconnected)
        {
            Alias = alias;
            State = state;
        }
    }
}
