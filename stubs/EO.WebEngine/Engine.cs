// Stand-in for EO.WebEngine (the EO browser's engines), which no registry here serves. Only the
// members the add-in and the UI library call. An engine here is a name, an ID and a cache path;
// no browser process stands behind it and nothing is written to the cache path.
using System.Collections.Generic;
using System.IO;

namespace EO.WebEngine
{
    /// <summary>
    /// Engines are kept by name, so the same name gives the same engine.
    /// </summary>
    public class Engine
    {
        private static readonly Dictionary<string, Engine> engines = new Dictionary<string, Engine>();
        private static int lastId;

        private Engine(string name)
        {
            Name = name;
            ID = ++lastId;
            // Built from the ID: names may hold characters a path cannot.
            CachePath = Path.Combine(Path.GetTempPath(), "EO.WebEngine", ID.ToString());
        }

        public static Engine Default
        {
            get { return FromName("Default", true); }
        }

        public string Name { get; }

        public int ID { get; }

        public string CachePath { get; }

        /// <summary>
        /// The engine of that name; a new one when there is none and create is true, else null.
        /// </summary>
        public static Engine FromName(string name, bool create)
        {
            lock (engines)
            {
                if (!engines.TryGetValue(name, out var engine) && create)
                {
                    engine = new Engine(name);
                    engines[name] = engine;
                }
                return engine;
            }
        }

        /// <summary>
        /// Nothing runs, so there is nothing to stop.
        /// </summary>
        public void Stop(bool force)
        {
        }
    }
}
