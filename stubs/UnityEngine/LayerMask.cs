// Stand-in for Unity's LayerMask: a bit mask of layers, and the table of layer names (the engine sets the game's own).
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Only the built-in layers set here have names until SetLayerName adds more, while Unity
        /// reads every layer name from the project's settings.
        /// </summary>
        private static readonly string[] layerNames = CreateLayerNames();

        public int value;

        private static string[] CreateLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            return names;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.value = intVal;
            return mask;
        }

        public static void SetLayerName(int layer, string layerName)
        {
            layerNames[layer] = layerName;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32)
                return "";
            return layerNames[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (layerNames[i] == layerName)
                    return i;
            }
            return -1;
        }
    }
}
