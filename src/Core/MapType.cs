/*
 * Serializable record tying a map name and provider id to its type names, volume profile and
 * resolution overrides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Core {
    [System.Serializable]
    public class MapType {
    
        public string mapName;
        public string providerId;
        public List<string> MapTypes = new List<string>();
        public VolumeProfile profile;
        public List<Vector2Int> mapResolutionsOverrides;
    }
}
