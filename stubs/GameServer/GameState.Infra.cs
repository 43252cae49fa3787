// Stands in for the asset bundle settings of the game's servers: the bundle versions named by
// the environment at the start (see GameState's bundle fields).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class GameState
    {
        /// <summary>
        /// "name=version,name=version" as a map; empty for null or empty text.
        /// </summary>
        private static Dictionary<string, string> VersionsFrom(string text)
        {
            Dictionary<string, string> versions = new Dictionary<string, string>();
            foreach (string pair in (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                versions[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            }
            return versions;
        }
    }
}
