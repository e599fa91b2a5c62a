// Stand-in for UnityEngine.LayerMask: a bit mask of layers, with the project's layer names (Unity's
// built-in ones and those the game names: NameToLayer calls and the LayerMasksDefinitions masks).

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        static readonly string[] s_Names = new string[32];

        /// <summary>
        /// Layer names come from this fixed table; Unity reads them from the project's Tags and
        /// Layers settings.
        /// </summary>
        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
            for (int i = 0; i < builtIn.Length; i++) s_Names[i] = builtIn[i];
            string[] game =
            {
                "Character", "Furniture", "Environment", "Walls", "Floor", "Interactive", "Doors",
                "CharacterBody", "CharacterBodyMask", "Suds", "BuildingBlocks", "Sky", "Stars"
            };
            for (int i = 0; i < game.Length; i++) s_Names[8 + i] = game[i];
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
