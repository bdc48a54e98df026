/*
 * Binds the plug-in's twelve settings, across four sections, to typed entries once at construction
 * and exposes each as a read-only property. Code holds the entry, not a copy of its value, so
 * every later read sees the entry's current value.
 */
using BepInEx.Configuration;

namespace EvilSealMF.Configuration
{
    // The settings in BepInEx/config/EvilSealMF.cfg. Values are read where they are used, so an edited file
    // takes effect on the next load.
    class PluginConfig
    {
        public ConfigEntry<int> MaxSeals { get; }
        public ConfigEntry<int> IndoorSpawnWeight { get; }
        public ConfigEntry<int> OutdoorSpawnWeight { get; }
        public ConfigEntry<float> SoundVolume { get; }
        public ConfigEntry<bool> ShowSpeechText { get; }
        public ConfigEntry<float> StartingMadness { get; }
        public ConfigEntry<int> AttackDamage { get; }
        public ConfigEntry<int> Health { get; }
        public ConfigEntry<float> MoveSpeed { get; }
        public ConfigEntry<float> ChaseSpeed { get; }
        public ConfigEntry<float> MadnessSpeed { get; }
        public ConfigEntry<float> EventFrequency { get; }

        /// <summary>
        /// Bind keys each entry by section and name with the given default. BepInEx writes a
        /// missing key to the file with that default and otherwise returns the stored value, so
        /// renaming a key or section drops a user's saved setting.
        /// </summary>
        public PluginConfig(ConfigFile config)
        {
            MaxSeals = config.Bind("Spawning", "MaxSeals", 3, "How many seals, indoor and outdoor together, can exist at once.");
            IndoorSpawnWeight = config.Bind("Spawning", "IndoorSpawnWeight", 30, "Spawn weight inside the facility. 0 stops indoor seals.");
            OutdoorSpawnWeight = config.Bind("Spawning", "OutdoorSpawnWeight", 20, "Spawn weight outside. 0 stops outdoor seals.");
            SoundVolume = config.Bind("Audio", "SoundVolume", 1f, "Multiplies the volume of every seal sound.");
            ShowSpeechText = config.Bind("Audio", "ShowSpeechText", true, "Shows what the seal says as text above it.");
            // As a 0 to 100 scale, the default of 0 means a seal spawns with no madness at all.
            StartingMadness = config.Bind("Behaviour", "StartingMadness", 0f, "Madness a seal spawns with, 0 to 100; stage 4 starts at 75.");
            MadnessSpeed = config.Bind("Behaviour", "MadnessSpeed", 1f, "Multiplies every rise in madness.");
            EventFrequency = config.Bind("Behaviour", "EventFrequency", 1f, "How often the seal does something odd while roaming.");
            MoveSpeed = config.Bind("Behaviour", "MoveSpeed", 4f, "Walking speed, raised by each stage.");
            ChaseSpeed = config.Bind("Behaviour", "ChaseSpeed", 7f, "Speed while chasing a player.");
            // At the default 30, a 100-health player survives three touches at 10 health and dies
            // on the fourth.
            AttackDamage = config.Bind("Combat", "AttackDamage", 30, "Damage of one touch while it hunts at stage 4.");
            // At the default of 5 and the default hit force of 1, five plain hits are needed.
            Health = config.Bind("Combat", "Health", 5, "Hits it takes to kill a seal.");
        }
    }
}
