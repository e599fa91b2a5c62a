// Stand-in for UnityEngine.RenderSettings: the scene's ambient colours, kept as values (Unity's defaults after a reset).
namespace UnityEngine
{
    public static class RenderSettings
    {
        static RenderSettings() { Engine.ResetHooks += Reset; Reset(); }

        static void Reset()
        {
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
        }

        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }
}
