using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CustomLibrary {
    [Serializable]
    public class LastSlot {
        public int slot;

        public LastSlot(int slot) {
            this.slot = slot;
        }
    }

    public class IOManager {
        /*
         * Saves PlayerData to playerProgess_[slot].json. The data file is a json file containing serialized playerData fetched
         * with GlobalControl.gcInstance.savedPlayerData.
         *
         * The method also updates slot to the one saved in the playerData. So if the file doesn't exists, it gets generated automatically.
         *
         * If editTime is true, the method also updates the timestamp to the current time when called (to save the timestamp of the enter
         * on the scene), else it leaves the timestamp passed when the game was loaded (if the game was loaded from memory).
         *
         * Also, this method makes the hash of the json data. When the game gets loaded again, if the hash is not correct, the data
         * doesn't get loaded. This is for preventing the user from editing the json file easilly, but it can be calculated (if
         * it is known the used algorithm to calculate the hash and the json structure of the PlayerData object).
         */
        public static void Save(bool editTime = true) {
            // This edits the live saved data in place, so its hash and timestamp change too.
            PlayerData playerData = GlobalControl.gcInstance.savedPlayerData;

            // We empty the hash to prevent the calculation of the hash including it.
            playerData.hash = String.Empty;

            if (editTime)
                playerData.enterTimestamp = DateTime.Now.ToFileTimeUtc();

            string fileName = "playerProgress_" + playerData.slot + ".json";
            // SaveGame
            string data = JsonUtility.ToJson(playerData);

            // Hash-it! 
            SHA256Managed crypt = new SHA256Managed();
            string hash = string.Empty;
            // The file holds a lowercase hex SHA-256 of the JSON written with an empty hash, 64
            // characters in all.
            foreach (byte theByte in crypt.ComputeHash(Encoding.UTF8.GetBytes(data),
                0,
                Encoding.UTF8.GetByteCount(data)))
                hash += theByte.ToString("x2");
            playerData.hash = hash;

            // Actual data files with hash
            File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), JsonUtility.ToJson(playerData));
            UpdateLastSlot(playerData.slot);
        }

        /*
         * Updates the lastSlot.json file to the current game slot being used.
         */
        public static void UpdateLastSlot(int slot) {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "lastSlot.json"),
                JsonUtility.ToJson(new LastSlot(slot)));
        }

        /*
         * Tries to load game file from the specified slot number.
         *
         * Returns the loaded data if the file exists and its hash is correct. Returns null otherwise.
         */
        private static PlayerData LoadFile(int slot) {
            // Returns null when the file is missing or its hash does not match.
            string fileName = "playerProgress_" + slot + ".json";
            string fullPath = Path.Combine(Application.persistentDataPath, fileName);
            // Load the game if the file exists...
            if (!File.Exists(fullPath)) {
                return null;
            }

            PlayerData player;
            try {
                player = JsonUtility.FromJson<PlayerData>(File.ReadAllText(fullPath));
            } catch (ArgumentException) {
                // A malformed or truncated file is corrupted too.
                return null;
            }

            // Rebuilds the data with an empty hash so the JSON matches what Save hashed. Every
            // field of PlayerData that Save writes has to be copied here, or no saved file will
            // verify.
            string data = JsonUtility.ToJson(new PlayerData {
                slot = player.slot,
                enterTimestamp = player.enterTimestamp,
                SceneID = player.SceneID,
                currentCheckpoint = player.currentCheckpoint,
                savedCheckpoints = player.savedCheckpoints,
                lifePoints = player.lifePoints,
                currentPowerup = player.currentPowerup,
                enabledPowerups = player.enabledPowerups,
                modalsPerScene = player.modalsPerScene
            });
            // Hash-it! 
            SHA256Managed crypt = new SHA256Managed();
            string newHash = string.Empty;
            foreach (byte theByte in crypt.ComputeHash(Encoding.UTF8.GetBytes(data),
                0,
                Encoding.UTF8.GetByteCount(data)))
                newHash += theByte.ToString("x2");

            // The hex case is ignored when the hashes are compared.
            if (newHash.Equals(player.hash,
                StringComparison.OrdinalIgnoreCase)) {
                // The file is read and parsed a second time, so the returned object is separate
                // from the one that was checked.
                return JsonUtility.FromJson<PlayerData>(File.ReadAllText(fullPath));
            }

            return null;
        }

        /*
         * Tries to load game slot file from the json file. If the file doesn't exists, or it is corrupted, returns false.
         *
         * Returns true is the game was succesfully loaded. Returns false otherwise.
         */
        public static bool Load(int slot) {
            PlayerData playerData = LoadFile(slot);
            if (playerData != null) {
                // lastSlot is updated only when the load succeeds.
                UpdateLastSlot(slot);
                GlobalControl.gcInstance.savedPlayerData = playerData;
                return true;
            }

            return false;
        }

        /*
         * Tries to preload file data for the current game. It's used, for example, to store the last timestamps for internal
         * calculations.
         * 
         * Returns null if the file doesn't exists or is corrupted, returns the data otherwise
         */
        public static PlayerData QuietReload() {
            // Reads the current slot from disk without replacing the live data.
            return LoadFile(GlobalControl.gcInstance.savedPlayerData.slot);
        }
    }
}
