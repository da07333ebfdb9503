/*
 * Contract for pooled items that a spawner places at positions or withdraws.
 */
using UnityEngine;

namespace CustomLibrary {
    public interface IGameItem {
        ItemsSpawnerController PoolController { get; set; }
        void placeItemAtPositon(Vector3 position, bool noAnimation);
        void disablePlacement();
    }
}
