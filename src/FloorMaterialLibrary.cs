/*
 * Maps floor materials to integer IDs and back through one library asset loaded lazily from
 * Resources, and tells whether a material counts as grass. A material's ID is its index in the
 * serialized materials array, and -1 stands for no material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    [CreateAssetMenu(fileName = "Floor Material Library", menuName = "New Floor Mat Library", order = 2025)]
    public class FloorMaterialLibrary : ScriptableObject
    {
        [SerializeField] private Material[] materials;
        [SerializeField] private List<Material> grassMaterials;

        private static FloorMaterialLibrary Instance
        {
            get
            {
                if (instance == null)
                {
                    // The load runs on first access and is cached in the static field. If no asset
                    // exists at this path, Resources.Load returns null.
                    instance = Resources.Load<FloorMaterialLibrary>("Environment/FloorMaterials");
                }
                return instance;
            }
        }

        private static FloorMaterialLibrary instance;

        public static Material GetMaterialForID(int id)
        {
            if (id == -1)
            {
                return null;
            }
            // Any id other than -1 that lies outside the array's range throws
            // IndexOutOfRangeException.
            return Instance.materials[id];
        }

        public static int GetIDForMaterial(Material material)
        {
            for (int i = 0; i < Instance.materials.Length; ++i)
            {
                if (Instance.materials[i] == material)
                {
                    return i;
                }
            }
            // A material not found in the array maps to -1, which GetMaterialForID turns back into
            // null.
            return -1;
        }

        public static bool IsGrassMaterial(Material material)
        {
            return Instance.grassMaterials.Contains(material);
        }
    }
}
